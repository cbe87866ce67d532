using System;
using System.Data;
using System.Data.SQLite;

using DBML.Provider;
using DBML.Interface.Provider;
using System.Collections;

namespace DBML.Common.Provider
{
	/// <summary>
	/// Provider for a SQLite database file. An INTEGER PRIMARY KEY column is the table's identity
	/// (SQLite's rowid), read back with last_insert_rowid().
	/// </summary>
	public class SQLiteProvider : IProvider
	{
		/// <summary>
		/// The one command reused by Run, RunLong, RunScalar and the batch RunInt; its text is
		/// overwritten on each call, so these calls must not overlap.
		/// </summary>
		SQLiteConnection con;
		SQLiteCommand cmd;
		/// <summary>
		/// Set from BeginTransaction until commit or rollback; while it is set, Close leaves the
		/// connection open and readers don't close it.
		/// </summary>
		SQLiteTransaction transaction;

		public SQLiteProvider(string connectionString)
		{
			Initialize(connectionString);
		}

		#region IProvider Members

		public void CloseConnection()
		{
			if (con.State == ConnectionState.Open)
			{
				con.Close();
			}
		}

		/// <summary>
		/// Replaces the connection and command and forgets any transaction; the connection is not
		/// opened here, the first call that needs it opens it.
		/// </summary>
		public void Initialize(string parameters)
		{
			con = new SQLiteConnection(parameters);
			cmd = new SQLiteCommand();
			cmd.CommandType = CommandType.Text;
			cmd.Connection = con;
			transaction = null;
		}

		// the connection stays open from BeginTransaction to its commit or rollback
		private void Open()
		{
			if (con.State != ConnectionState.Open)
			{
				con.Open();
			}
		}

		/// <summary>
		/// Inside a transaction the connection must stay open, so it is closed only when no
		/// transaction is pending.
		/// </summary>
		private void Close()
		{
			if (transaction == null)
			{
				con.Close();
			}
		}

		public void ChangeDatabase(string db)
		{
			throw new NotImplementedException("SQLite does not have concept of Database.");
		}

		public void Run(string sql)
		{
			try
			{
				cmd.CommandText = sql;
				Open();
				cmd.ExecuteNonQuery();
			}
			finally
			{
				Close();
			}
		}

		/// <summary>
		/// Narrows RunLong's result to int.
		/// </summary>
		public int RunInt(string sql)
		{
			return (int)RunLong(sql);
		}

		public long RunLong(string sql)
		{
			try
			{
				Open();
				cmd.CommandText = sql;
				// ExecuteScalar gives null when the query returns no row, and Convert.ToInt64
				// turns null into 0.
				return Convert.ToInt64(cmd.ExecuteScalar());
			}
			finally
			{
				Close();
			}
		}

		public IDataReader RunReader(string sql)
		{
			Open();
			// closing a reader that closes the connection disposes its command: each reader gets its own
			SQLiteCommand readerCmd = new SQLiteCommand(sql, con);
			try
			{
				// Without a transaction the reader owns the open connection, and closing the
				// reader closes it; inside one the connection stays open for the transaction.
				return readerCmd.ExecuteReader(transaction == null ? CommandBehavior.CloseConnection : CommandBehavior.Default);
			}
			catch
			{
				// If the reader can't be made, nothing else would close the connection, so it is
				// closed here unless a transaction holds it.
				Close();
				throw;
			}
		}

		public object RunScalar(string sql)
		{
			try
			{
				cmd.CommandText = sql;
				Open();
				return cmd.ExecuteScalar();
			}
			finally
			{
				Close();
			}
		}

		/// <summary>
		/// Runs every statement but the last as a non-query and returns the last one's scalar as
		/// int, all on one open connection. For { "INSERT ...", "SELECT last_insert_rowid()" } that
		/// is the new row's id; an empty list returns 0.
		/// </summary>
		public int RunInt(ArrayList sql)
		{
			try
			{
				int resultInt = 0;

				Open();
				for (int i = 0; i < sql.Count; i++)
				{
					cmd.CommandText = sql[i].ToString();
					if (i < sql.Count - 1)
					{
						cmd.ExecuteNonQuery();
					}
					else
					{
						resultInt = Convert.ToInt32(cmd.ExecuteScalar());
					}
				}

				return resultInt;
			}
			finally
			{
				Close();
			}
		}

