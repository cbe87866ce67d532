/*
 * Keeps a site's components indexed three ways: by CID, by runtime object and by string key, plus
 * a CID list in the order they were added. AddComponent fills the CID map, the reverse object map
 * and the list, and SetComponentKey must come afterwards to add a key. Either DeleteComponent
 * overload clears the entry from all four collections and returns its info. Every indexer returns
 * null on a miss.
 */
using System;
using DCRF.Interface.Primitive;
using System.Collections.Generic;

namespace DCRF.Interface.Core
{
	/// <summary>
	/// Component info for sites
	/// </summary>
	public class SitedComponentsInfo
	{
		public SitedComponentInfo AddComponent(IComponent comp, CID cid)
		{
			SitedComponentInfo c = new SitedComponentInfo();
			c.RuntimeObject = comp;
			c.ComponentID = cid;
			// Dictionary.Add throws ArgumentException if this CID or component is already
			// registered.
			components.Add(cid, c);
			componentsReverse.Add(comp, cid);
			ids.Add(cid);

			return c;
		}

		/// <summary>
		/// The CID must already be added, or components[cid] throws KeyNotFoundException, and the
		/// key must not be in use yet.
		/// </summary>
		public void SetComponentKey(CID cid, string key)
		{
			componentKeys.Add(key, cid);
			components[cid].Key = key;
		}
		
		/// <summary>
		/// Resolves the CID to its runtime object so the removal runs in one place, the object
		/// overload.
		/// </summary>
		public SitedComponentInfo DeleteComponent(CID id)
		{
			SitedComponentInfo c = this[id];
			if(c!=null)
			{
				return DeleteComponent(c.RuntimeObject);
			}
			else
				throw new Exception("Cannot find component to delete");
		}

		public SitedComponentInfo DeleteComponent(IComponent comp)
		{
			SitedComponentInfo c = this[comp];
			if(c!=null)
			{
				componentsReverse.Remove(comp);
				components.Remove(c.ComponentID);
				ids.Remove(c.ComponentID);
				componentKeys.Remove(c.Key);

				return c;
			}
			else
				throw new Exception("Cannot find component to delete");
		}

		public SitedComponentInfo this[CID cid]
		{
			get
			{
				if(!components.ContainsKey(cid))
					return null;
				else
				{
					return components[cid];
				}
			}
		}

		public SitedComponentInfo this[IComponent comp]
		{
			get
			{
				if(!componentsReverse.ContainsKey(comp))
					return null;
				else
				{
					CID c = componentsReverse[comp];
					if(c == null)
						return null;
					return components[c];
				}
			}
		}
		public SitedComponentInfo this[string key]
		{
			get
			{
				if(!componentKeys.ContainsKey(key))
					return null;
				else
				{
					CID c = componentKeys[key]; ;
					if(c == null)
						return null;
					// Goes through the CID indexer, so a CID missing from components yields null.
					return this[c];
				}
			}
		}

		//These 2 inner dictionaries are private
		//so that the dictionary must be operated on
		//via this entity
		Dictionary<CID,SitedComponentInfo> components = new Dictionary<CID,SitedComponentInfo>();
		Dictionary<IComponent,CID> componentsReverse = new Dictionary<IComponent,CID>();
		List<CID> ids = new List<CID>();
		Dictionary<string, CID> componentKeys = new Dictionary<string, CID>();

		/// <summary>
		/// Number of registered components
		/// </summary>
		public int Count
		{
			get
			{
				return components.Count;
			}
		}

		/// <summary>
		/// Gets all the CIDs of the components
		/// </summary>
		public CID [] ComponentIDs
		{
			get
			{
				// Returns a copy in insertion order, so callers cannot change the internal list.
				return ids.ToArray();
			}
		}
	}

	/// <summary>
	/// Represents an individual component in a site
	/// </summary>
	public class SitedComponentInfo
	{
		public IComponent RuntimeObject = null;
		public CID ComponentID = null;
		public DateTime LastOperationTime = DateTime.MinValue;
		public string Key = "";
	}
}
