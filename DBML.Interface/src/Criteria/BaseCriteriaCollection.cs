/*
 * Holds per-field criteria keyed by field name and joins their non-empty conditions into one
 * clause, each wrapped in parentheses and linked by AND, or by OR when IsAnd is false. Adding
 * under an existing key replaces the earlier criterion.
 */
using System;
using System.Data.SqlClient;
using System.Collections;
using System.Text;
	
namespace DBML.Interface.Criteria
{
	public class BaseCriteriaCollection
	{
		private Hashtable criteriaFields;
		private bool		 isAnd = true;
		public BaseCriteriaCollection()
		{
			criteriaFields = new Hashtable();
		}

		public void AddCriteria(string field, BaseCriteria c)
		{
			criteriaFields[field] = c;
		}

		public BaseCriteria GetCriteria(string field)
		{
			return (BaseCriteria)criteriaFields[field];
		}

		public BaseCriteria this[string fieldName]
		{
			get
			{
				return GetCriteria(fieldName);
			}
			set
			{
				criteriaFields[fieldName]=value;
			}
		}

		public bool IsAnd{get{return isAnd;}set{isAnd=value;}}

		public string GetSqlClause()
		{
			StringBuilder str = new StringBuilder();
			string strAndFld = "AND";

			if(!isAnd)
				strAndFld = "OR";
		
			// Hashtable enumeration does not follow insertion order, so the order of the
			// conditions in the result is unspecified.
			foreach(string field in criteriaFields.Keys)
			{
				BaseCriteria c = GetCriteria(field);
				string strCriteria = c.GetSQLCriteria();
				if(strCriteria!="")
				{
					str.Append(String.Format("({0}) {1} ", strCriteria, strAndFld));
				}
			}
			// remove last included "AND" or "OR"
			if(str.Length>0)
			{
				// Each entry ends with the joiner plus a space, so "(a = 1) AND (b = 2) AND "
				// loses its last 4 characters and keeps one trailing space.
				str = str.Remove(str.Length - (strAndFld.Length+1),strAndFld.Length+1);
			}
			return str.ToString();
		}
	}

}
