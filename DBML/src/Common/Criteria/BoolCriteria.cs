using System;


namespace DBML.Common.Criteria
{
    /// <summary>
    /// Default Implementation Of Criteria For Boolean Fields
    /// </summary>
    [Serializable()]
    public class BoolCriteria : BaseCriteria
    {
        #region Constructors

        public BoolCriteria(string fn)
            : base(fn)
        {
            // None renders as an empty string, so a new criterion adds nothing to the clause until
            // Set is called.
            mode = BoolCriteriaMode.None;
        }


        #endregion
        #region Function

        /// <summary>
        /// Set the criteria with mode an orignal value
        /// </summary>
        /// <param name="mode">Enum Value, mode of boolean comparision passed in original value</param>
        /// <param name="value1">Orignal value</param>
        public void Set(BoolCriteriaMode mode, bool value1)
        {
            this.mode = mode;
            this.value1 = value1;
        }

        /// <summary>
        /// Booleans become the literals 1 or 0, so the field must be comparable with numbers.
        /// </summary>
        private string GetSqlValue(bool v)
        {
            if (v == true)
                return "1";
            else
                return "0";
        }

        /// <summary>
        /// Returns the sql clause as per current search settings
        /// </summary>
        /// <returns>SQlCause without the WHERE keyword</returns>
        public override string GetSQLCriteria()
        {
            string sqlClause = "";
            switch (this.mode)
            {
                case BoolCriteriaMode.None:
                    sqlClause = "";
                    break;
                case BoolCriteriaMode.NotThis:
                    // Under standard SQL, != never matches NULL, so rows whose field is NULL are
                    // excluded as well.
                    sqlClause = string.Format("{0} != {1}", this.fieldName, GetSqlValue(this.value1));
                    break;
                case BoolCriteriaMode.OnlyThis:
                    sqlClause = string.Format("{0} = {1}", this.fieldName, GetSqlValue(this.value1));
                    break;
                case BoolCriteriaMode.Null:
                    sqlClause = string.Format("{0} IS NULL", this.fieldName);
                    break;
                case BoolCriteriaMode.NotNull:
                    sqlClause = string.Format("NOT({0} IS NULL)", this.fieldName);
                    break;
            }
            return sqlClause;
        }
        #endregion
        #region Members
        public BoolCriteriaMode mode;
        public bool value1;
        #endregion
    }

}
