#define DEBUG
using System;
using System.Data;
using System.Collections;
using System.Text;
using System.Runtime.Remoting.Lifetime;
using DBML;

namespace DBML.Common
{
	/// <summary>
	/// 	<para>
	/// 		A dynamic row.
	/// 	</para>
	/// </summary>
	[Serializable]
	public class DalRow: MarshalByRefObject,DBML.Common.Interface.IValueObject,DBML.Interface.IDataRow
	{
		/// <summary>
		/// 获取内在的PK集合
		/// </summary>
		public DBML.Common.Concrete.DalFieldCollection PrimaryKeyFields
		{
			get {
				return innerPKCollection;
			}
		}
		protected string identityFieldName = "";

		protected DalField[] fields;

		private Hashtable nameIndices;
		protected string 
			tableName;

		private Hashtable 
			PKFieldsSnapshot;

		protected DBML.Provider.IProvider coreInstance = null;

		protected DBML.Common.Concrete.DalFieldCollection innerPKCollection = null;

		///<summary>
		/// 标明构造出来的对象是否包含有效的数据
		///</summary>
		public bool IsValidRow = true;

		protected bool isFresh = true; // fresh new or not
		public DalRow()
		{
			nameIndices = new Hashtable();
			PKFieldsSnapshot = new Hashtable();
		}

		// initialize fields section
		// simply define a field's basic info.
		protected void DefineField(int index,string fieldName,DBML.Interface.Provider.enumDataType fieldInnerType,
			object fieldDefaultValue,bool requiredField)
		{
			fields[index] = new DalField();
			fields[index].name      = fieldName;
			fields[index].dataType  = fieldInnerType;
			fields[index].fValue    = fieldDefaultValue;
			fields[index].required  = requiredField;
			fields[index].primary   = false; // not a primary key
		}
		// define primary keys
		protected void DefinePKField(string fieldName)
		{
			this[fieldName].primary = true;
		}
		// initialize the fields array
		protected void InitFields(int count)
		{
			fields = new DalField[count];
		}

		protected DBML.Provider.IProvider DBCoreInstance
		{
			get
			{
				if (coreInstance != null)
				{
					return coreInstance;
				}
				return DBCore.getInstance();
			}
			set
			{
				coreInstance = value;
			}
		}

		// init data from a DataReader
		protected void InitFromReader(IDataReader dr)
		{
			// Check read
			if (dr.IsClosed)
			{
				throw new Exception("Cannot read data from a closed data reader.");
			}

			// reset fields' value
			foreach (DalField field in fields)
			{
				field.Assign(null);
			}

			for (int i=0;i<dr.FieldCount;i++)
			{
				string fieldName = dr.GetName(i);
				int fieldIndex = getIndexOfField(fieldName);
				if (fieldIndex != -1)
				{
					DalField field = fields[fieldIndex];
					if (dr.IsDBNull(i))
					{
						field.Assign(null);
					}
					else
					{
						field.Assign(dr[i]);
					}
				}
			}
			isFresh = false;
			OnFieldsChanged();
		}

		// init data from a DataRow
		protected void InitFromRow(DataRow dr)
		{
			foreach (DalField field in fields)
			{
				if (dr.Table.Columns[field.name]!=null && !dr.IsNull(field.name))
				{
					field.Assign(dr[field.name]);
				}
				else
				{
					field.Assign(null);
				}
			}
			isFresh = false;
			OnFieldsChanged();
		}
		// init data from a DalRow
		protected void InitFromDalRow(DalRow dalrow)
		{
			foreach (DalField field in fields)
			{
				field.Assign(dalrow[field.name].fValue);
			}
			isFresh = dalrow.isFresh;
			tableName = dalrow.tableName;
			IsValidRow = dalrow.IsValidRow;

			OnFieldsChanged();
		}
		// init data from a Hashtable
		protected void InitFromHashtable(Hashtable ht)
		{
			foreach (DalField field in fields)
			{
				field.Assign(ht[field.name]);
			}
			OnFieldsChanged();
		}

		// when fields changed,recalculate dirty flags and PK snapshot
		private void OnFieldsChanged()
		{
			ResetDirtyFlags();
			RebuildPKFieldsSnapshot();
		}

