/*
 * Row operations driven by table name: build or create rows, find one by integer id or field
 * condition, delete by key fields, and search collections.
 */
using DBML.Interface.Criteria;
namespace DBML.Interface{
	public interface IDynamicManager{
		IDataRow BuildRow(string tableName);
		IDataRow NewTableRow(string tableName);
		IDataRow SearchRow(string tableName, int id);
		IDataRow SearchRow(string tableName, IFieldCollection condition);
		void DeleteRow(string tableName, IFieldCollection pk);
		IRowCollection SearchRows(string tableName, string criteria);
		IRowCollection SearchRows(string tableName, object criteria);
	}
}
