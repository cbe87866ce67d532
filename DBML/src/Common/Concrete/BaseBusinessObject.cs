/*
 * Holds one record as a name-to-value Hashtable plus a parallel name-to-Type dictionary. The
 * record can be filled from an open data reader's current row, from a DataTable schema, from a
 * DataRow shaped by a template object, or by copying to and from another object or an
 * IValueObject. Database nulls always become plain null values. The init and copy helpers and both
 * tables are protected, so subclasses call and share them directly. Values move by reference, so a
 * reference-type value ends up shared between the two objects.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using DBML.Provider;
using System.Data;

namespace DBML.Common.Concrete
{
    [Serializable]
    public class BaseBusinessObject : Interface.IBusinessObject, DBML.Interface.IDataRow
    {
        #region Public Properties

        /// <summary>
        /// A missing name reads as null, because Hashtable returns null for an absent key. Setting
        /// an unknown name adds it to fields without adding a type, so GetFieldType for that name
        /// then throws KeyNotFoundException.
        /// </summary>
        public Object this[string fieldName]
        {
            get
            {
                return this.fields[fieldName];
            }
            set
            {
                this.fields[fieldName] = value;
            }
        }

        #endregion

        #region Public Functions

        /// <summary>
        /// Reads only the row the reader is on now and does not call Read, so the caller must
        /// advance it first. A column whose name repeats an earlier one overwrites that earlier
        /// entry.
        /// </summary>
        protected void InnerInitFromReader(IDataReader dr)
        {
            if (dr.IsClosed)
                throw new System.Exception("Cannot read data from a closed data reader.");

            for (int i = 0; i < dr.FieldCount; i++)
            {
                string name = dr.GetName(i);
                if (dr.IsDBNull(i))
                {
                    fields[name] = null;
                }
                else
                {
                    fields[name] = dr[i];
                }
                this.fieldTypes[name] = dr.GetFieldType(i);
            }
        }

        static public BaseBusinessObject InitSchemaFromTable(DataTable dt)
        {
            BaseBusinessObject bbo = new BaseBusinessObject();
            foreach (DataColumn fldSchema in dt.Columns)
            {
                bbo.fields[fldSchema.ColumnName] = null;
                bbo.fieldTypes[fldSchema.ColumnName] = fldSchema.DataType;
            }
            return bbo;
        }

        /// <summary>
        /// Takes field names from the template but values and types from dr and its table. Every
        /// template name must therefore be a column of dr, or the DataRow indexer throws.
        /// </summary>
        static public BaseBusinessObject InitFromRow(DataRow dr, BaseBusinessObject template)
        {
            BaseBusinessObject bbo = new BaseBusinessObject();
            foreach (string fieldName in template.fields.Keys)
            {
                if (dr.IsNull(fieldName))
                {
                    bbo.fields[fieldName] = null;
                }
                else
                {
                    bbo.fields[fieldName] = dr[fieldName];
                }
                bbo.fieldTypes[fieldName] = dr.Table.Columns[fieldName].DataType;
            }
            return bbo;
        }
        /// <summary>
        /// Get a collcetion of all the objects in Bus Object
        /// </summary>
        public Hashtable GetFields()
        {
            // Returns the live table, not a copy, so changes made through it change this object.
            return this.fields;
        }

        protected void BaseInitFrom(BaseBusinessObject bbo)
        {
            // Only fields is cleared; fieldTypes keeps earlier names and is overwritten key by
            // key.
            fields.Clear();
            foreach (string key in bbo.fields.Keys)
            {
                this.fields[key] = bbo.fields[key];
                fieldTypes[key] = bbo.fieldTypes[key];
            }
        }

        protected void BaseInitFrom(Interface.IValueObject vo)
        {
            fields.Clear();
            for (int i = 0; i < vo.FieldsCount; i++)
            {
                string key = vo.GetFieldName(i);
                this.fields[key] = vo.GetFieldValue(key);
                fieldTypes[key] = vo.GetFieldType(key);
            }
        }

        protected void BaseCopyTo(BaseBusinessObject bbo)
        {
            bbo.fields.Clear();
            foreach (string key in fields.Keys)
            {
                bbo.fields[key] = fields[key];
                bbo.fieldTypes[key] = fieldTypes[key];
            }
        }

        protected void BaseCopyTo(Interface.IValueObject vo)
        {
            // Driven by vo's names: a name absent here writes null into vo, and names present only
            // here are not copied.
            for (int i = 0; i < vo.FieldsCount; i++)
            {
                string key = vo.GetFieldName(i);
                vo.SetFieldValue(key, fields[key]);
            }
        }

        #endregion

        #region IBusinessObject Members

        public System.Collections.ICollection FieldNames
        {
            get { return fields.Keys; }
        }

        public int FieldsCount
        {
            get { return fields.Count; }
        }

        public object GetFieldValue(string fieldName)
        {
            return this[fieldName];
        }

        public void SetFieldValue(string fieldName, object value)
        {
            this[fieldName] = value;
        }

        #endregion
        #region IDataRow Members
        public Type GetFieldType(string name)
        {
            return this.fieldTypes[name];
        }
        #endregion
        #region Protected Members

        protected Hashtable fields = new Hashtable();
        protected Dictionary<string, Type> fieldTypes = new Dictionary<string, Type>();

        #endregion
    }
}
