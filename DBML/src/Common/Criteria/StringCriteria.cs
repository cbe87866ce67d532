using System;

namespace DBML.Common.Criteria
{
	/// <summary>
	/// Defines the criteria types which exist for Strings
	/// </summary>
	public enum StringCriteriaMode
	{
		/// <summary>
		/// no criteria, do not include 
		/// </summary>
		None=0,
		/// <summary>
		/// value is Null
		/// </summary>
		Null=1,
		/// <summary>
		/// value is not Null
		/// </summary>
		NotNull=2,
		/// <summary>
		/// matches this exact value
		/// </summary>
		OnlyThis=3,
		/// <summary>
		/// matches a value with a * for wildcard replacement
		/// </summary>
		ThisWilcard=4,
	}
	/// <summary>
	/// Summary description for StringCriteria.
	/// </summary>
	[Serializable]
	public class StringCriteria : BaseCriteria
	{
		/// <summary>
		/// The mode of this criteria.
		/// This defines how the value should be matched
		/// </summary>
		public StringCriteriaMode mode=StringCriteriaMode.None;


		/// <summary>
		/// The value 1  to match criteria on
		/// </summary>
		public string value1;

		/// <summary>
		/// New criteria for the Given field name
		/// </summary>
		public StringCriteria(string fn):base(fn)
		{
			
		}

		/// <summary>
		/// Sets the values for this criteria.
		/// </summary>
		/// <param name="mode"> the mode this field should use</param>
		/// <param name="value1"> the string value</param>
		public void Set(StringCriteriaMode mode,string value1)
		{
			this.mode=mode;
			this.value1=value1;
		}

		/// <summary>
		/// Doubling each single quote keeps the value inside the literal, so O'Neil becomes
		/// 'O''Neil'.
		/// </summary>
		private static string EscapeLiteral(string s)
		{
			return s==null ? null : s.Replace("'","''");
		}

		/// <summary>
		/// Returns an empty string for None, which the caller must treat as no condition; the field
		/// name is inserted unescaped.
		/// </summary>
		public override string GetSQLCriteria()
		{
			string r="";
			string nQuote="";
			// SQL Server needs the N prefix for a Unicode string literal; other providers take the
			// plain quoted form.
			if(DBML.DBCore.ProviderType==DBML.ProviderType.SqlServer)
			{
				nQuote="N";
			}
			switch(mode)
			{
				case StringCriteriaMode.None:
					r="";
					break;
				case StringCriteriaMode.OnlyThis:
					r=string.Format("{0} = {2}'{1}'",fieldName,EscapeLiteral(value1),nQuote);
					break;
				case StringCriteriaMode.ThisWilcard:
					// Each * becomes the SQL % wildcard before escaping, so "Sm*th" is matched as
					// LIKE 'Sm%th'; a null value1 throws here.
					string pattern=value1.Replace("*","%");
					r=string.Format("{0} LIKE {2}'{1}'",fieldName,EscapeLiteral(pattern),nQuote);
					break;
				case StringCriteriaMode.Null:
					r=string.Format("{0} IS NULL",fieldName);
					break;
				case StringCriteriaMode.NotNull:
					// Written as NOT(... IS NULL) rather than IS NOT NULL; the resulting filter is
					// the same.
					r=string.Format("NOT({0} IS NULL)",fieldName);
					break;
			}
			return r;

		}

	}
}
