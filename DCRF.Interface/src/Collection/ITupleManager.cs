using System;

namespace DCRF.Interface.Collection
{
	// 用来管理object array, 特指PropertyCollection
	// 在connection中使用
	/// <summary>
	/// A auto tuple type/index item manager
	/// </summary>
	public interface ITupleManager
	{
		/// <summary>
		/// Registers the types of the tuple items
		/// </summary>
		/// <param name="id">The unique tuple ID</param>
		/// <param name="keysAndTypes">keys and types, if odd number of entries inside, the last element will be seen as a generic key-less value type item </param>
		void RegisterItemTypes(string id, params Object[] keysAndTypes);
		/// <summary>
		/// Gets the type of a particular item in a tuple
		/// </summary>
		/// <param name="id">The unique tuple ID</param>
		/// <param name="index">The item index</param>
		/// <returns>Item type, null if cannot find item type</returns>
		Type GetItemType(string id, int index);
		/// <summary>
		/// Gets the index is of a item
		/// </summary>
		/// <param name="id">The unique tuple ID</param>
		/// <param name="key">The key name</param>
		/// <returns>If cannot find key, returns -1</returns>
		int GetItemIndex(string id, string key);
	}
}
