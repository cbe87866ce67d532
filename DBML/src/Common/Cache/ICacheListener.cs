namespace DBML.Common.Cache
{
	/// <summary>
	/// Interface for listening for cache hits and misses.  For reporting on the cache
	/// </summary>
	public interface ICacheListener
	{
		/// <summary>
		/// Notification that a key was found in the cache
		/// </summary>
		/// <param name="key">The key</param>
		void CacheHit(string key);
		/// <summary>
		/// Notificiation that a key was not found in the cache
		/// </summary>
		/// <param name="key">The key</param>
		void CacheMiss(string key);
		/// <summary>
		/// Notification the cache has purged some entries
		/// </summary>
		/// <param name="size">the size of the cache from now</param>
		void CacheResize(int size);
		/// <summary>
		/// Notifiation that a new entry has been added to the cache
		/// </summary>
		/// <param name="key">The key</param>
		void AddCacheEntry(string key);
	}
}
