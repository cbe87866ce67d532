/*
 * Contract for a database back end. It is configured by a parameter string, runs SQL text or
 * stored procedures and returns results as a reader, a scalar or numbers, manages the connection
 * and transactions, and reports the schema (databases, tables, views, columns, keys, procedures)
 * as DBTable, DBField and DBProcedure objects. Clone returns another provider.
 */
using System.Data;
using System.Data.Common;
using System.Collections;

namespace DBML.Provider {
	public interface IProvider {
		
		void		Initialize(string parameters);
		
		void		ChangeDatabase(string db);

		void		Run(string sql);
		int			RunInt(string sql);
		long		RunLong(string sql);
		int			RunInt(ArrayList sql);
		IDataReader	RunReader(string sql);
		object		RunScalar(string sql);
		
		DataSet		RunSp(string spName);
		
		void		CloseConnection();
		bool		IsAvailable();

		IProvider	Clone();

		IDbConnection GetConnection();
		void		BeginTransaction();
		void		CommitTransaction();
		void		RoolBacktransaction();

		/// <summary>
		/// Callers can check SupportsTransaction and SupportsSp before using the transaction
		/// methods or RunSp.
		/// </summary>
		bool		SupportsTransaction {get;}
		bool		SupportsSp {get;}

		DbParameterCollection		Parameters {get;}

		string[]	Databases();
		Interface.Provider.DBTable[] Tables(string databaseName);
		Interface.Provider.DBTable[] Tables();
		ArrayList	ForeignTables(string tableName);
		Interface.Provider.DBTable[] Views(string databaseName);
		Interface.Provider.DBField[]	Columns(string tableName);
		Interface.Provider.DBField	Column(string tableName, string columnName);
		Interface.Provider.DBField[]	PrimaryKeyColumns(string tableName);
		Interface.Provider.DBField[]	ForeignKeyColumns(string tableName);
		Interface.Provider.DBProcedure[] Procedures();
		Interface.Provider.DBProcedure Procedure(string name);
		string	RowIdentitySelectionCommand {get;}

	}
}