		// find various

		/// <summary>
		/// Find index of a specified field name
		/// </summary>
		private int getIndexOfField(string fieldName)
		{
			// check name index cache first
			if (nameIndices[fieldName] != null)
			{
				return (int)nameIndices[fieldName];
			}

			// remove the brackets if any
			string searchName = fieldName.Replace("[","").Replace("]","");
			
			for (int i=0;i<fields.Length;i++)
			{
				if (fields[i].name == searchName)
				{
					nameIndices.Add(fieldName,i);
					return i;
				}
			}
			return -1;
		}
		/// <summary>
		/// Get a field object of this data row
		/// </summary>
		public DalField this[string fieldName]
		{
			get
			{
				return fields[getIndexOfField(fieldName)];
			}
		}

		private bool IsFieldPrimary(string name)
		{
			foreach (DalField field in fields)
			{
				if (field.name == name)
				{
					return field.primary;
				}
			}
			return false;
		}
		// build the primary key clause for sql statements
		private string BuildPKSqlClause()
		{
			StringBuilder sb = new StringBuilder("(");
			foreach (string pkField in PKFieldsSnapshot.Keys)
			{
				if (PKFieldsSnapshot[pkField] == null)
				{
					throw new Exception("Cannot update or delete a row whose primary key value is null.");
				}
				// the key as the field writes it into SQL, e.g. a date in the provider's form
				string pkFieldValue = new DalField { dataType = this[pkField].dataType, fValue = PKFieldsSnapshot[pkField] }.AsString();
				if (this[pkField].needsSingleQuote())
				{
					pkFieldValue = "'" + QuoteLiteral(pkFieldValue) + "'";
				}
				sb.Append(string.Format("({0}={1}) {2}", pkField,pkFieldValue,"AND"));
			}
			if (sb.Length > 1)
			{
				sb = sb.Remove(sb.Length-"AND".Length,"AND".Length);
			}
			sb.Append(")");
			return sb.ToString();
		}

		// mantain snapshot of PK fields
		private void RebuildPKFieldsSnapshot()
		{
			PKFieldsSnapshot.Clear();
			innerPKCollection = new DBML.Common.Concrete.DalFieldCollection();
			foreach (DalField field in fields)
			{
				if (field.primary)
				{
					PKFieldsSnapshot.Add(field.name,field.fValue);
					innerPKCollection.AddField(field);
				}
			}
		}
		private void ResetPKFieldsSnapshot()
		{
			PKFieldsSnapshot.Clear();
		}
		
		// set a new value to a field object.
		private void doSet(string fieldName,object val)
		{
			DalField field = this[fieldName];
			object oldValue = field.fValue;
			field.fValue = val;
			if (oldValue != val)
			{
				field.isDirty = true;
			}
		}


		#region static methods

		/// <summary>
		/// 	<para>
		/// 		Delete all rows in a table.
		/// 	</para>
		/// </summary>
		/// <param name="tableName">
		/// 	<para>
		/// 		a <see cref="System.String"/> object that represents the table's anem.
		/// 	</para>
		/// </param>
		protected static void DeleteAllRows(string tableName)
		{
			DeleteAllRows(tableName,null);
		}

		/// <summary>
		/// 	<para>
		/// 		Delete all rows of a table using specified provider.
		/// 	</para>
		/// </summary>
		/// <param name="tableName">
		/// 	<para>
		/// 		a <see cref="System.String"/> object that represents the table's name to operate.
		/// 	</para>
		/// </param>
		/// <param name="provider">
		/// 	<para>
		/// 		a <see cref="DBML.Provider.IProvider"/> object that represents the provider to use.
		/// 	</para>
		/// </param>
		protected static void DeleteAllRows(string tableName,DBML.Provider.IProvider provider)
		{
			if (provider == null) provider = DBCore.getInstance();
			provider.Run("DELETE FROM "+tableName);
			Common.Cache.CacheHelper.GetInstance().ClearCache(tableName);
		}

		/// <summary>
		/// Delete a row according to its PK
		/// </summary>
		/// <param name="tableName"></param>
		/// <param name="pk"></param>
		public static void DeleteRow(string tableName,DBML.Interface.IFieldCollection pk)
		{
			DeleteRow(tableName,pk,null);
		}

