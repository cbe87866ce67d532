/*
 * A field set that renders as a SQL clause and serves as a row condition.
 */
namespace DBML.Interface{
	public interface IFieldCollection{
		string GetSqlClause();
	}
}
