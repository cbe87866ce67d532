using DBML;
using DBML.Interface;

namespace DBML.Common.Interface
{
	/// <summary>
	/// an interface for all value objects
	/// </summary>
	public interface IValueObject:IDataRow
	{
		/// <summary>
		/// Names the table this row object is read from and saved to.
		/// </summary>
		string TableName{get;}
		string GetFieldName(int index);
		void Delete();
		void SaveData();
		DBML.Common.Concrete.DalFieldCollection PrimaryKeyFields{get;}
	
	}
}
