/*
 * Implements IProvider for Access databases over OLE DB, using one OleDbConnection and one
 * reusable OleDbCommand per instance. Each query method opens the connection, runs, and closes it
 * again, so calls on one instance cannot overlap: while a reader from RunReader is open, another
 * call fails at Open. Schema methods read OLE DB schema rowsets and map them to DBTable and
 * DBField, and Columns marks foreign-key columns by also calling ForeignKeyColumns. Stored
 * procedures, multiple databases and several metadata calls throw instead.
 */
using System;
using System.Data;
using System.Data.OleDb;

using DBML.Provider;
using DBML.Interface.Provider;
using System.Collections;

namespace DBML.Common.Provider
{
	public class AccessProvider : IProvider
	{
		OleDbConnection con;
		OleDbCommand cmd;
		OleDbTransaction transaction;
		// as given, for Clone: once the connection is open, its ConnectionString drops a password
		string connectionString;

		public AccessProvider(string connectionString)
		{
			Initialize(connectionString);
		}

		#region IProvider Members

		/// <summary>
		/// Only an Open connection is closed; other states are left alone.
		/// </summary>
		public void CloseConnection()
		{
			if (con.State == ConnectionState.Open)
			{
				con.Close();
			}
		}

		/// <summary>
		/// Builds a fresh connection and a text command bound to it, and drops any transaction
		/// reference. Clone relies on this with the saved string.
		/// </summary>
		public void Initialize(string parameters)
		{
			connectionString = parameters;
			con = new OleDbConnection(parameters);
			cmd = new OleDbCommand();
			cmd.CommandType = CommandType.Text;
			cmd.Connection = con;
			transaction = null;
		}

		public void ChangeDatabase(string db)
		{
			throw new NotImplementedException("Access does not have concept of Database.");
		}
		
		public void Run(string sql)
		{
            try
            {
                cmd.CommandText = sql;
                con.Open();
                cmd.ExecuteNonQuery();
            }
            finally
            {
                con.Close();
            }
		}

		/// <summary>
		/// The unboxing cast requires the scalar to be a boxed int; a null result or another
		/// numeric type throws.
		/// </summary>
		public int RunInt(string sql)
		{
            try
            {
                con.Open();
                cmd.CommandText = sql;
                return (int)cmd.ExecuteScalar();
            }
            finally
            {
                con.Close();
            }
		}

		/// <summary>
		/// The connection stays open for the returned reader and is closed when the reader closes,
		/// via CommandBehavior.CloseConnection. Only if ExecuteReader fails is it closed here
		/// before rethrowing.
		/// </summary>
		public IDataReader RunReader(string sql)
		{
			con.Open();
			cmd.CommandText = sql;
			try
			{
				return cmd.ExecuteReader(CommandBehavior.CloseConnection);
			}
			catch
			{
				con.Close();
				throw;
			}
		}

		public object RunScalar(string sql)
		{
            try
            {
                cmd.CommandText = sql;
                con.Open();
                object returnValue = cmd.ExecuteScalar();
                con.Close();
                return returnValue;
            }
            finally
            {
                con.Close();
            }
		}

		public void RunSp(string spName)
		{
			throw new Exception("Not supported");
		}

		/// <summary>
		/// Gives a separate connection and command built from the saved string, with no
		/// transaction; DBCore.getInstance hands out these clones.
		/// </summary>
		public IProvider Clone()
		{
			return new AccessProvider(connectionString);
		}

		public IDbConnection GetConnection()
		{
			return con;
		}

		public void BeginTransaction()
		{
			transaction = con.BeginTransaction();
		}

		public void CommitTransaction()
		{
			if (transaction != null)
				transaction.Commit();
		}

		public void RoolBacktransaction()
		{
			if (transaction != null)
				transaction.Rollback();
		}

		public bool SupportsTransaction
		{
			get
			{
				return false;
			}
		}
		public bool SupportsSp
		{
			get
			{
				return false;
			}
		}
		public string[] Databases()
		{
			throw new NotImplementedException("ACCESS does not have databases.");
		}

		public DBTable[] Tables(string db)
		{
			throw new NotImplementedException("ACCESS does not have databases.");
		}

		public DBTable[] Tables()
		{
			System.Data.DataTable dt;
			DBTable[] retVal;

			con.Open();
			// Restrictions are catalog, schema, table name and table type, so only user tables are
			// listed; column 2 of the rowset is TABLE_NAME.
			dt = con.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, new object[] {null, null, null, "TABLE"});
			con.Close();

