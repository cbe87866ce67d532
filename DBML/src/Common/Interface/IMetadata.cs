using System.Collections;

namespace DBML.Common.Interface
{
	/// <summary>
	/// Summary description for IMetadata.
	/// </summary>
	public interface IMetadata
	{

		/// <summary>
		/// returns a new row that is a composite row, i.e. acts on table information that doesnt exist
		/// as a single row  table.
		/// </summary>
		IValueObject CreateRow(string tableName);

		/// <summary>
		/// The primary-key values in pkCondition select a single row of the named table.
		/// </summary>
		IValueObject GetRow(string tableName, DBML.Interface.IFieldCollection pkCondition);
		DBML.Interface.IRowCollection GetRows(string tableName, DBML.Common.Criteria.SelectCriteria criteria);
		/// <summary>
		/// The criteria string is passed through as raw SQL, so it must already be a valid
		/// condition.
		/// </summary>
		void DeleteRows(string tableName, string criteria);
		System.Collections.ArrayList GetFieldNames(string tableName);
		System.Collections.ArrayList GetPrimaryKeyFieldNames(string tableName);
		/// <summary>
		/// Reports the identity column of the table, which the database assigns on insert.
		/// </summary>
		string GetIdentityFieldName(string tableName);
		bool IsForeignField(string tableName, string fieldName);
		DBML.Interface.Provider.enumDataType GetFieldType(string tableName, string fieldName);
		bool IsFieldRequired(string tableName, string fieldName);
		object GetFieldDefaultValue(string tableName, string fieldName);
		int GetFieldLength(string tableName, string fieldName);
		string GetForeignFieldsTableName(string tableName, string fieldName);

		
	}
}
