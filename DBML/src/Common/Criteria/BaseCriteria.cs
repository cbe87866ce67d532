using System;

using System.Text;
using System.Collections;

namespace DBML.Common.Criteria
{
    /// <summary>
    /// Base Class For Search Criteria on a Particular Field
    /// </summary>
    [Serializable()]
    public abstract class BaseCriteria
    {
        public BaseCriteria(string fn)
        {
            this.fieldName = fn;
        }

        protected string fieldName;
        /// <summary>
        /// Abstract Funciton should be overriden by any class create for search on a particualr type
        /// </summary>
        public abstract string GetSQLCriteria();
    }

    /// <summary>
    /// Collecton of criteria. e.g. For a row you can specifiy age >= 21, ...
    /// </summary>
    public class BaseCriteriaCollection
    {
        public BaseCriteriaCollection()
        {
            criteriaFields = new Hashtable();
        }
        Hashtable criteriaFields;

        /// <summary>
        /// Oprator to combine the collection of contained criteria
        /// </summary>
        public bool IsAnd
        {
            get
            {
                return isAnd;
            }
            set
            {
                isAnd = value;
            }
        }
        bool isAnd = true;

        /// <summary>
        /// Add Criteria to collection of Criterias
        /// </summary>
        public void AddCriteria(string field, BaseCriteria c)
        {
            // A second criterion for the same field replaces the first, so only one criterion is
            // kept per key.
            criteriaFields[field] = c;
        }
		/// <summary>
		/// Get the criteria by field name 
		/// </summary>
        public BaseCriteria GetCriteria(string field)
        {
            return (BaseCriteria)criteriaFields[field];
        }

        public BaseCriteria this[string fieldName]
        {
            get
            {
              return  GetCriteria(fieldName);
            }
            set
            {
                criteriaFields[fieldName] = value;
            }

        }

        public string GetSqlClause()
        {
            StringBuilder retVal = new StringBuilder();
            string strLog = "AND";
            if (isAnd == false)
                strLog = "OR";

            // Hashtable enumeration order is unspecified, so the order of clauses may vary. The
            // meaning stays the same because one operator joins every part.
            foreach (string field in this.criteriaFields.Keys)
            {
                BaseCriteria c = GetCriteria(field);
                string rVal = c.GetSQLCriteria();
                // Criteria that render as an empty string, such as a BoolCriteria in None mode,
                // are skipped. If all of them are skipped, the result is "".
                if (rVal != "")
                {
                    retVal.Append(String.Format("({0}) {1} ", rVal, strLog)); 
                }
            }
            if (retVal.Length > 0)
            {           
                // Drops the trailing operator and its space. For example, "(a = 1) AND " loses
                // "AND " and becomes "(a = 1) " with a trailing space.
                retVal = retVal.Remove(retVal.Length - strLog.Length - 1, strLog.Length + 1);
            }

            return retVal.ToString();
        }
    }
}
