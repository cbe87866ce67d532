using System;

namespace DBML.Common.Criteria
{
	/// <summary>
	/// the DateTime criteria types
	/// </summary>
	public enum DateTimeCriteriaMode
	{
		/// <summary>
		/// no criteria, do not include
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
		/// the value is between these values
		/// </summary>
		Between=4,
		/// <summary>
		/// the value is this or less
		/// </summary>
		ThisOrLess=5,
		/// <summary>
		/// The value is this or greater
		/// </summary>
		ThisOrGreater=6,
		/// <summary>
		/// The value is not this value
		/// </summary>
		NotThis=7
	}
}
