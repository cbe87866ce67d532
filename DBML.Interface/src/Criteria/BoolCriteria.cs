/*
 * Filters one boolean column. Set stores a mode and a value, and GetSQLCriteria renders a
 * comparison against 1 or 0, a null test, or an empty string for None, which
 * BaseCriteriaCollection skips.
 */
using System;
using System.Data.SqlClient;

namespace DBML.Interface.Criteria
{
	public enum BoolCriteriaMode
	{
		None
		,Null
		,NotNull
		,OnlyThis
		,NotThis
	}

	[Serializable]
	public class BoolCriteria: BaseCriteria
	{
		
		/// <summary>
		/// Only OnlyThis and NotThis read value1.
		/// </summary>
		public BoolCriteriaMode mode;
		public bool value1;
		
		public BoolCriteria(string fn):base(fn)
		{
			mode = BoolCriteriaMode.None;
		}
		
		public void Set(BoolCriteriaMode mode, bool value1)
		{
			this.mode = mode;
			this.value1 = value1;
		}

		private string GetSqlValue(bool v)
		{
			if(v)
			{
				return "1";
			}
			else
				return "0";
		}
		
		public override string GetSQLCriteria()
		{
			string str="";
			switch(mode)
			{
				case BoolCriteriaMode.None:
					str="";
					break;
	
				case BoolCriteriaMode.NotThis:
					// For example, field Active with NotThis and true gives "Active != 1".
					str=String.Format("{0} != {1}", fieldName, GetSqlValue(value1));
					break;
				
				case BoolCriteriaMode.OnlyThis:
					str=String.Format("{0} = {1}", fieldName, GetSqlValue(value1));
					break;

				case BoolCriteriaMode.Null:
					str=String.Format("{0} IS NULL",fieldName);
					break;

				case BoolCriteriaMode.NotNull:
					str=String.Format("NOT({0} IS NULL)",fieldName);
					break;
			}
			return str;
		}
	}
}
