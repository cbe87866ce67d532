/*
 * Builds a SELECT statement for one table from its public options: DISTINCT, TOP, a column list
 * (or * when there is none), a WHERE clause, then GROUP BY, HAVING and ORDER BY in that order. The
 * WHERE text comes from strCriteria when that is not blank, and otherwise from the Criteria
 * collection; the two are never combined.
 */
using System;
using System.Text;
using System.Collections;
namespace DBML.Interface.Criteria
{
	/// <summary>
	/// SelectCriteria contains options used in select queries.
	/// </summary>
	public class SelectCriteria
	{
		public string	topX;
		public bool		isDistinct;
		public BaseCriteriaCollection	Criteria;
		public string	orderBy;
		public string	groupBy;
		public string	having;
		public ArrayList	fields;

		public SelectCriteria()
		{
			topX = "";
			isDistinct = false;
			orderBy = "";
			groupBy = "";
			having = "";
			fields = null;
			this.Criteria = null;
		}

		public string strCriteria="";

		public string GetSelectCommand(string tableName)
		{
			StringBuilder str = new StringBuilder("SELECT ");

			if(isDistinct)
			{
				str=str.Append(" DISTINCT ");
			}

			if(topX!="")
			{
				str=str.Append(" TOP "+topX+" ");
			}

			string strFields = "*";
			if(fields!=null && fields.Count>0)
			{
				strFields = "";
				foreach(string field in fields)
				{
					strFields += ",";
					strFields += field;
				}
				// Each field was prefixed with a comma, so dropping the first character turns
				// ",a,b" into "a,b".
				strFields = strFields.Substring(1);
			}

			str=str.Append(strFields+" FROM "+tableName);

			if(strCriteria.Trim()!="")
			{
				str=str.Append(" WHERE "+strCriteria+" ");
			}
			else
				if(this.Criteria!=null)
			{
				// Trim drops the trailing space that GetSqlClause leaves.
				string strClause = this.Criteria.GetSqlClause().Trim();
				if(strClause!="")
				{
					str=str.Append(" WHERE "+strClause+" ");
				}
			}
			

			if(groupBy!="")
			{
				str=str.Append(" GROUP BY "+groupBy+" ");
			}
			if(having!="")
			{
				str=str.Append(" HAVING "+having+" ");
			}
			if(orderBy!="")
			{
				str=str.Append(" ORDER BY "+orderBy+" ");
			}
			return str.ToString();
		}
	}
}
