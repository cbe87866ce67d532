using System;
using System.Data;

using DBML.Common.Interface;
using DBML.Common.Helper;

using DBML.Provider;
using DBML.Interface.Provider;

namespace DBML.Common.Dynamic
{
	/// <summary>
	/// Dynamic Row adds the ability to create a row which can represents any database table
	/// It can be quite useful where you need to recover some meta data about the table
	/// </summary>
	[Serializable]
	public class DynamicRow : DalRow
	{
        #region Constructor
        /// <summary>
        /// Consturctor which initializes a row dynamically from database schema
        /// </summary>
        public DynamicRow(string tableName)
        {
            IProvider pro = DBCore.getInstance();
            DBField[] fields = pro.Columns(tableName);

            this.tableName = tableName;

            InitFields(fields.Length);
            int tempCount = 0;
            foreach (DBField fld in fields)
            {
                DefineField(tempCount++, fld.name, fld.dataType, fld.defaultValue, !fld.isNullable);
                if (fld.isPrimary)
                {
                    DefinePKField(fld.name);
                }
                if (fld.isIdentity)
                {
                    this.identityFieldName = fld.name;
                }
            }
        }

        /// <summary>
        /// Initializes the Row Dynamically from given db schema
        /// Then fills in the row content from the data reader
        /// </summary>
        public DynamicRow(string tableName, IDataReader dr)
            : this(tableName)
        {
            InitFromReader(dr);
        }
        /// <summary>
        /// Creates row from the data row
        /// </summary>
        public DynamicRow(DataTable table, DataRow dr)
        {
            this.tableName = table.TableName;
            InitFields(dr.ItemArray.Length);
            for (int i = 0; i < dr.ItemArray.Length; i++)
            {
                DefineField(i, table.Columns[i].ColumnName, DataRowHelper.GetInstance().NativeTypeToFieldType(table.Columns[i].DataType), table.Columns[i].DefaultValue, !table.Columns[i].AllowDBNull);
            }
            foreach (DataColumn pk in table.PrimaryKey)
            {
                DefinePKField(pk.ColumnName);
            }
            InitFromRow(dr);
        }

        #endregion

        #region Functions



        /// <summary>
        /// Directly gets rows related to current row
        /// Can return multiple rows
        /// </summary>
        public DynamicRowCollection GetRelatedRows(string targetTable, string internalKey, string targetKey)
        {
            object key = this[internalKey].fValue;
            if (key == null)
            {
                return GetRows(targetTable, targetKey + " IS NULL", new DynamicRowCollection(targetTable)) as DynamicRowCollection;
            }

            if (GetFieldType(internalKey).Equals(typeof(string)))
            {
                return GetRows(targetTable, targetKey + "=" + (DBCore.ProviderType == ProviderType.SqlServer ? "N" : "") + "'" + key.ToString().Replace("'", "''") + "'", new DynamicRowCollection(targetTable)) as DynamicRowCollection;
            }
            else
            {
                return GetRows(targetTable, targetKey + "=" + Convert.ToString(key, System.Globalization.CultureInfo.InvariantCulture), new DynamicRowCollection(targetTable)) as DynamicRowCollection;
            }
        }


        /// <summary>
        /// Create a new row
        /// </summary>
        public void CreateNew()
        {
            createNewRow();
        }

        /// <summary>
        /// Searches for a row with given id
        /// </summary>
        /// <param name="id">ID of the row</param>
        public void SearchRow(int id)
        {
            findRow(id);
        }

        /// <summary>
        /// Searches for row with give
        /// </summary>
        /// <param name="fields">Collection Of Fields to search for. Has to be sufficient to identify a row uniquely</param>
        public void SearchRow(DBML.Interface.IFieldCollection fields)
        {
            findRow(fields);
        }
        #endregion

        #region Properties

        /// <summary>
        /// Get the row data as a hashtable of field names and values
        /// </summary>
        public System.Collections.Hashtable Data
        {
            get
            {
                System.Collections.Hashtable htData = new System.Collections.Hashtable();

                foreach (DalField dalfld in fields)
                {
                    htData[dalfld.name] = dalfld.fValue;
                }
                return htData;
            }
        }

        #endregion
    }
}
