/*
 * Filters one date column. Set stores a mode and up to two dates, and GetSQLCriteria renders a
 * quoted-date comparison, a range, a null test, or an empty string for None. Dates are formatted
 * with the invariant culture as year/month/day, and no time of day goes into the literal.
 */
using System;
using System.Data.SqlClient;
using System.Globalization;

namespace DBML.Interface.Criteria
{
		public enum DateTimeCriteriaMode
	{
		None
		, Null
		, NotNull
		, OnlyThis
		, Between
		, ThisOrLess
		, ThisOrGreater
		, NotThis
	}

	[Serializable]
	public class DateTimeCriteria: BaseCriteria
	{
		public DateTimeCriteriaMode mode;
		public DateTime value1;
		/// <summary>
		/// Only Between reads value2; the other modes ignore it.
		/// </summary>
		public DateTime value2;
		
		public DateTimeCriteria(string fn):base(fn)
		{
			mode = DateTimeCriteriaMode.None;
		}
		
		public void Set(DateTimeCriteriaMode mode, DateTime value1, DateTime value2)
		{
			this.mode = mode;
			this.value1 = value1;
			this.value2 = value2;
		}
		
		override public string GetSQLCriteria()
		{
			string str="";

			switch(mode)
			{
				case DateTimeCriteriaMode.None:
					str="";
					break;
				
				case DateTimeCriteriaMode.Between:
					// Month and day are not zero-padded, so single-digit parts appear as one digit
					// inside the quotes.
					str=String.Format("{0} BETWEEN '{1}' AND '{2}'", fieldName
						, value1.ToString("yyyy/M/d", CultureInfo.InvariantCulture)
						, value2.ToString("yyyy/M/d", CultureInfo.InvariantCulture));
					break;
				
				case DateTimeCriteriaMode.NotThis:
					str=String.Format("{0} != '{1}'", fieldName, value1.ToString("yyyy/M/d", CultureInfo.InvariantCulture));
					break;
				
				case DateTimeCriteriaMode.OnlyThis:
					str=String.Format("{0} = '{1}'", fieldName, value1.ToString("yyyy/M/d", CultureInfo.InvariantCulture));
					break;
				
				case DateTimeCriteriaMode.ThisOrGreater:
					// ThisOrGreater and ThisOrLess are inclusive, using >= and <=.
					str=String.Format("{0} >= '{1}'", fieldName, value1.ToString("yyyy/M/d", CultureInfo.InvariantCulture));
					break;
				
				case DateTimeCriteriaMode.ThisOrLess:
					str=String.Format("{0} <= '{1}'", fieldName, value1.ToString("yyyy/M/d", CultureInfo.InvariantCulture));
					break;
				
				case DateTimeCriteriaMode.Null:
					str=String.Format("{0} IS NULL",fieldName);
					break;

				case DateTimeCriteriaMode.NotNull:
					str=String.Format("NOT({0} IS NULL)",fieldName);
					break;
			}
			return str;
		}
	}
}
