/*
 * Filters one text column. GetSQLCriteria renders an equality or LIKE test against a Unicode
 * N'...' literal, a null test, or an empty string for None. Single quotes in the value are doubled
 * before it is embedded.
 */
using System;
using System.Data.SqlClient;

namespace DBML.Interface.Criteria
{
	public enum StringCriteriaMode
	{
		None
		, Null
		, NotNull
		, OnlyThis
		, ThisWilcard
	}

	[Serializable]
	public class StringCriteria: BaseCriteria
	{
		
		public StringCriteriaMode mode;
		public string value1;
		
		public StringCriteria(string fn):base(fn)
		{
			mode = StringCriteriaMode.None;
		}
		
		public void Set(StringCriteriaMode mode, string value1)
		{
			this.mode = mode;
			this.value1 = value1;
		}

		private static string EscapeSqlLiteral(string v)
		{
			if(v==null)
				return null;
			// Doubling keeps a quote from ending the literal early, so it's becomes it''s.
			return v.Replace("'","''");
		}

		override public string GetSQLCriteria()
		{
			string str="";

			switch(mode)
			{
				case StringCriteriaMode.None:
					str="";
					break;
				
				case StringCriteriaMode.OnlyThis:
					str=String.Format("{0} = N'{1}'", fieldName, EscapeSqlLiteral(value1));
					break;

				case StringCriteriaMode.ThisWilcard:
					// Asterisks become SQL % wildcards before quoting; for example, "ab*" gives
					// "name LIKE N'ab%'".
					string tmp = value1.Replace("*","%");
					str=String.Format("{0} LIKE N'{1}'", fieldName, EscapeSqlLiteral(tmp));
					break;

				case StringCriteriaMode.Null:
					str=String.Format("{0} IS NULL",fieldName);
					break;

				case StringCriteriaMode.NotNull:
					str=String.Format("NOT({0} IS NULL)",fieldName);
					break;
			}
			return str;
		}
	}
}
