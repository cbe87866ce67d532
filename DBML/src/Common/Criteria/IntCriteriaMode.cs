namespace DBML.Common.Criteria
{
	/// <summary>
	/// the int criteria types
	/// </summary>
	public enum IntCriteriaMode
	{
		/// <summary>
		/// no criteria, do not include in clause
		/// </summary>
		None=0,
		/// <summary>
		/// the value is null
		/// </summary>
		Null=1,
		/// <summary>
		/// the value is not null
		/// </summary>
		NotNull=2,
		/// <summary>
		/// the value is this
		/// </summary>
		OnlyThis=3,
		/// <summary>
		/// the value is between this
		/// </summary>
		Between=4,
		/// <summary>
		/// the value is this or less
		/// </summary>
		ThisOrLess=5,
		/// <summary>
		/// the value is this or greater
		/// </summary>
		ThisOrGreater=6,
		/// <summary>
		/// the value is not this value
		/// </summary>
		NotThis=7,
		/// <summary>
		/// the value is one of these values
		/// </summary>
		ThisList=8
	}
}
