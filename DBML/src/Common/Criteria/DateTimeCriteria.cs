using System;

using System.Globalization;


namespace DBML.Common.Criteria
{
    /// <summary>
    /// Default Implementation Of Criteria For Date fields
    /// </summary>
    [Serializable()]
    public class DateTimeCriteria : BaseCriteria
    {
        #region Constructors
        /// <summary>
        /// Creates a criteria on the given date field
        /// </summary>
        /// <param name="fn">Name of field on which this criteria should be based</param>

        public DateTimeCriteria(string fn)
            : base(fn)
        {
            mode = DateTimeCriteriaMode.None;
        }
        #endregion
        #region Funciton

        /// <summary>
        /// Set the current criteria settings
        /// </summary>
        /// <param name="mode">Enum to specify the mode of comparision</param>
        /// <param name="value1">DateOne</param>
        /// <param name="value2">DateTwo</param>
        public void Set(DateTimeCriteriaMode mode, DateTime value1, DateTime value2)
        {
            this.mode = mode;
            this.value1 = value1;
            this.value2 = value2;
        }

        /// <summary>
        /// Automatically gets sql criteria depending upon current settings

        /// </summary>
        /// <returns>SQLClause as string withot the WHERE keyword</returns>
        public override string GetSQLCriteria()
        {
            string sqlClause = "";
            // SQLite compares the text a row stores, which DalField.AsString writes in this form
            string fmt = DBML.DBCore.ProviderType == DBML.ProviderType.SQLite ? "yyyy-MM-dd HH:mm:ss" : "yyyy/M/d";
            switch (this.mode)
            {
                case DateTimeCriteriaMode.None:
                    sqlClause = "";
                    break;
                case DateTimeCriteriaMode.Between:
                    sqlClause = string.Format("{0} BETWEEN '{1}' AND '{2}'", this.fieldName, this.value1.ToString(fmt, CultureInfo.InvariantCulture), this.value2.ToString(fmt, CultureInfo.InvariantCulture));
                    break;
                case DateTimeCriteriaMode.NotThis:
                    sqlClause = string.Format("{0} != '{1}'", this.fieldName, this.value1.ToString(fmt, CultureInfo.InvariantCulture));
                    break;
                case DateTimeCriteriaMode.OnlyThis:
                    sqlClause = string.Format("{0} = '{1}'", this.fieldName, this.value1.ToString(fmt, CultureInfo.InvariantCulture));
                    break;
                case DateTimeCriteriaMode.ThisOrGreater:
                    sqlClause = string.Format("{0} >= '{1}'", this.fieldName, this.value1.ToString(fmt, CultureInfo.InvariantCulture));
                    break;
                case DateTimeCriteriaMode.ThisOrLess:
                    sqlClause = string.Format("{0} <= '{1}'", this.fieldName, this.value1.ToString(fmt, CultureInfo.InvariantCulture));
                    break;
                case DateTimeCriteriaMode.Null:
                    sqlClause = string.Format("{0} IS NULL", this.fieldName);
                    break;
                case DateTimeCriteriaMode.NotNull:
                    sqlClause = string.Format("NOT({0} IS NULL)", this.fieldName);
                    break;
            }
            return sqlClause;
        }
        #endregion
        #region Members
        public DateTimeCriteriaMode mode;
        public DateTime value1;
        public DateTime value2;
        #endregion
    }

}
