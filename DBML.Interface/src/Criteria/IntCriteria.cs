/*
 * Filters one integer column. Set stores a mode and up to two integers, and GetSQLCriteria renders
 * an unquoted comparison, an inclusive BETWEEN range, a null test, or an empty string for None.
 */
using System;
using System.Data.SqlClient;

namespace DBML.Interface.Criteria
{
	public enum IntCriteriaMode
	{
		None
		,Null
		,NotNull
		,OnlyThis
		,Between
		,ThisOrLess
		,ThisOrGreater
		,NotThis
	}
	
	[Serializable]
	public class IntCriteria: BaseCriteria
	{
		public IntCriteriaMode mode;
		public int value1;
		/// <summary>
		/// Only Between reads value2.
		/// </summary>
		public int value2;
		
		public IntCriteria(string fn):base(fn)
		{
			mode = IntCriteriaMode.None;
		}

		public void Set(IntCriteriaMode mode, int value1, int value2)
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
				case IntCriteriaMode.Between:
					// For example, field Age with 18 and 65 gives "Age BETWEEN 18 AND 65". SQL
					// BETWEEN includes both ends, and the values are not reordered when value1
					// exceeds value2.
					str=String.Format("{0} BETWEEN {1} AND {2}",fieldName, value1.ToString(), value2.ToString());
					break;

				case IntCriteriaMode.None:
					str="";
					break;

				case IntCriteriaMode.NotThis:
					str=String.Format("{0} != {1}",fieldName, value1.ToString());
					break;

				case IntCriteriaMode.OnlyThis:
					str=String.Format("{0} = {1}",fieldName, value1.ToString());
					break;

				case IntCriteriaMode.ThisOrGreater:
					str=String.Format("{0} >= {1}",fieldName, value1.ToString());
					break;
				
				// ThisOrLess is inclusive: value1 of 5 gives "field <= 5".
				case IntCriteriaMode.ThisOrLess:
					str=String.Format("{0} <= {1}",fieldName, value1.ToString());
					break;

				case IntCriteriaMode.Null:
					str=String.Format("{0} IS NULL",fieldName);
					break;

				case IntCriteriaMode.NotNull:
					str=String.Format("NOT({0} IS NULL)",fieldName);
					break;
			}
			return str;
		}
	}
}