		/// <summary>
		/// Delete a row according to its PK on specified provider
		/// </summary>
		/// <param name="tableName"></param>
		/// <param name="pk"></param>
		/// <param name="provider"></param>
		public static void DeleteRow(string tableName,DBML.Interface.IFieldCollection pk,DBML.Provider.IProvider provider)
		{
			if (provider == null) provider = DBCore.getInstance();
			provider.Run("DELETE FROM "+tableName+" WHERE "+pk.GetSqlClause());
			Common.Cache.CacheHelper.GetInstance().ClearCache(tableName);
		}

		/// <summary>
		/// Delete many rows by specified criteria
		/// </summary>
		/// <param name="tableName"></param>
		/// <param name="criteria"></param>
		public static void DeleteRows(string tableName,string criteria)
		{
			DeleteRows(tableName,criteria,null);
		}

		/// <summary>
		/// Delete many rows by specified criteria on specified provider
		/// </summary>
		/// <param name="tableName"></param>
		/// <param name="criteria"></param>
		public static void DeleteRows(string tableName,string criteria,DBML.Provider.IProvider provider)
		{
			if (provider == null) provider = DBCore.getInstance();
			provider.Run("DELETE FROM "+tableName+" WHERE "+criteria);
			Common.Cache.CacheHelper.GetInstance().ClearCache(tableName);
		}

		/// <summary>
		/// Get all rows of a table using a default SelectCriteria object
		/// </summary>
		/// <param name="tableName"></param>
		/// <param name="col"></param>
		/// <returns></returns>
		public static DBML.Interface.IRowCollection GetRows(string tableName,DBML.Interface.IRowCollection col)
		{
			return GetRows(tableName,new DBML.Common.Criteria.SelectCriteria(),col);
		}
		// get rows by a string criteria clause
		/// <summary>
		/// Get rows using a string criteria
		/// </summary>
		/// <param name="tableName"></param>
		/// <param name="criteria"></param>
		/// <returns></returns>
		public static DBML.Interface.IRowCollection GetRows(string tableName,string criteria,DBML.Interface.IRowCollection col)
		{
			DBML.Common.Criteria.SelectCriteria sc = new Criteria.SelectCriteria();
			sc.strCriteria = criteria;
			return GetRows(tableName,sc,col);
		}
		/// <summary>
		/// Get rows according to SelectCriteria object
		/// </summary>
		/// <param name="tableName"></param>
		/// <param name="criteria"></param>
		/// <returns></returns>
		public static DBML.Interface.IRowCollection GetRows(string tableName,DBML.Common.Criteria.SelectCriteria criteria,DBML.Interface.IRowCollection col)
		{
			return GetRows(tableName,criteria,col,null);
		}

		/// <summary>
		/// Get rows according to SelectCriteria object on specified provider
		/// </summary>
		/// <param name="tableName"></param>
		/// <param name="criteria"></param>
		/// <param name="col"></param>
		/// <param name="provider"></param>
		/// <returns></returns>
		public static DBML.Interface.IRowCollection GetRows(string tableName,DBML.Common.Criteria.SelectCriteria criteria,DBML.Interface.IRowCollection col,DBML.Provider.IProvider provider)
		{
			string sql = criteria.GetSelectCommand(tableName);
			return innerGetRows(sql,col,tableName,provider);
		}

		private static DBML.Interface.IRowCollection innerGetRows(string sql,DBML.Interface.IRowCollection col,string table)
		{
			return innerGetRows(sql,col,table,null);
		}
		// retrieve rows by sql
		private static DBML.Interface.IRowCollection innerGetRows(string sql,DBML.Interface.IRowCollection col,string table,DBML.Provider.IProvider provider)
		{
			IDataReader dr=null;
			if (provider == null) provider = DBCore.getInstance();
			object value = Common.Cache.CacheHelper.GetInstance().GetEntry(sql);
			if (value != null)
			{
				DBML.Interface.IRowCollection cached = (DBML.Interface.IRowCollection)value;
				if (cached.Identifier == col.Identifier)
				{
					return cached;
				}
				col.InitFromCollection(cached);
				return col;
			}
			try
			{
				dr = provider.RunReader(sql);
				while (dr.Read()) 
				{
					col.Add(dr);
				}
				dr.Close();

				Common.Cache.CacheHelper.GetInstance().AddEntry(sql,col,table);
			}
			finally
			{
				if (dr != null && !dr.IsClosed)
				{
					dr.Close();
				}
			}
			return col;

		}

