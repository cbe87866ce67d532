namespace DBML.Common.Criteria
{
	/// <summary>
	/// The bool criteria types
	/// </summary>
	public enum BoolCriteriaMode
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
		/// The value is this
		/// </summary>
		OnlyThis=3,
		/// <summary>
		/// The value is not this
		/// </summary>
		NotThis=4
	}
}
