using System;

using System.Text;
using System.Collections;
using System.Reflection;


namespace DBML.Common.Concrete
{
    /// <summary>
    /// Starting point for FieldCollection
    /// It has a few common methods for field collection
    /// </summary>
    public class DalFieldCollection : DBML.Interface.IFieldCollection
    {
        #region Protetcted Members
        protected string onlyFieldKey;
        protected System.Collections.Hashtable innerFields = new Hashtable();
        #endregion
        #region Constructors
        public DalFieldCollection()
        {

        }
        #endregion
        #region Functions
        public void AddField(DalField fld)
        {
            this.innerFields.Add(fld.name, fld);
            this.onlyFieldKey = fld.name;
        }

        public int Count
        {
            get
            {
                return this.innerFields.Count;
            }
        }

        public object GetOnlyField()
        {
            return ((DalField)this.innerFields[this.onlyFieldKey]).fValue;
        }

        public System.Collections.Hashtable InnerColumns { get { return this.innerFields; } }

        public DalField GetField(string name)
        {
            return (DalField)innerFields[name];
        }

        public override bool Equals(object obj)
        {
            if (obj is DalFieldCollection == false)
                return false;
            DalFieldCollection fc = (DalFieldCollection)obj;

            foreach (string key in this.innerFields.Keys)
            {
                if (Object.Equals(fc.GetField(key).fValue, ((DalField)this.innerFields[key]).fValue) == false)
                    return false;
            }
            return true;
        }


        public override int GetHashCode()
        {
            return this.innerFields.GetHashCode();
        }

        public DalFieldCollection Clone()
        {
            System.Collections.Hashtable ht = (System.Collections.Hashtable)this.innerFields.Clone();
            DalFieldCollection clonedFc = new DalFieldCollection();
            clonedFc.innerFields = ht;
            return clonedFc;
        }

        public void CopyTo(DalFieldCollection fc)
        {
            fc.innerFields = (System.Collections.Hashtable)this.innerFields.Clone();
        }

        /// <summary>
        /// Gets sql for collection of fields
        /// </summary>
        public string GetSqlClause()
        {
            StringBuilder sbRetVal = new StringBuilder("(");
            foreach (string name in this.innerFields.Keys)
            {
                sbRetVal.Append(String.Format("({0}=", name));
                DalField fld = (DalField)this.innerFields[name];
                if (fld.IsNull())
                {
                    sbRetVal.Append("NULL");
                }
                else
                {
                    string quote = "";
                    string value = fld.AsString();

                    if (fld.needsSingleQuote())
                    {
                        quote = "'";
                        if (value != null)
                            value = value.Replace("'", "''");
                    }
                    sbRetVal.Append(quote + value + quote);
                }
                sbRetVal.Append(") AND ");
            }
            sbRetVal = sbRetVal.Remove(sbRetVal.Length - "AND ".Length, "AND ".Length);
            sbRetVal.Append(")");
            return sbRetVal.ToString();
        }

        #endregion
    }
}
