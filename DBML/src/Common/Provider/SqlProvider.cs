/*
 * Implements IProvider for SQL Server with one connection and one command object that all query
 * and metadata methods share, so an instance runs one statement at a time. Query methods open the
 * connection when needed, and Close shuts it again unless a transaction is active. During a
 * transaction the connection and the command's transaction stay in place until CommitTransaction
 * or RoolBacktransaction. Metadata methods run the catalog procedures sp_databases, sp_tables,
 * sp_columns, sp_pkeys, sp_fkeys, sp_stored_procedures and sp_sproc_columns through the same
 * command, then set it back to Text afterwards. Columns merges the sp_columns rows with primary
 * and foreign key data by column name into DBField objects.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Data.SqlClient;
using System.Collections;
using DBML.Provider;
using DBML.Interface.Provider;

namespace DBML.Common.Provider
{
	/// <summary>
	/// Summary description for SqlProvider.
	/// </summary>
	public class SqlProvider: IProvider{
		/// <summary>
		/// Static, so it counts RunReader calls across all instances; only the trace output reads
		/// it.
		/// </summary>
		private static int queryCounter = 0;
		private SqlConnection con;
		/// <summary>
		/// The single command every method reuses: its CommandType, CommandText, Parameters and
		/// Transaction carry over between calls, which is why the metadata methods restore Text in
		/// their finally blocks.
		/// </summary>
		private SqlCommand cmd;
		/// <summary>
		/// Non-null only between BeginTransaction and commit or rollback; Close checks it to keep
		/// the connection open meanwhile.
		/// </summary>
		private SqlTransaction transaction;
		/// <summary>
		/// As given, for Clone: once the connection is open, its ConnectionString drops the password.
		/// </summary>
		private string connectionString;
		public SqlProvider(string connectionString){
			Initialize(connectionString);
		}

		/// <summary>
		/// Closes the connection even inside a transaction, unlike the private Close.
		/// </summary>
		public void CloseConnection(){
			if(con.State == ConnectionState.Open)
				con.Close();
		}
		#region Hack this space to continue work

		/// <summary>
		/// Builds a fresh, unopened connection and a Text command bound to it; any earlier
		/// transaction reference is cleared.
		/// </summary>
		public void Initialize(string parameters){
			connectionString = parameters;
			con = new SqlConnection(parameters);
			cmd = new SqlCommand();
			cmd.CommandType = CommandType.Text;
			cmd.Connection = con;
			transaction = null;
		}

		// the connection stays open from BeginTransaction to its commit or rollback
		private void Open(){
			if(con.State != ConnectionState.Open)
				con.Open();
		}

		private void Close(){
			if(transaction == null)
				con.Close();
		}

		/// <summary>
		/// SqlConnection.ChangeDatabase needs an open connection, so outside a transaction this
		/// only works while something holds the connection open.
		/// </summary>
		public void ChangeDatabase(string db){
			con.ChangeDatabase(db);
		}
		public void Run(string sql){
			try{
				cmd.CommandText = sql;
				// Running fails while a reader from RunReader is still unread.
				Open();
				cmd.ExecuteNonQuery();
			}finally{
				Close();
			}
		}
		public int RunInt(string sql){
			try{
				Open();
				cmd.CommandText = sql;
				// Takes the numeric (decimal) result of SELECT @@IDENTITY as well as an int, such
				// as a count.
				return Convert.ToInt32(cmd.ExecuteScalar());
			}finally{
				Close();
			}
		}
		/// <summary>
		/// The caller must close the reader, because CommandBehavior.CloseConnection is what closes
		/// the shared connection again (outside a transaction).
		/// </summary>
		public IDataReader RunReader(string sql){
			Open();
			cmd.CommandText = sql;
			queryCounter++;
			Trace.WriteLine("QueryCounter=" + queryCounter.ToString());
			try{
				return cmd.ExecuteReader(transaction == null ? CommandBehavior.CloseConnection : CommandBehavior.Default);
			}catch{
				Close();
				throw;
			}
		}
		public object RunScalar(string sql){
			try{
				cmd.CommandText = sql;
				Open();
				object o = cmd.ExecuteScalar();
				Close();
				return o;
			}finally{
				Close();
			}
		}
		/// <summary>
		/// Uses the parameters the caller put into Parameters beforehand. Fill opens and closes the
		/// connection by itself, or leaves it open inside a transaction.
		/// </summary>
		public DataSet RunSp(string spName){
			DataSet ds = new DataSet();
			try{
				SqlDataAdapter da = new SqlDataAdapter();
				da.SelectCommand = cmd;
				cmd.CommandText = spName;
				cmd.CommandType = CommandType.StoredProcedure;

				da.Fill(ds);
			}finally{
				// also when Fill throws, so later text queries don't run as this procedure
				cmd.CommandType = CommandType.Text;
				cmd.Parameters.Clear();				
				Close();
			}
			return ds;
		}
		/// <summary>
		/// Exposes the shared command's parameters; RunSp clears them after each call, so they must
		/// be added right before every RunSp.
		/// </summary>
		public System.Data.Common.DbParameterCollection Parameters{
			get{
				return cmd.Parameters;
			}	
		}
		public IProvider Clone()
		{
			// The clone gets its own connection and command and starts outside any transaction.
			return new SqlProvider(connectionString);
		}

		#endregion
		
		#region Hack this space to continue work
		/// <summary>
		/// Returns the shared connection itself, so opening or closing it changes what IsAvailable
		/// and the query methods see.
		/// </summary>
		public IDbConnection GetConnection(){
			return con;
		}

		#region Transaction

		public void BeginTransaction(){
			// The shared command runs in this transaction until its commit or rollback.
			Open();
			transaction = con.BeginTransaction();
			cmd.Transaction = transaction;
		}

		public void CommitTransaction(){
			if( transaction!= null){
				transaction.Commit();
				// Clearing the transaction first lets Close actually shut the connection.
				transaction = null;
				Close();
			}
		}
		public void RoolBacktransaction(){
			if(transaction != null){
				transaction.Rollback();
				// Same order as in CommitTransaction, so the connection closes.
				transaction = null;
				Close();
			}
		}
		public bool SupportsTransaction{
			get{
				return true;
			}
		}


		public bool SupportsSp{
			get{
				return true;
			}
		}


		#endregion
		public string[] Databases(){
			cmd.CommandType = CommandType.StoredProcedure;
			cmd.CommandText = "sp_databases";
			ArrayList list = new ArrayList();
			try{
				con.Open();
				SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.CloseConnection);
				while(dr.Read()){
					list.Add(dr[0]);
				}
				dr.Close();
			}finally{
				// also when the call fails; the next query on this instance expects a Text command
				// with no parameters and, outside a transaction, a closed connection
				cmd.CommandType = CommandType.Text;
				cmd.Parameters.Clear();
				Close();
			}
			// Ordinal 0 of the sp_databases result is the database name; the foreach cast needs
			// every entry to be a string.
			string[] dbNames = new string[list.Count];
			int i=0;
			foreach(string dbName in list)
			{
				dbNames[i++] = dbName;
			}
			return dbNames;
		}
		public DBTable[] Tables(string databaseName){
			ArrayList tbls =  new ArrayList();
			cmd.CommandType = CommandType.StoredProcedure;
			cmd.CommandText = "sp_tables";
			// @table_qualifier restricts the catalog to databaseName; ordinal 2 of the result,
			// TABLE_NAME, is what gets collected.
			SqlParameter param = new SqlParameter("@table_qualifier",databaseName);
			cmd.Parameters.Add(param);
			// sp_tables takes a comma-separated list of single-quoted types, so the quotes are
			// part of the value.
			param = new SqlParameter("@table_type","'TABLE'");
			cmd.Parameters.Add(param);
			try{
				con.Open();
				SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.CloseConnection);
				while(dr.Read()){
					tbls.Add(dr[2]);
				}
				dr.Close();
			}finally{
				cmd.CommandType = CommandType.Text;
				cmd.Parameters.Clear();
				Close();
			}
			DBTable[] arrRet = new DBTable[tbls.Count];
			int i=0;
			foreach(string tbl in tbls)
			{
				arrRet[i] = new DBTable();
				arrRet[i].tableName = tbl;
				i++;
			}
			return arrRet;
		}

		/// <summary>
		/// Uses the database the connection currently points at, which is the one in the connection
		/// string until ChangeDatabase is called.
		/// </summary>
		public DBTable[] Tables(){
			return this.Tables(con.Database);
		}
		public DBTable[] Views(string databaseName)
		{
			ArrayList tbls =  new ArrayList();
			cmd.CommandType = CommandType.StoredProcedure;
			cmd.CommandText = "sp_tables";
			SqlParameter param = new SqlParameter("@table_qualifier",databaseName);
			cmd.Parameters.Add(param);
			// Same query as Tables, with only the view type requested.
			param = new SqlParameter("@table_type","'VIEW'");
			cmd.Parameters.Add(param);
			try{
				con.Open();
				SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.CloseConnection);
				while(dr.Read()){
					tbls.Add(dr[2]);
				}
				dr.Close();
			}finally{
				cmd.CommandType = CommandType.Text;
				cmd.Parameters.Clear();
				Close();
			}
			DBTable[] arrRet = new DBTable[tbls.Count];
			int i=0;
			foreach(string tbl in tbls)
			{
				arrRet[i] = new DBTable();
				arrRet[i].tableName = tbl;
				i++;
			}
			return arrRet;
		}

		/// <summary>
		/// Maps a SQL type name to C# default-value source text, e.g. "int" gives "0", "bit" gives
		/// "false", "datetime" gives "null", and any other type gives the text of an empty string
		/// literal.
		/// </summary>
		private string GetDefaultValue(string type){
			if(type == "int" || type == "byte"||type =="bigint"|| type == "float" || type == "real"||type == "smallint")
				return "0";
			if(type == "bit")
				return "false";
			if(type == "nvarchar")
				return "\"\"";
			if (type == "datetime")
				return "null";
			return "\"\"";
		}
		/// <summary>
		/// Matches exact lower-case type names as the catalog procedures report them; only int has
		/// an identity variant here, so "bigint identity" or "numeric" map to Unknown.
		/// </summary>
		public enumDataType GetDataType(string type){
			switch(type){
				case "bit":
					return enumDataType.Bool;
				case "tinyint":
					return enumDataType.Byte;
				case "int":
				case "int identity":
					return enumDataType.Number;
				case "bigint":
					return enumDataType.Long;
				case "smallint":
					return enumDataType.Int16;
				case "image":
					return enumDataType.Image;
				case "float":
					return enumDataType.Double;
				case "real":
					return enumDataType.Float;
				case "money":
				case "decimal":
					return enumDataType.Decimal;
				case "datetime":
				case "smalldatetime":
					return enumDataType.DateTime;
				case "char":
				case "nchar":
				case "varchar":
				case "nvarchar":
				case "text":
				case "ntext":
					return enumDataType.String;
				default:
					return enumDataType.Unknown;
			}

		}
		/// <summary>
		/// Primary-key data is merged first and foreign-key data last; a column that is both keeps
		/// isPrimary and gets isForeign.
		/// </summary>
		public DBField[] Columns(string tableName){
			// Takes several round trips: one sp_columns call for the table, plus another
			// sp_columns call for every key column inside PrimaryKeyColumns and ForeignKeyColumns.
			DBField[] allFields = InnerReadColumns(tableName, "");
			DBField[] foreignFields= ForeignKeyColumns(tableName);
			DBField[] primaryFields= PrimaryKeyColumns(tableName);
			MergeFieldsData(allFields, primaryFields);
			MergeFieldsData(allFields, foreignFields);
			return allFields;
		}

		/// <summary>
		/// Copies the key flags onto the matching fields by name, keeping a primary flag set before.
		/// Fields with no match keep the values InnerReadColumnData gave them.
		/// </summary>
		private void MergeFieldsData(DBField[] allFields, DBField[] specialFields){
			foreach(DBField fld in allFields)
			{
				// Exact, case-sensitive name match; the first match wins when a column appears in
				// several foreign keys.
				int index= this.FieldsIndexOfValue(specialFields, fld.name);
				if(index != -1){
					// In the primary pass isForeign is false and foreignTable empty, so this
					// resets them; the later foreign pass sets them again for foreign key columns.
					fld.isForeign = specialFields[index].isForeign;
					fld.isPrimary = fld.isPrimary || specialFields[index].isPrimary;
					fld.foreignTable = specialFields[index].foreignTable;
				}
			}
		}

		/// <summary>
		/// Returns the position of the first field named fieldName, or -1, which is also the result
		/// for an empty array.
		/// </summary>
		private int FieldsIndexOfValue(DBField[] fields, string fieldName){
			int count = 0;
			foreach(DBField fld in fields)
			{
				if(fld.name == fieldName)
				{
					return count;
				}
				count++;
			}
			return -1;
		}
		/// <summary>
		/// Returns the first row sp_columns gives for the column name, or null when there is none;
		/// the key lists are still read for the whole table.
		/// </summary>
		public DBField Column(string tableName, string columnName){
			DBField[] allFields = this.InnerReadColumns(tableName,columnName);
			DBField[] foreignFields= this.ForeignKeyColumns(tableName);
			DBField[] primaryFields= this.PrimaryKeyColumns(tableName);
			MergeFieldsData(allFields, primaryFields);
			MergeFieldsData(allFields, foreignFields);
			if(allFields.Length ==0)
				return null;
			return allFields[0];
		}

		private DBField[] InnerReadColumns(string tableName, string columnName){
			ArrayList fields = new ArrayList();
			cmd.CommandType = CommandType.StoredProcedure;
			cmd.CommandText = "sp_columns";
			SqlParameter param = new SqlParameter("@table_name",tableName);
			cmd.Parameters.Add(param);
			// An empty columnName means all columns of the table.
			if(columnName != "")
			{
				param = new SqlParameter("@column_name",columnName);
				cmd.Parameters.Add(param);
			}
			try{
				con.Open();
				SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.CloseConnection);
				while(dr.Read())
				{
					DBField fld = new DBField();
					InnerReadColumnData(dr,fld);
					fields.Add(fld);
				}
				dr.Close();
			}finally{
				cmd.CommandType = CommandType.Text;
				cmd.Parameters.Clear();
				Close();
			}
			DBField[] retArray = new DBField[fields.Count];
			int i =0;
			foreach(DBField fld in fields)
			{
				retArray[i] = fld;
				i++;
			}
			return retArray;
		}
		private void InnerReadColumnData(SqlDataReader dr, DBField fld){
			// Ordinals follow the sp_columns result: 3 COLUMN_NAME, 5 TYPE_NAME, 7 LENGTH, 10
			// NULLABLE and 12 COLUMN_DEF.
			fld.name = dr.GetString(3);
			fld.dataType = this.GetDataType(dr.GetString(5));
			fld.length = dr.GetInt32(7);
			int nullable = dr.GetInt16(10);
			if(nullable == 1){
				fld.isNullable = true;
			}else{
				fld.isNullable = false;
			}
			if(dr.IsDBNull(12)){
				// A column without a default gets the text "null", not a null reference.
				fld.defaultValue = ("null");
			}else{
				fld.defaultValue = dr.GetString(12);
			}
			string typeString = dr[5].ToString();
			// sp_columns reports identity columns with a type name such as "int identity", which
			// is also why GetDataType has that case.
			if(typeString.IndexOf("identity") != -1 )
			{
				fld.isIdentity = true;
			}else{
				fld.isIdentity = false;
			}
		}
		public DBField[] PrimaryKeyColumns(string tableName){
			ArrayList list = new ArrayList();
			cmd.CommandType = CommandType.StoredProcedure;
			cmd.CommandText = "sp_pkeys";
			SqlParameter param = new SqlParameter("@table_name",tableName);
			cmd.Parameters.Add(param);
			try{
				con.Open();
				SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.CloseConnection);
				while(dr.Read()){
					list.Add(dr.GetString(3));
				}
				dr.Close();
			}finally{
				cmd.CommandType = CommandType.Text;
				cmd.Parameters.Clear();
				Close();
			}
			DBField[] retVal = new DBField[list.Count];
			for (int i=0; i< list.Count; i++){
				string columnName = (string)list[i];
				// Each key column is read again through sp_columns, taking element 0, only after
				// the reader is closed, because the shared command and connection can't serve both
				// at once.
				retVal[i] = this.InnerReadColumns(tableName,columnName)[0];
				retVal[i].isForeign = false;
				retVal[i].isPrimary = true;
				retVal[i].foreignTable = "";
			}
			return retVal;
		}
		public ArrayList ForeignTables(string tableName){
			ArrayList list = new ArrayList();
			cmd.CommandType = CommandType.StoredProcedure;
			cmd.CommandText = "sp_fkeys";
			SqlParameter param = new SqlParameter("@pktable_name",tableName);
			cmd.Parameters.Add(param);
			try{
				con.Open();
				SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.CloseConnection);
				while(dr.Read()){
					string[] strArray = new string[2];
					strArray[0] = dr.GetString(6);
					strArray[1] = dr.GetString(7);
					list.Add(strArray);
				}
				dr.Close();
			}finally{
				cmd.CommandType = CommandType.Text;
				cmd.Parameters.Clear();
				Close();
			}
			return list;
		}
		public DBField[] ForeignKeyColumns(string tableName){
			ArrayList list = new ArrayList();
			cmd.CommandType = CommandType.StoredProcedure;
			cmd.CommandText = "sp_fkeys";
			SqlParameter param = new SqlParameter("@fktable_name",tableName);
			cmd.Parameters.Add(param);
			try{
				con.Open();
				SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.CloseConnection);
				while(dr.Read()){
					// The list alternates the foreign key column name and PKTABLE_NAME (ordinal
					// 2), the referenced table; the loop below reads them back in pairs, e.g.
					// entries 0 and 1 fill retVal[0].
					list.Add(dr["FKCOLUMN_NAME"].ToString());
					list.Add(dr.GetString(2));
				}
				dr.Close();
			}finally{
				cmd.CommandType = CommandType.Text;
				cmd.Parameters.Clear();
				Close();
			}
			DBField[] retVal = new DBField[list.Count/2];
			for (int i=0; i< list.Count; i+=2){
				string columnName = (string)list[i];
				string foreignTable = (string)list[i+1];
				retVal[i/2] = this.InnerReadColumns(tableName,columnName)[0];
				retVal[i/2].isForeign = true;
				retVal[i/2].isPrimary = false;
				retVal[i/2].foreignTable = foreignTable;
			}
			return retVal;
		}

		/// <summary>
		/// Runs one sp_sproc_columns round trip per procedure after the name list has been read and
		/// its reader closed.
		/// </summary>
		public DBProcedure[] Procedures(){
			ArrayList names = this.GetProcedureNames();
			DBProcedure[] retarr = new DBProcedure[names.Count];
			for(int i=0; i< retarr.Length ; i++)
			{
				retarr[i]=new DBProcedure();
				retarr[i].name = names[i].ToString();
				retarr[i].parameters = ReadSPParameters(retarr[i].name);
			}
			return retarr;
		}
		private ArrayList GetProcedureNames(){
			cmd.CommandText = "sp_stored_procedures";
			cmd.CommandType = CommandType.StoredProcedure;
			ArrayList names = new ArrayList();
			try{
				con.Open();
				SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.CloseConnection);
				while(dr.Read()){
					string name = dr.GetString(2);
					// sp_stored_procedures reports names with a group number suffix, e.g.
					// "GetOrders;1", which is cut off here.
					int semiColonPos = name.IndexOf(";");
					if (semiColonPos != -1)
					{
						name = name.Substring(0,semiColonPos);
					}
					names.Add(name);
				}
				dr.Close();
			}finally{
				cmd.CommandType = CommandType.Text;
				Close();
			}
			return names;
		}

		private DBProcedureParameter[] ReadSPParameters(string name){
			cmd.CommandText = "sp_sproc_columns";
			cmd.CommandType = CommandType.StoredProcedure;
			SqlParameter param = new SqlParameter("@procedure_name",name);
			cmd.Parameters.Add(param);
			ArrayList parameters = new ArrayList();
			try{
				con.Open();
				SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.CloseConnection);
				while(dr.Read()){
					parameters.Add(ReadSPParameter(dr));
				}
				dr.Close();
			}finally{
				cmd.CommandType = CommandType.Text;
				cmd.Parameters.Clear();
				Close();
			}
			DBProcedureParameter[] retarr = new DBProcedureParameter[parameters.Count];
			for (int i=0; i< retarr.Length ; i++)
			{
				retarr[i] = (DBProcedureParameter)parameters[i];
			}
			return retarr;
		}

		private DBProcedureParameter ReadSPParameter(SqlDataReader dr){
			DBProcedureParameter param = new DBProcedureParameter();
			param.parameterName=(string)dr["COLUMN_NAME"];
			param.dataType = GetDataType((string)dr["TYPE_NAME"]);
			// GetSqlType throws for any type it doesn't list, so one such parameter makes the
			// whole Procedures or Procedure call fail.
			param.sqlType = GetSqlType((string)dr["TYPE_NAME"]);
			// COLUMN_TYPE numbers the directions the ODBC way: 1 input, 2 input/output (how SQL Server
			// reports OUTPUT parameters), 4 output, 5 the return value.
			int columnType =int.Parse(dr["COLUMN_TYPE"].ToString());
			param.direction = columnType == 5 ? ParameterDirection.ReturnValue : columnType == 4 ? ParameterDirection.Output : columnType == 2 ? ParameterDirection.InputOutput : ParameterDirection.Input;
			param.size = (int)dr["LENGTH"];
			return param;
		}

		/// <summary>
		/// Returns C# source text such as "SqlDbType.Int" and not the enum itself; types not
		/// listed throw.
		/// </summary>
		private string GetSqlType(string type){
			string prefix ="SqlDbType.";
			switch(type){
				case "varchar":
					return prefix+"VarChar";
				case "text":
					return prefix+"Text";
				case "char":
					return prefix+"Char";
				case "int":
					return prefix+"Int";
				case "bit":
					return prefix+"Bit";
				case "nvarchar":
					return prefix+"NVarChar";
				case "bigint":
					return prefix+"BigInt";
				case "ntext":
					return prefix+"NText";
				case "image":
					return prefix+"Image";
				case "tinyint":
					return prefix+"TinyInt";
				case "smallint":
					return prefix+"SmallInt";
				case "float":
					return prefix+"Float";
				case "real":
					return prefix+"Real";
				case "money":
					return prefix+"Money";
				case "decimal":
					return prefix+"Decimal";
				case "datetime":
					return prefix+"DateTime";
				case "smalldatetime":
					return prefix+"SmallDateTime";
				case "nchar":
					return prefix+"NChar";
				default:
					throw (new Exception("Data type is not supported yet.sp"));
			}
		}
		public DBProcedure Procedure(string name){
			DBProcedure proc = new DBProcedure();
			proc.name = name;
			proc.parameters = ReadSPParameters(name);
			return proc;
		}

		public bool IsAvailable() 
		{
			// Because the query methods close the connection when they finish, this is true only
			// while a RunReader reader or a transaction is open or something else holds it open.
			return (con.State != ConnectionState.Closed);
		}

		#endregion
		#region Properties
		/// <summary>
		/// Gives the last identity value of the session; RunInt converts its numeric result to an
		/// int, e.g. 42.0 gives 42.
		/// </summary>
		public string RowIdentitySelectionCommand{
			get{
				return "SELECT @@IDENTITY";
			}
		}

		public int RunInt(System.Collections.ArrayList sql){
			throw new NotImplementedException();
		}

		public long RunLong(string sql){
			throw new NotImplementedException("RunLong is not supported on SQL Server");
		}
		#endregion
	}
}
