using System;
using System.Collections;
using System.Data;

namespace DBML.Common.Dynamic
{
	/// <summary>
	/// A collection of the DynamicRows of one table
	/// </summary>
	[Serializable]
	public class DynamicRowCollection : CollectionBase, DBML.Interface.IRowCollection
	{
		private string tableName;

		public DynamicRowCollection(string tableName)
		{
			this.tableName = tableName;
		}

		/// <summary>
		/// Collections with the same identifier may share a cached collection
		/// </summary>
		public string Identifier
		{
			get { return GetType().FullName + ":" + tableName; }
		}

		public void InitFromTable(DataTable dt)
		{
			Clear();
			foreach (DataRow dr in dt.Rows)
			{
				InnerList.Add(new DynamicRow(dt, dr));
			}
		}

		public int Add(IDataReader dr)
		{
			return InnerList.Add(new DynamicRow(tableName, dr));
		}

		public void CopyTo(Array array, int index)
		{
			InnerList.CopyTo(array, index);
		}

		public object GetItem(int index)
		{
			return InnerList[index];
		}

		public void InitFromCollection(DBML.Interface.IRowCollection rows)
		{
			Clear();
			foreach (object row in rows)
			{
				InnerList.Add(row);
			}
		}
	}
}