			retVal = new DBTable[dt.Rows.Count];
			int i =0;
			foreach (System.Data.DataRow dr in dt.Rows)
			{
				retVal[i] = new DBTable();
				retVal[i].tableName = (string)dr[2];
				i++;
			}
			return retVal;
		}

		public DBTable[] Views(string databaseName)
		{
			System.Data.DataTable dt;
			DBTable[] retVal;

			con.Open();
			// Works like Tables but with type VIEW; databaseName is not used.
			dt = con.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, new object[] {null, null, null, "VIEW"});
			con.Close();

			retVal = new DBTable[dt.Rows.Count];
			int i =0;
			foreach (System.Data.DataRow dr in dt.Rows)
			{
				retVal[i] = new DBTable();
				retVal[i].tableName = (string)dr[2];
				i++;
			}
			return retVal;
		}


		public DBField[] Columns(string tableName)
		{
			System.Data.DataTable dt;
			DBField[] retVal;

			// The connection is closed before ForeignKeyColumns runs, because that method opens it
			// again and Open fails on an already open connection.
			con.Open();
			dt = con.GetOleDbSchemaTable(OleDbSchemaGuid.Columns, new object[] {null, null, tableName, null});
			con.Close();

			retVal = new DBField[dt.Rows.Count];

			DBField[] foreignFields = ForeignKeyColumns(tableName);
			System.Collections.ArrayList foreignFieldNames = new System.Collections.ArrayList();

			foreach (DBField fld in foreignFields)
			{
				foreignFieldNames.Add(fld.name);
			}

			int i = 0;
			foreach (System.Data.DataRow dr in dt.Rows)
			{
				retVal[i] = new DBField();
				ReadTableField(retVal[i], dr);

				// A column matched by several foreign keys takes the table of the first one, since
				// IndexOf returns the first match.
				if (foreignFieldNames.Contains(retVal[i].name))
				{
					retVal[i].isForeign = true;
					retVal[i].foreignTable = foreignFields[foreignFieldNames.IndexOf(retVal[i].name)].foreignTable;
				}
				i++;
			}

			return retVal;
		}

		/// <summary>
		/// Number and Long give 0, Bool gives false, and every other type gives a string of two
		/// double-quote characters.
		/// </summary>
		private string GetDefaultValue(enumDataType type)
		{
			if (type == enumDataType.Number || type == enumDataType.Long || type == enumDataType.Long)
			{
				return "0";
			}
			if (type == enumDataType.Bool) return "false";

			return "\"\"";
		}
		private void ReadTableField(DBField fld, System.Data.DataRow dr)
		{
			fld.name = (string) dr["COLUMN_NAME"];
			fld.isNullable = (bool)dr["IS_NULLABLE"];
			if ( ! dr.IsNull("CHARACTER_OCTET_LENGTH") )
			{
				fld.length = (int) (long) dr["CHARACTER_MAXIMUM_LENGTH"];
			}

			int typeTemp = (int) dr["DATA_TYPE"];

			// A COLUMN_FLAGS value of exactly 90 sets both isPrimary and isIdentity; any other
			// value leaves both untouched.
			if ((long)dr["COLUMN_FLAGS"] == 90L)
			{
				fld.isPrimary = true;
				fld.isIdentity = true;
			}
			GetDataType(typeTemp, ref fld.dataType);

			// A declared default is taken as its text; otherwise a placeholder from
			// GetDefaultValue is used.
			if ((bool)dr["COLUMN_HASDEFAULT"])
			{
				fld.defaultValue = (string)dr["COLUMN_DEFAULT"];
			}
			else
			{
				fld.defaultValue = GetDefaultValue(fld.dataType);
			}
		}

		/// <summary>
		/// Types not listed here, and the four listed with no assignment, leave fieldDataType as it
		/// was.
		/// </summary>
		private void GetDataType(int dataType, ref enumDataType fieldDataType)
		{
			switch (dataType)
			{
				case (int) OleDbType.Integer:
					fieldDataType = DBML.Interface.Provider.enumDataType.Number;
					break;
				case (int) OleDbType.Numeric:
					fieldDataType = DBML.Interface.Provider.enumDataType.Decimal;
					break;
				case (int) OleDbType.Double:
					fieldDataType = DBML.Interface.Provider.enumDataType.Float;
					break;
				case (int) OleDbType.Single:
					fieldDataType = DBML.Interface.Provider.enumDataType.Float;
					break;
				case (int) OleDbType.SmallInt:
					fieldDataType = DBML.Interface.Provider.enumDataType.Number;
					break;
				case (int) OleDbType.UnsignedTinyInt:
					fieldDataType = DBML.Interface.Provider.enumDataType.Byte;
					break;
				case (int) OleDbType.Boolean:
					fieldDataType = DBML.Interface.Provider.enumDataType.Bool;
					break;
				case (int) OleDbType.Date:
					fieldDataType = DBML.Interface.Provider.enumDataType.DateTime;
					break;
				case (int) OleDbType.WChar:
					fieldDataType = DBML.Interface.Provider.enumDataType.String;
					break;
				case (int) OleDbType.Currency:
				case (int) OleDbType.BSTR:
				case (int) OleDbType.IDispatch:
				case (int) OleDbType.Error:
					break;

			}
		}
		public DBField Column(string tableName, string columnName)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		/// <summary>
		/// Filters the full Columns result, so it costs the same two schema reads.
		/// </summary>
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
			System.Data.DataTable dt;
			DBField[] retVal;

			con.Open();
			// The sixth restriction is FK_TABLE_NAME, so this lists the table's own referencing
			// columns along with the table each one points to.
			dt = con.GetOleDbSchemaTable(OleDbSchemaGuid.Foreign_Keys, new object[] {null, null, null, null, null, tableName});
			con.Close();

			retVal = new DBField[dt.Rows.Count];

			int i = 0;
			foreach (System.Data.DataRow dr in dt.Rows)
			{
				retVal[i] = new DBField();
				retVal[i].name = dr["FK_COLUMN_NAME"].ToString();
				retVal[i++].foreignTable = dr["PK_TABLE_NAME"].ToString();
			}

			return retVal;
		}

		public System.Collections.ArrayList ForeignTables(string tableName)
		{
			System.Data.DataTable dt;
			System.Collections.ArrayList retVal;

			con.Open();
			// Here the third restriction, PK_TABLE_NAME, is set, so each entry is a pair of a
			// table and its column that refer to tableName.
			dt = con.GetOleDbSchemaTable(OleDbSchemaGuid.Foreign_Keys, new object[] {null, null, tableName, null, null, null});
			con.Close();

			retVal = new System.Collections.ArrayList();

			foreach (System.Data.DataRow dr in dt.Rows)
			{
				string[] descr = new string[2];
				descr[0] = dr["FK_TABLE_NAME"].ToString();
				descr[1] = dr["FK_COLUMN_NAME"].ToString();
				retVal.Add(descr);
			}

			return retVal;
		}

		public string RowIdentitySelectionCommand
		{
			get
			{
				return "SELECT @@IDENTITY";
			}
		}

		public DBProcedure[] Procedures()
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public System.Data.Common.DbParameterCollection Parameters
		{
			get
			{
				throw new Exception("The method or operation is not implemented.");
			}
		}

		DataSet IProvider.RunSp(string spName)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public DBProcedure Procedure(string name)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		#endregion

		#region IProvider Members


		/// <summary>
		/// Any state other than Closed counts, including Broken.
		/// </summary>
		public bool IsAvailable()
		{
			return (con.State != ConnectionState.Closed);
		}

		/// <summary>
		/// Runs every statement but the last with ExecuteNonQuery and returns the last one's
		/// scalar, all on one open connection. For an insert followed by
		/// RowIdentitySelectionCommand, the identity is read on the same connection that inserted.
		/// An empty list opens, closes and returns 0.
		/// </summary>
		public int RunInt(ArrayList sql)
		{
            try
            {
                int resultInt = 0;

                con.Open();
                for (int i = 0; i < sql.Count; i++)
                {
                    cmd.CommandText = sql[i].ToString();
                    if (i < sql.Count - 1)
                    {
                        cmd.ExecuteNonQuery();
                    }
                    else
                    {
                        resultInt = (int)cmd.ExecuteScalar();
                    }
                }

                return resultInt;
            }
            finally
            {
                con.Close();
            }
		}

		public long RunLong(string sql)
		{
			throw new NotImplementedException("RunLong is not supported on Access");
		}

		#endregion
	}
}
