/*
 * Enumerable row list filled from a DataTable, a data reader or another collection, with indexed
 * access and removal.
 */
using System;
using System.Collections;
using System.Data;

namespace DBML.Interface{
	public interface IRowCollection: IEnumerable{
		void InitFromTable(DataTable dt);
		int Add(IDataReader dr);
		int Count {get;}
		string Identifier {get;}
		void Clear();
		void RemoveAt(int index);
		void CopyTo(Array array, int index);
		object GetItem(int index);
		void InitFromCollection(IRowCollection rows);
	}
}