		public DataSet RunSp(string spName)
		{
			throw new Exception("Not supported");
		}

		public IProvider Clone()
		{
			// The copy has its own connection and command and no transaction, so it shares no open
			// state with this one.
			return new SQLiteProvider(con.ConnectionString);
		}

		public IDbConnection GetConnection()
		{
			return con;
		}

		public void BeginTransaction()
		{
			Open();
			transaction = con.BeginTransaction();
		}

		public void CommitTransaction()
		{
			if (transaction != null)
			{
				transaction.Commit();
				transaction = null;
				// The transaction is null by now, so this Close really closes the connection.
				Close();
			}
		}

		public void RoolBacktransaction()
		{
			if (transaction != null)
			{
				transaction.Rollback();
				transaction = null;
				Close();
			}
		}

		public bool SupportsTransaction
		{
			get
			{
				return true;
			}
		}

		public bool SupportsSp
		{
			get
			{
				return false;
			}
		}

		public bool IsAvailable()
		{
			// True while a transaction or an open reader keeps the connection open.
			return (con.State != ConnectionState.Closed);
		}

		public System.Data.Common.DbParameterCollection Parameters
		{
			get
			{
				throw new Exception("The method or operation is not implemented.");
			}
		}

		public string[] Databases()
		{
			throw new NotImplementedException("SQLite does not have databases.");
		}

		public DBTable[] Tables(string db)
		{
			throw new NotImplementedException("SQLite does not have databases.");
		}

		public DBTable[] Tables()
		{
			return ReadTables("table");
		}

		public DBTable[] Views(string databaseName)
		{
			// SQLite has no databases, so databaseName is not used.
			return ReadTables("view");
		}

		private DBTable[] ReadTables(string type)
		{
			// The sqlite_ prefix leaves out SQLite's internal tables such as sqlite_sequence.
			DataTable dt = Query("SELECT name FROM sqlite_master WHERE type=@p AND name NOT LIKE 'sqlite_%' ORDER BY name", type);
			DBTable[] retVal = new DBTable[dt.Rows.Count];
			int i = 0;
			foreach (DataRow dr in dt.Rows)
			{
				retVal[i] = new DBTable();
				retVal[i].tableName = (string)dr[0];
				i++;
			}
			return retVal;
		}

		// runs a schema query that takes one value
		private DataTable Query(string sql, string value)
		{
			SQLiteCommand schemaCmd = new SQLiteCommand(sql, con);
			schemaCmd.Parameters.AddWithValue("@p", value);
			DataTable dt = new DataTable();
			// Query never calls Open: the adapter's Fill opens a closed connection itself and
			// closes it again afterwards.
			new SQLiteDataAdapter(schemaCmd).Fill(dt);
			return dt;
		}

		public DBField[] Columns(string tableName)
		{
			DataTable dt = Query("SELECT * FROM pragma_table_info(@p)", tableName);
			DBField[] retVal = new DBField[dt.Rows.Count];
			DBField[] foreignFields = ForeignKeyColumns(tableName);
			int pkCount = 0;
			foreach (DataRow dr in dt.Rows)
			{
				// The key columns are counted first because identity depends on the key having
				// exactly one column.
				if (Convert.ToInt32(dr["pk"]) > 0) pkCount++;
			}

			int i = 0;
			foreach (DataRow dr in dt.Rows)
			{
				DBField fld = retVal[i++] = new DBField();
				fld.name = (string)dr["name"];
				string type = dr["type"].ToString().ToUpper();
				// VARCHAR(50) gives the type VARCHAR and the length 50
				int open = type.IndexOf('(');
				if (open != -1)
				{
					// DECIMAL(10,2) gives length 10 and type DECIMAL; when the number doesn't
					// parse, TryParse sets the length to 0.
					int.TryParse(type.Substring(open + 1).TrimEnd(')').Split(',')[0], out fld.length);
					type = type.Substring(0, open).Trim();
				}
				fld.dataType = GetDataType(type);
				fld.isNullable = Convert.ToInt32(dr["notnull"]) == 0;
				fld.defaultValue = dr.IsNull("dflt_value") ? null : dr["dflt_value"].ToString();
				fld.isPrimary = Convert.ToInt32(dr["pk"]) > 0;
				// Only a lone INTEGER key column is the rowid, so an INT key or a key over two
				// columns is not an identity.
				fld.isIdentity = fld.isPrimary && pkCount == 1 && type == "INTEGER";
				// A column that belongs to several foreign keys takes the table of the last one
				// listed.
				foreach (DBField fk in foreignFields)
				{
					if (fk.name == fld.name)
					{
						fld.isForeign = true;
						fld.foreignTable = fk.foreignTable;
					}
				}
			}
			return retVal;
		}