		protected static long GetRowsCount(string tableName)
		{
			return InternalGetRowsCount(tableName,null);
		}
		protected static long InternalGetRowsCount(string tableName,DBML.Provider.IProvider provider)
		{
			if (provider == null) provider = DBCore.getInstance();
			string sql = "SELECT COUNT(*) FROM "+tableName;
			object value = Common.Cache.CacheHelper.GetInstance().GetEntry(sql);
			if (value != null)
			{
				return (long)value;
			}
			else
			{
				long count = provider.RunLong(sql);
				Common.Cache.CacheHelper.GetInstance().AddEntry(sql,count,tableName);
				return count;
			}
		}

		// get number of rows of a specified table using specific critieria
		protected static long GetRowsCount(string criteria,string tableName)
		{
			return GetRowsCount(criteria,tableName,null);
		}
		protected static long GetRowsCount(string criteria,string tableName,DBML.Provider.IProvider provider)
		{
			if (provider == null) provider = DBCore.getInstance();
			string sql = "SELECT COUNT(*) FROM "+tableName + " WHERE "+criteria;
			object value = Common.Cache.CacheHelper.GetInstance().GetEntry(sql);
			if (value != null)
			{
				return (long)value;
			}
			else
			{
				long count = provider.RunLong(sql);
				Common.Cache.CacheHelper.GetInstance().AddEntry(sql,count,tableName);
				return count;
			}
		}
		#endregion

		#region Data access method
		/// <summary>
		/// Delete the row.
		/// </summary>
		public void Delete()
		{
			if (DBCore.GetStorageProcessor() != null)
			{
				DBCore.GetStorageProcessor().ProcessOnDelete(this);
			}
			string pkSqlClause = BuildPKSqlClause();
			DBCoreInstance.Run("DELETE FROM "+tableName+" WHERE "+pkSqlClause);
			Common.Cache.CacheHelper.GetInstance().ClearCache(tableName);
		}
		// create a new row
		protected void createNewRow()
		{
			ResetDirtyFlags();
			isFresh = true;
			RebuildPKFieldsSnapshot();
		}

		// find a specified row
		protected void findRow(int id)
		{
			string criteria = "";
			foreach (DalField field in fields)
			{
				if (field.primary)
				{
					criteria = String.Format("({0}={1})",field.name,id.ToString());
				}
			}
			innerFindRow(criteria);
		}
		protected void findRow(long id)
		{
			string criteria = "";
			foreach (DalField field in fields)
			{
				if (field.primary)
				{
					criteria = String.Format("({0}={1})",field.name,id.ToString());
				}
			}
			innerFindRow(criteria);
		}
		protected void findRow(DBML.Interface.IFieldCollection pk)
		{
			innerFindRow(pk.GetSqlClause());
		}

