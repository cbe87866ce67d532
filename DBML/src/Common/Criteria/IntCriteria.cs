/*
 * Builds one SQL condition on an integer column, either from a mode and up to two long bounds or
 * from a comma-separated list for IN. Set stores the mode and values, SetList switches the mode to
 * ThisList, and GetSQLCriteria formats the condition without WHERE. An unset or None mode yields
 * an empty string, which BaseCriteriaCollection.GetSqlClause leaves out.
 */
using System;
using System.Globalization;


namespace DBML.Common.Criteria
{
    /// <summary>
    /// Default Implementation Of Criteria For Integer Based Fields
    /// </summary>
    [Serializable()]
    public class IntCriteria : BaseCriteria
    {
        #region Constructors
        public IntCriteria(string fn) : base (fn)
        {
            mode = IntCriteriaMode.None;
        }
        #endregion
        #region Functions
        /// <summary>
        /// The int overload widens both values into the long fields.
        /// </summary>
        public void Set(IntCriteriaMode mode, int value1, int value2)
        {
            this.mode = mode;
            this.value1 = value1;
            this.value2 = value2;
        }
        public void Set(IntCriteriaMode mode, long value1, long value2)
        {
            this.mode = mode;
            this.value1 = value1;
            this.value2 = value2;
        }

        /// <summary>
        /// Only the text is kept here; it is checked when GetSQLCriteria parses it.
        /// </summary>
        public void SetList(string valueList)
        {
            this.mode = IntCriteriaMode.ThisList;
            this.valueList = valueList;
        }

        public override string GetSQLCriteria()
        {
            string sqlClause = "";
            switch (this.mode)
            {
                case IntCriteriaMode.Between:
                    // Bounds are written in the order given; nothing swaps them if value1 exceeds
                    // value2.
                    sqlClause = string.Format("{0} BETWEEN {1} AND {2}", this.fieldName, this.value1.ToString(), this.value2.ToString());
                    break;
                case IntCriteriaMode.None:
                    sqlClause = "";
                    break;
                case IntCriteriaMode.NotThis:
                    sqlClause = string.Format("{0} != {1}", this.fieldName,  this.value1.ToString());
                    break;
                case IntCriteriaMode.OnlyThis:
                   sqlClause = string.Format("{0} = {1}", this.fieldName, this.value1.ToString());
                    break;
                case IntCriteriaMode.ThisOrGreater:
                    sqlClause = string.Format("{0} >= {1}", this.fieldName, this.value1.ToString());
                    break;
                case IntCriteriaMode.ThisOrLess:
                   sqlClause = string.Format("{0} <= {1}", this.fieldName, this.value1.ToString());
                    break;
                case IntCriteriaMode.Null:
                    sqlClause = string.Format("{0} IS NULL", this.fieldName);
                    break;
                case IntCriteriaMode.NotNull:
                    sqlClause = string.Format("NOT({0} IS NULL)", this.fieldName);
                    break;
                // Empty entries are dropped and long.Parse accepts surrounding whitespace, so "1,
                // 2,,3" becomes x IN (1,2,3). A non-numeric entry throws FormatException, and one
                // outside the long range throws OverflowException. An empty list gives IN ().
                case IntCriteriaMode.ThisList:
                    // the list goes into SQL as the numbers parsed from it, never as its text
                    sqlClause = string.Format("{0} IN ({1})", this.fieldName, string.Join(",", Array.ConvertAll(this.valueList.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries), v => long.Parse(v, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture))));
                    break;
            }
            return sqlClause;
        }
        #endregion
        #region Members
        public IntCriteriaMode mode;
        public long value1;
        public long value2;
        public string valueList = "";
        #endregion
    }

}