		// the field types of the values System.Data.SQLite reads for each declared type
		private enumDataType GetDataType(string type)
		{
			// Matched against the upper-cased type with any size removed; an unlisted type, or a
			// column declared without a type, gives Unknown.
			switch (type)
			{
				case "BIT":
				case "BOOL":
				case "BOOLEAN":
					return enumDataType.Bool;
				case "TINYINT":
					return enumDataType.Byte;
				case "SMALLINT":
					return enumDataType.Int16;
				case "INT":
					return enumDataType.Number;
				case "INTEGER":
				case "BIGINT":
					return enumDataType.Long;
				case "REAL":
				case "FLOAT":
				case "DOUBLE":
					return enumDataType.Double;
				case "DECIMAL":
				case "NUMERIC":
				case "MONEY":
					return enumDataType.Decimal;
				case "DATE":
				case "DATETIME":
				case "TIMESTAMP":
					return enumDataType.DateTime;
				case "CHAR":
				case "NCHAR":
				case "VARCHAR":
				case "NVARCHAR":
				case "TEXT":
				case "NTEXT":
				case "CLOB":
					return enumDataType.String;
				case "BLOB":
				case "IMAGE":
					return enumDataType.Image;
				default:
					return enumDataType.Unknown;
			}
		}

		public DBField Column(string tableName, string columnName)
		{
			// Reads all of the table's columns on each call; returns null when no column has that
			// name, and the comparison is case-sensitive.
			foreach (DBField fld in Columns(tableName))
			{
				if (fld.name == columnName)
				{
					return fld;
				}
			}
			return null;
		}

		public DBField[] PrimaryKeyColumns(string tableName)
		{
			DBField[] entireTableColumns = Columns(tableName);
			System.Collections.ArrayList primaryKeyColumns = new System.Collections.ArrayList();
			foreach (DBField fld in entireTableColumns)
			{
				if (fld.isPrimary)
				{
					primaryKeyColumns.Add(fld);
				}
			}
			return (DBField[])primaryKeyColumns.ToArray(typeof(DBField));
		}

		public DBField[] ForeignKeyColumns(string tableName)
		{
			DataTable dt = Query("SELECT * FROM pragma_foreign_key_list(@p)", tableName);
			DBField[] retVal = new DBField[dt.Rows.Count];

			int i = 0;
			foreach (DataRow dr in dt.Rows)
			{
				retVal[i] = new DBField();
				retVal[i].name = dr["from"].ToString();
				retVal[i].isForeign = true;
				retVal[i++].foreignTable = dr["table"].ToString();
			}

			return retVal;
		}

		/// <summary>
		/// The tables that refer to this one, each as { referring table, its column }.
		/// </summary>
		public ArrayList ForeignTables(string tableName)
		{
			DataTable dt = Query("SELECT m.name, f.\"from\" FROM sqlite_master m, pragma_foreign_key_list(m.name) f WHERE m.type='table' AND f.\"table\"=@p", tableName);
			ArrayList retVal = new ArrayList();

			foreach (DataRow dr in dt.Rows)
			{
				string[] descr = new string[2];
				descr[0] = dr[0].ToString();
				descr[1] = dr[1].ToString();
				retVal.Add(descr);
			}

			return retVal;
		}

		public string RowIdentitySelectionCommand
		{
			get
			{
				// SQLite keeps last_insert_rowid per connection, so it belongs in the same open
				// run as the insert, as in the batch RunInt.
				return "SELECT last_insert_rowid()";
			}
		}

		public DBProcedure[] Procedures()
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public DBProcedure Procedure(string name)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		#endregion
	}
}