		// self-intelligent method to find a row by the parameter specified
		private void innerFindRow(string clause)
		{
			DBML.Provider.IProvider core = DBCoreInstance;
			IDataReader dr=null;
			IsValidRow = false;
			string sql = "SELECT * FROM "+tableName+" WHERE "+clause;
			try
			{
				object value = Common.Cache.CacheHelper.GetInstance().GetEntry(sql);
				if (value != null)
				{
					InitFromHashtable((Hashtable)value);
					IsValidRow = true;
					return;
				}
				dr = core.RunReader(sql);
				
				while (dr.Read()) 
				{
					for (int i=0;i<dr.FieldCount;i++)
					{
						// a column the row does not define is left out
						if (getIndexOfField(dr.GetName(i)) == -1)
						{
							continue;
						}
						if (!dr.IsDBNull(i))
						{
							doSet(dr.GetName(i),dr.GetValue(i));
						}
						else
						{
							doSet(dr.GetName(i),null);
						}
					}
					IsValidRow = true;
				}
				if (IsValidRow)
				{
					ResetDirtyFlags();
					// the cache keeps the values, so no two rows share the same fields
					Hashtable values = new Hashtable();
					foreach (DalField field in fields)
					{
						values[field.name] = field.fValue;
					}
					Common.Cache.CacheHelper.GetInstance().AddEntry(sql,values,tableName);
				}
			}
			finally
			{
				if (dr != null)
				{
					dr.Close();
				}
				if (IsValidRow)
				{
					isFresh = false;
					RebuildPKFieldsSnapshot();
				}
			}
			if (DBCore.GetStorageProcessor() != null)
			{
				DBCore.GetStorageProcessor().ProcessOnSelect(this);
			}
		}
		
		
		/// <summary>
		/// Save the row.
		/// </summary>
		protected void SaveChanges()
		{
			string sql="";
			DBML.Provider.IProvider core = DBCoreInstance;
			bool bContinue = true;
			// save to db
			if (isFresh)
			{
				if (DBCore.GetStorageProcessor() != null)
				{
					bContinue = DBCore.GetStorageProcessor().ProcessOnInsert(this);
				}
				if (bContinue)
				{
                    sql = innerCreateNew();
                    if (sql != "")
                    {
                        if (identityFieldName != "")
                        {
							if (DBCore.ProviderType == ProviderType.SQLite)
							{
								this[identityFieldName].Assign(core.RunLong(sql));
							}
							else
							{
								this[identityFieldName].Assign(core.RunInt(sql));
							}
                        }
                        else
                        {
                            core.Run(sql);
                        }
                    }
				}
			}
			else
			{
				if (DBCore.GetStorageProcessor() != null)
				{
					bContinue = DBCore.GetStorageProcessor().ProcessOnUpdate(this);
				}
				if (bContinue)
				{
					sql = innerUpdate();
					if (sql != "")
					{
						core.Run(sql);
					}
				}
			}
			// clear dirty fields
			ResetDirtyFlags();
			isFresh = false;
            RebuildPKFieldsSnapshot();

			Common.Cache.CacheHelper.GetInstance().ClearCache(tableName);
		}

		// generate insert statement
		private string innerCreateNew() 
		{ 
			StringBuilder sb1 = new StringBuilder("INSERT INTO ");  
			StringBuilder sb2 = new StringBuilder("("); 

			sb1.Append(tableName); 
			sb1.Append("("); 
			for (int i=0;i<fields.Length;i++) 
			{ 
				
				string N = "";
				if (fields[i].dataType == DBML.Interface.Provider.enumDataType.String && DBCore.ProviderType == ProviderType.SqlServer)
				{
					N = "N";
				}
				// a key that is no identity is the caller's to give, though it never turns dirty
				if (fields[i].isDirty || (fields[i].primary && fields[i].name != identityFieldName)) 
				{ 
					sb1.Append("["); 
					sb1.Append(fields[i].name); 
					sb1.Append("]"); 
					sb1.Append(",");  

					if (fields[i].IsNull())
					{
						sb2.Append("NULL");
					}
					else if (fields[i].needsSingleQuote()) 
					{  
						sb2.Append(N);
						sb2.Append("'"); 
						sb2.Append(QuoteLiteral(fields[i].AsString())); 
						sb2.Append("'"); 
					} 
					else 
					{ 
						sb2.Append(fields[i].AsString()); 
					} 
					sb2.Append(","); 
				} 
			} 
			// a row with no field set takes the table's defaults
			if (sb2.Length == 1)
			{
				sb1 = sb1.Remove(sb1.Length-1,1).Append(" DEFAULT VALUES");
			}
			else
			{
				// trim the tail ',' 
				sb2 = sb2.Remove(sb2.Length-1,1); 
				sb2.Append(")"); 
				
				// trim the tail ',' 
				sb1 = sb1.Remove(sb1.Length-1,1);  
				sb1.Append(") VALUES ");  
				
				// combine the statements 
				sb1.Append(sb2.ToString()); 
			}

			// when identity enabled
			if (identityFieldName != "")
			{
				sb1.Append(";"+DBCoreInstance.RowIdentitySelectionCommand);
			}
			
			return sb1.ToString(); 
		} 


