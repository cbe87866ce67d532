#define DEBUG
using System;
using System.Collections;
using System.Diagnostics;
using System.Threading;

namespace DBML.Common.Cache
{
	/// <summary>
	/// 	<para>
	/// 		This class defines a cache provider based upon hashtable's implementation,which offers
	/// 		simple cache solution for database statements.
	/// 	</para>
	/// 	<para>
	/// 		This class has implemented the ICacheProvider interface.
	/// 	</para>
	/// </summary>
	public class HashtableCacheProvider:ICacheProvider
	{
		private Hashtable sqlValue = new Hashtable();
		private Hashtable depSql = new Hashtable();

		/// <summary>
		/// 	<para>
		/// 		the max total size of cache.
		/// 	</para>
		/// </summary>
		private int sqlValueLimit=0;
		/// <summary>
		/// 	<para>
		/// 		the max size of a cached dependency key.
		/// 	</para>
		/// </summary>
		private int depSqlLimit=0;
		// cache listener
		private ICacheListener listener=null;

		/// <summary>
		/// 	<para>
		/// 		Add a cache entry. 
		/// 	</para>
		/// </summary>
		/// <param name="key">
		/// 	<para>
		/// 		the cache entry's key,a string object.
		/// 	</para>
		/// </param>
		/// <param name="value">
		/// 	<para>
		/// 		the value of this cache entry,can be of any type.
		/// 	</para>
		/// </param>
		/// <param name="dependencyKeys">
		/// 	<para>
		/// 		a string array object which specifies all the statements that will refresh this entry.
		/// 	</para>
		/// </param>
		/// <returns>
		/// 	true for successful ,otherwise false.
		/// </returns>
		public bool AddEntry(string key,object value,string[] dependencyKeys)
		{
			// do preparation
			PrepareToAddEntry();
			Debug.WriteLine("Start adding entry to cache - key is :"+key+" Thread:"+Thread.CurrentThread.Name);
			// add string-value entry
			lock(sqlValue.SyncRoot)
			{
				sqlValue[key] = value;
			}
			
			// add entries to all dependencies
			// get all the dependency statements
			lock(depSql.SyncRoot)
			{
				foreach (string dep in dependencyKeys)
				{
					// check if dependency key exist
					ArrayList sqlSet = (ArrayList)depSql[dep];
					if (sqlSet == null)
					{
						sqlSet = new ArrayList();
						depSql[dep] = sqlSet;
					}
					if (!sqlSet.Contains(key))
					{
						sqlSet.Add(key);
					}
				}
			}

			Debug.WriteLine("End adding entry to cache - key is :"+key+" Thread:"+Thread.CurrentThread.Name);
			
			OnAddCacheEntry(key);
			return true;
		}

		/// <summary>
		/// 	<para>
		/// 		Get value by cache key,null will be returned if not found.
		/// 	</para>
		/// </summary>
		/// <param name="key">
		/// 	<para>
		/// 		string,the cache key.
		/// 	</para>
		/// </param>
		/// <returns>
		/// 	<para>
		/// 		null if not found and cached value of this entry otherwise.
		/// 	</para>
		/// </returns>
		public object GetEntry(string key)
		{
			object s = sqlValue[key];
			if (s != null)
			{
				OnCacheHit(key);
			}
			else
			{
				OnCacheMiss(key);
			}
			return s;
		}

		/// <summary>
		/// 	<para>
		/// 		Set the limit parameter on the underlying cache provider,
		/// 		e.g. total size and size per dependency.
		/// 	</para>
		/// </summary>
		/// <param name="totalSize">
		/// 	<para>
		/// 		int,the cache's total max size.0 for unlimited.
		/// 	</para>
		/// </param>
		/// <param name="perDependencySize">
		/// 	<para>
		/// 		int,the dependency's max size.0 for unlimited.
		/// 	</para>
		/// </param>
		public void SetCacheLimit(int totalSize, int perDependencySize) {
			sqlValueLimit = totalSize;
			depSqlLimit = perDependencySize;
		}

		/// <summary>
		/// 	<para>
		/// 		Clear the cache according to specified dependencies.
		/// 	</para>
		/// </summary>
		/// <param name="dependencies">
		/// 	<para>
		/// 		string[],dependency keys.
		/// 	</para>
		/// </param>
		public void Clear(string[] dependencies)
		{
			foreach (string dep in dependencies)
			{
				RemoveDependency(dep);
			}
		}

		// remove cache of a specific dependency
		private void RemoveDependency(string dep)
		{
			lock(depSql.SyncRoot)
			{
				
				ArrayList sqlSet = (ArrayList)depSql[dep];
				if (sqlSet == null)
				{
					return;
				}
				lock(sqlValue.SyncRoot)
				{
					foreach (String s in sqlSet)
					{
						sqlValue.Remove(s);
					}
				}
				depSql.Remove(dep);
			}
		}

		/// <summary>
		/// 	<para>
		/// 		Clear all the cache entries.
		/// 	</para>
		/// </summary>
		public void Clear()
		{
			lock(depSql.SyncRoot)
			{
				lock(sqlValue.SyncRoot)
				{
					sqlValue.Clear();
					depSql.Clear();
				}
			}

			OnCacheResize(0);
		}

		// do checking and make sure enough room for further storing.
		private void PrepareToAddEntry()
		{
			ArrayList al;
			
			// fix the total cache size firstly
			if (sqlValueLimit != 0)
			{
				lock(depSql.SyncRoot)
				{
					lock(sqlValue.SyncRoot)
					{
						if (sqlValue.Count >= sqlValueLimit)
						{
							// create cached values always be 50% of total cache size.
							al = new ArrayList();
							int i=0;
							foreach (string s in sqlValue.Keys)
							{
								if (i%2 == 0)
								{
									al.Add(s);
								}
								i++;
							}
							foreach (Object o in al)
							{
								string s = (string)o;
								sqlValue.Remove(s);
								// and from the dependencies that list it
								foreach (ArrayList sqlSet in depSql.Values)
								{
									sqlSet.Remove(s);
								}
							}
							
							// call listener
							OnCacheResize(sqlValue.Count);
						}
					}
				}
			}
			
			// fix the dependecy cache size secondly
			if (depSqlLimit != 0)
			{
				lock(depSql.SyncRoot)
				{
					lock(sqlValue.SyncRoot)
					{
						foreach (string dep in depSql.Keys)
						{
							ArrayList sqlSet = (ArrayList)depSql[dep];
							if (sqlSet.Count >= depSqlLimit)
							{
								int i=0;
								for (i=0;i<sqlSet.Count;i+=2)
								{
									string s = (string)sqlSet[i];
									sqlValue.Remove(s);
									sqlSet.Remove(s);
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// 	<para>
		/// 		Set cache listener to cache provider.
		/// 	</para>
		/// </summary>
		/// <param name="listener">
		/// 	<para>
		/// 		a cache listener instance.
		/// 	</para>
		/// </param>
		public void SetListener(DBML.Common.Cache.ICacheListener listener)
		{
			this.listener = listener;
		}

		// some event call. 
		private void OnCacheHit(string key)
		{
			if (listener != null)
			{
				listener.CacheHit(key);
			}
		}
		private void OnCacheMiss(string key)
		{
			if (listener != null)
			{
				listener.CacheMiss(key);
			}
		}
		private void OnCacheResize(int size)
		{
			if (listener != null)
			{
				listener.CacheResize(size);
			}
		}
		private void OnAddCacheEntry(string key)
		{
			if (listener != null)
			{
				listener.AddCacheEntry(key);
			}
		}
	}

}
