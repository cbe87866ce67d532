using System;

using System.Text;
using System.Collections;


namespace DBML.Common.Criteria
{
	/// <summary>
	/// All additional directives in a select queries are managed with this class
	/// For e.g. including a where clause, or ordering of records
	/// </summary>
	public class SelectCriteria
	{
		public SelectCriteria()
		{
			topX = "";
			isDistinct = false;
			orderBy = "";
			groupBy = "";
			having = "";
            fields = null;
            Criteria = null;
        }

        //criteria for the select command
		public string topX;
		public bool isDistinct;
		public string orderBy;
		public string groupBy;
		public string having;
        public BaseCriteriaCollection Criteria;
        public ArrayList fields;

		public string strCriteria = "";

        /// <summary>
        /// Returns a sql query as per choosen settings
        /// </summary>
        /// <param name="tableName">Name of table as is specified in FROM Clause</param>
		public string GetSelectCommand(string tableName)
		{
			StringBuilder retVal =new StringBuilder("SELECT ");
			if (isDistinct == true)
			{
				retVal = retVal.Append(" DISTINCT ");
			}
			if (topX != "" && DBCore.ProviderType != ProviderType.SQLite)
			{
				retVal = retVal.Append(" TOP " + topX + " ");
			}

            string selCols = "*";
            if (fields != null && fields.Count > 0)
            {
                selCols = "";
                foreach (string fld in fields)
                {
                    selCols += ',';
                    selCols += fld;
                }
                selCols = selCols.Substring(1);

            }
            retVal = retVal.Append(selCols + " FROM " + tableName);

            if (strCriteria.Trim() != "")
            {
                retVal = retVal.Append(" WHERE " + strCriteria + " ");
            }
            else if (Criteria != null)
            {
                string s = this.Criteria.GetSqlClause().Trim();
                if (s.Trim() != "")
                {
                    retVal = retVal.Append(" WHERE " + s + " ");
                }
            }


			if (groupBy != "")
			{
				retVal = retVal.Append(" GROUP BY " + groupBy + " ");
			}
			if (having != "")
			{
				retVal = retVal.Append(" HAVING " + having + " ");
			}
            if (orderBy != "")
			{
				retVal = retVal.Append(" ORDER BY " + orderBy + " ");
			}
			if (topX != "" && DBCore.ProviderType == ProviderType.SQLite)
			{
				retVal = retVal.Append(" LIMIT " + topX + " ");
			}
			return retVal.ToString();
		}
	}
}