		// generate update statement
		private string innerUpdate() 
		{ 
			StringBuilder sb1 = new StringBuilder("UPDATE "); 

			bool bContinue = false; 
			sb1.Append(tableName); 
			sb1.Append(" SET "); 
			for (int i=0;i<fields.Length;i++) 
			{ 
				string N = "";
				if (fields[i].dataType == DBML.Interface.Provider.enumDataType.String && DBCore.ProviderType == ProviderType.SqlServer)
				{
					N = "N";
				}
				if (fields[i].isDirty) 
				{ 
					bContinue = true; 
	
					sb1.Append("["); 
					sb1.Append(fields[i].name); 
					sb1.Append("]"); 
					sb1.Append("="); 
					
					if (fields[i].IsNull())
					{
						sb1.Append("NULL");
					}
					else if (fields[i].dataType == DBML.Interface.Provider.enumDataType.String || fields[i].dataType == DBML.Interface.Provider.enumDataType.DateTime) 
					{
						sb1.Append(N);
						sb1.Append("'"); 
						sb1.Append(QuoteLiteral(fields[i].AsString())); 
						sb1.Append("'"); 


					} 
					else 
					{ 
						sb1.Append(fields[i].AsString()); 
					} 
					sb1.Append(","); 
				} 
			} 
			// no need to update then return
			if (! bContinue) 
			{ 
				ResetDirtyFlags(); 
				return ""; 
			} 
			
			// del the tail ',' 
			sb1 = sb1.Remove(sb1.Length-1,1); 
			// primary key clause
			sb1.Append(" WHERE ");
			sb1.Append(BuildPKSqlClause());
			return sb1.ToString(); 
		} 
		// double embedded single quotes so a value stays inside its string literal
		private static string QuoteLiteral(string value)
		{
			return value == null ? value : value.Replace("'", "''");
		}
		// reset dirty flags of all fields
		private void ResetDirtyFlags()
		{
			for (int i=0;i<fields.Length;i++)
			{
				fields[i].isDirty = false;
			}
		}
		// Dirty all fields
		/// <summary>
		/// Make all fields dirty
		/// </summary>
		public void SetDirtyFlags()
		{
			for (int i=0;i<fields.Length;i++)
			{
				fields[i].isDirty = true;
			}
		}
		#endregion

		#region properties
		public string TableName
		{
			get
			{
				return tableName;
			}
		}

		public int FieldsCount
		{
			get
			{
				return fields.Length;
			}
		}
		#endregion

		/// <summary>
		/// 获取特定字段名来获取字段值
		/// </summary>
		/// <param name="fieldName">字段名</param>
		/// <returns>字段值</returns>
		public object GetFieldValue(string fieldName)
		{
			return this[fieldName].fValue;
		}
		/// <summary>
		/// 设置特定字段名的字段值
		/// </summary>
		/// <param name="fieldName">字段名</param>
		/// <param name="value">字段值</param>
		public void SetFieldValue(string fieldName, object value)
		{
			if (value == null)
			{
				this[fieldName].SetNull();
			}
			else
			{
				this[fieldName].AssignUntyped(value);
			}
			Invalidate();
		}

		/// <summary>
		/// 获取字段名集合
		/// </summary>
		public System.Collections.ICollection FieldNames
		{
			get 
			{
				System.Collections.Generic.List<string> list = new System.Collections.Generic.List<string>();
				foreach (DalField field in fields)
				{
					list.Add(field.name);
				}
				return list;
			}
		}

		/// <summary>
		/// 失效对象
		/// </summary>
		protected virtual void Invalidate()
		{
		}

		/// <summary>
		/// 动态方式获取字段名
		/// </summary>
		/// <param name="index">字段序号</param>
		/// <returns>字段名</returns>
		public string GetFieldName(int index)
		{
			return fields[index].name;
		}

		/// <summary>
		/// 保存数据
		/// </summary>
		public void SaveData()
		{
			SaveChanges();
		}

		/// <summary>
		/// 获得某个字段的类型
		/// </summary>
		/// <param name="fieldName">字段名</param>
		/// <returns>特定字段的类型</returns>
		public Type GetFieldType(string fieldName)
		{
			return Common.Helper.DataRowHelper.GetInstance().FieldTypeToNativeType(this[fieldName].dataType);
		}
	}
}
