using System;

namespace DBML.Common.Cache
{
	/// <summary>
	/// 	<para>
	/// 		This class defines some simple methods for underlying cache provider of DBML.
	/// 		It can be used to get,store,and invalidate cache items.
	/// 	</para>
	/// </summary>
	public class CacheHelper
	{
		private static CacheHelper instance = new CacheHelper();

		/// <summary>
		/// 	<para>
		/// 		Get the only instance of this class.
		/// 	</para>
		/// </summary>
		/// <returns>
		/// 	<para>
		/// 		a CacheHelper object.
		/// 	</para>
		/// </returns>
		public static CacheHelper GetInstance()
		{
			return instance;
		}

		/// <summary>
		/// 	<para>
		/// 		Clear the cache according to specified dependecy keys.
		/// 	</para>
		/// </summary>
		/// <param name="dependencies">
		/// 	<para>
		/// 		dependency key/s.Empty parameter will clear all cache.
		/// 	</para>
		/// </param>
		public void ClearCache(params string[] dependencies)
		{
			ICacheProvider cacheProvider = DBCore.GetCacheProvider();
			if (cacheProvider != null)
			{
				if (dependencies.Length==0)
				{
					cacheProvider.Clear();
				}
				else
				{
					cacheProvider.Clear(dependencies);
				}
			}
		}

		/// <summary>
		/// 	<para>
		/// 		Store an object into the cache with specified dependecy keys,the key of this object will also
		/// 		be considered as a dependecy key.
		/// 	</para>
		/// </summary>
		/// <param name="key">
		/// 	<para>
		/// 		string object.the key of cached object.
		/// 	</para>
		/// </param>
		/// <param name="value">
		/// 	<para>
		/// 		object to be cached.
		/// 	</para>
		/// </param>
		/// <param name="dependencyKeys">
		/// 	<para>
		/// 		one or more dependency keys for this object.
		/// 	</para>
		/// </param>
		public void AddEntry(string key,object value,params string[] dependencyKeys)
		{
			ICacheProvider cacheProvider = DBCore.GetCacheProvider();
			if (cacheProvider != null)
			{
				cacheProvider.AddEntry(key,value,dependencyKeys);
			}
		}

		/// <summary>
		/// 	<para>
		/// 		Get a cached object by specified key.
		/// 	</para>
		/// </summary>
		/// <param name="key">
		/// 	<para>
		/// 		a string object,the key of cached object.
		/// 	</para>
		/// </param>
		/// <returns>
		/// 	<para>
		/// 		a <see cref="System.Object"/> object that represents cached object or null if not existing.
		/// 	</para>
		/// </returns>
		public object GetEntry(string key)
		{
			ICacheProvider cacheProvider = DBCore.GetCacheProvider();
			if (cacheProvider != null)
			{
				return cacheProvider.GetEntry(key);
			}
			return null;
		}

		/// <summary>
		/// 	<para>
		/// 		Limit the size of cached items.O for unlimited.
		/// 	</para>
		/// </summary>
		/// <param name="total">
		/// 	<para>
		/// 		number of cached items.
		/// 	</para>
		/// </param>
		/// <param name="perDependency">
		/// 	<para>
		/// 		number of cached items per dependecy key.
		/// 	</para>
		/// </param>
		public void SetLimit(int total,int perDependency)
		{
			ICacheProvider cacheProvider = DBCore.GetCacheProvider();
			if (cacheProvider != null)
			{
				cacheProvider.SetCacheLimit(total,perDependency);
			}
		}
	}
}
