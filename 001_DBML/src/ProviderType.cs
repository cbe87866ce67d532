using System.Data.SQLite;

namespace DBML
{
	/// <summary>
	/// The value of DBCore.ProviderType decides provider-specific SQL, such as the N prefix on
	/// string literals.
	/// </summary>
	public enum ProviderType
	{
		SqlServer = 0 , MSAccess = 1, SQLite =2
	}

}
