/*
 * Schema description of one table: its name and its column descriptions.
 */
namespace DBML.Interface.Provider
{
	public class DBTable
	{
		public DBTable()
		{}
		
		public string tableName;
		public DBField[] fields;
	}
}
