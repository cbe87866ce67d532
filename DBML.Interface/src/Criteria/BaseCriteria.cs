/*
 * Base for one column's filter; each subclass renders its settings as a SQL condition on
 * fieldName.
 */
using System;
using System.Data.SqlClient;

namespace DBML.Interface.Criteria
{
	[Serializable]
	abstract public class BaseCriteria
	{
		public BaseCriteria(string fn)
		{
			fieldName = fn;
		}
		abstract public string GetSQLCriteria();
		protected string fieldName;
	}
}
