/*
 * Holds one process-wide DBCore built by initializeProvider. It picks a provider from the enum and
 * builds its connection string from the static server, database, user, pass and file fields, so
 * those must be set first. getInstance hands each caller a clone of that provider, while the cache
 * provider and storage processor are handed out as given. Every static accessor needs
 * initializeProvider to have run.
 */
using System;
using DBML.Provider;
using DBML.Common.Cache;
using DBML.Common.Interface;

namespace DBML
{
	public enum ProviderType
	{
        SqlServerCe,
		SqlServer,
		MySQL,
		MSAccess,
		Oracle,
        SQLite,
        DrizzleDB
	}

    /// <summary>
    /// Meta Database Core coordinates all the action with underlying database.
    /// </summary>
    public class DBCore
    {
        public static string server = null;
        public static string file = null;
        public static string database = null;
        public static string user = null;
        public static string pass = null;

        private static DBCore _instance = null;
        private IProvider provider = null;
        private ICacheProvider cacheProvider = null;
        private IStorageProcessor storageProcessor = null;

        private ProviderType providerType = ProviderType.MSAccess;
        /// <summary>
        /// Reads _instance directly, so before initialization this throws NullReferenceException
        /// rather than the message the other accessors give.
        /// </summary>
        public static ProviderType ProviderType { get { return _instance.providerType; } }
        /// <summary>
        /// SqlServer joins server, database, user and pass; MSAccess quotes file and names the Jet
        /// OLE DB provider; SQLite uses file alone. Other types get an empty string.
        /// </summary>
        private string GetConnectionString(ProviderType providerType)
        {
            switch (providerType)
            {
                case ProviderType.SqlServer:
                    return string.Format("server={0};database={1};uid={2};pwd={3}", server, database, user, pass);
                case ProviderType.MSAccess:
                    return string.Format(@"Data Source=""{0}"";Provider=""Microsoft.Jet.OLEDB.4.0""", file);
                case ProviderType.SQLite:
                    return string.Format(@"Data Source={0}", file);
            }
            return "";
        }

        public DBCore(ProviderType type, ICacheProvider cache, IStorageProcessor stProcessor)
        {
            initDBCore(type);
            this.cacheProvider = cache;
            this.storageProcessor = stProcessor;
        }
        public DBCore(ProviderType type)
        {
            initDBCore(type);
        }

        /// <summary>
        /// Only SqlServer, MSAccess and SQLite get a provider. For any other type provider stays
        /// null, so getInstance would throw when it calls Clone.
        /// </summary>
        private void initDBCore(ProviderType type)
        {
            switch (type)
            {
                case ProviderType.SqlServer:
                    provider = new DBML.Common.Provider.SqlProvider(GetConnectionString(type));
                    break;
                case ProviderType.MSAccess:
                    provider = new DBML.Common.Provider.AccessProvider(GetConnectionString(type));
                    break;
                case ProviderType.SQLite:
                    provider = new DBML.Common.Provider.SQLiteProvider(GetConnectionString(type));
                    break;
            }
            // Set even when no provider was made, so ProviderType reports the requested type.
            providerType = type;
        }


        /// <summary>
        /// Get a reference to current provider for application's use
        /// </summary>
        /// <returns>A reference to provider's clone</returns>
        public static IProvider getInstance()
        {
            if (_instance == null)
            {
                throw new Exception("You should first initialize DBCore");
            }
            // A clone rather than the shared provider, so the open/close and transaction state of
            // one caller's connection does not touch another's.
            return _instance.provider.Clone();
        }

        /// <summary>
        /// Get a referenece to Cache Provider
        /// </summary>
        /// <returns>A Reference to cache Provider</returns>
        public static DBML.Common.Cache.ICacheProvider  GetCacheProvider()
        {
            if (_instance == null)
            {
                throw new Exception("You should first initialize DBCore");
            }
            return _instance.cacheProvider;
        }
        public static IStorageProcessor GetStorageProcessor()
        {
            if (_instance == null)
            {
                throw new Exception("You should first initialize DBCore");
            }
            return _instance.storageProcessor;
        }

        /// <summary>
        /// Initialize the provider for Core Database.
        /// </summary>
        /// <param name="type">Type indicating provider, Currently MSAccess, SQLServer and SQLite are supported.</param>
        public static void initializeProvider(ProviderType type)
        {
            // Replaces any earlier instance; this overload leaves the cache provider and storage
            // processor null.
            _instance = new DBCore(type);
        }
        public static void initializeProvider(ProviderType type, ICacheProvider cacheProvider, IStorageProcessor stProcessor)
        {
            _instance = new DBCore(type, cacheProvider, stProcessor);
        }
    }
}
