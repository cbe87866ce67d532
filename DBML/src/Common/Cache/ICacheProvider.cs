namespace DBML.Common.Cache
{
	/// <summary>
	/// Provides a common interface for plugging in different Cache solutions to the DAL framework.
	/// </summary>
	public interface ICacheProvider
	{
		/// <summary>
		/// Adds a cache entry to the cache manager
		/// </summary>
		/// <param name="key">the key for the cache entry, must be unique across all cache entries</param>
		/// <param name="value">the object cached</param>
		/// <param name="dependencyKeys">
		/// The dependencies this key has, the cache manager will remove this entry when any of the
		/// dependencies are  Cleared
		/// </param>
		bool AddEntry(string key, object value, string[] dependencyKeys);
		/// <summary>
		/// Attemps to retrieve and entry from the cache manager
		/// </summary>
		/// <param name="key">The unique key for the object that was cached</param>
		/// <returns>The cached object, or null if no object was found</returns>
		object GetEntry(string key);

		
		/// <summary>
		/// Tells the cache manager how much memory to use for the cache
		/// </summary>
		/// <param name="totalSize">The total size in bytes</param>
		/// <param name="perDependencySize">the total size per dependency Key</param>
		void SetCacheLimit(int totalSize, int perDependencySize);
		/// <summary>
		/// Clears the cache of all objects dependent on the listed keys
		/// </summary>
		/// <param name="dependencies">the dependencies</param>
		void Clear(string[] dependencies);
		/// <summary>
		/// completly clears the cache.
		/// </summary>
		void Clear();
		/// <summary>
		/// Sets the cache hit, miss,  size  listener.
		/// </summary>
		/// <param name="listener">the listener</param>
		void SetListener(ICacheListener listener);
	}
}
