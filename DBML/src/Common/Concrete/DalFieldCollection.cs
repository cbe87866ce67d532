/*
 * Keeps DalField objects keyed by name and turns them into an AND-joined SQL equality clause. It
 * also remembers the last added name, so a single-field collection can hand back its value
 * directly. Equals and GetHashCode compare by field names and values only. Clone and CopyTo copy
 * the table but share the DalField objects themselves, since Hashtable.Clone is shallow.
 */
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
            // Hashtable.Add throws ArgumentException on a repeated name, so each name can be added
            // only once.
            this.innerFields.Add(fld.name, fld);
            // Overwritten on each add, so GetOnlyField gives the value of the most recently added
            // field. With no field added the key is null, and the Hashtable lookup throws
            // ArgumentNullException.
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
            // The count check plus the per-key check on this side make equality symmetric: equal
            // counts and every key found in fc mean both hold the same names.
            if (fc.Count != this.Count)
                return false;

            foreach (string key in this.innerFields.Keys)
            {
                if (fc.GetField(key) == null || Object.Equals(fc.GetField(key).fValue, ((DalField)this.innerFields[key]).fValue) == false)
                    return false;
            }
            return true;
        }


        public override int GetHashCode()
        {
            // from the names and values that Equals compares
            int hash = 0;
            foreach (DalField fld in this.innerFields.Values)
                hash ^= fld.name.GetHashCode() ^ (fld.fValue == null ? 0 : fld.fValue.GetHashCode());
            return hash;
        }

        public DalFieldCollection Clone()
        {
            System.Collections.Hashtable ht = (System.Collections.Hashtable)this.innerFields.Clone();
            DalFieldCollection clonedFc = new DalFieldCollection();
            clonedFc.innerFields = ht;
            clonedFc.onlyFieldKey = this.onlyFieldKey;
            return clonedFc;
        }

        public void CopyTo(DalFieldCollection fc)
        {
            fc.innerFields = (System.Collections.Hashtable)this.innerFields.Clone();
            fc.onlyFieldKey = this.onlyFieldKey;
        }

        /// <summary>
        /// Gets sql for collection of fields
        /// </summary>
        public string GetSqlClause()
        {
            StringBuilder sbRetVal = new StringBuilder("(");
            // Order follows Hashtable enumeration, not the order fields were added. For id=5 and a
            // quoted field text holding it's, the result is ((id=5) AND (text='it''s') ), with the
            // trailing AND cut below. An empty collection yields ().
            foreach (string name in this.innerFields.Keys)
            {
                sbRetVal.Append(String.Format("({0}", name));
                DalField fld = (DalField)this.innerFields[name];
                if (fld.IsNull())
                {
                    sbRetVal.Append(" IS NULL");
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
                    sbRetVal.Append("=" + quote + value + quote);
                }
                sbRetVal.Append(") AND ");
            }
            if (this.innerFields.Count > 0)
                sbRetVal = sbRetVal.Remove(sbRetVal.Length - "AND ".Length, "AND ".Length);
            sbRetVal.Append(")");
            return sbRetVal.ToString();
        }

        #endregion
    }
}
