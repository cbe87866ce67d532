/*
 * Holds Tuples in a CollectionBase list, optionally under an identifier that every added tuple
 * must share, either exactly or as a dotted prefix. CreateTuple names each new Tuple after the
 * collection and hands it the ITupleManager given at construction. Find returns the first tuple
 * whose item at a position equals a value, and the string overload asks the manager for that
 * position by item name.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace DCRF.Interface.Collection
{
    public class TupleCollection : CollectionBase
    {
        public string Identifier
        {
            get { return _identifier; }
        }
        public TupleCollection()
        {

        }
        public TupleCollection(string id)
        {
            _identifier = id;
        }

        public TupleCollection(string id, ITupleManager man)
            : this(id)
        {
            _manager = man;
        }


        /// <summary>
        /// 获取tuple
        /// </summary>
        public Tuple this[int index]
        {
            get { return this.List[index] as Tuple; }
            set { this.List[index] = value; }
        }


        /// <summary>
        /// 此方法不会初始化size
        /// </summary>
        public Tuple CreateTuple()
        {
            return CreateTuple(0);
        }

        /// <summary>
        /// 此方法会初始化size.
        /// </summary>
        public Tuple CreateTuple(int size)
        {
            return CreateTuple(size, null);
        }

        public Tuple CreateTuple(string id)
        {
            return CreateTuple(0, id);
        }
        public Tuple CreateTuple(int size, string id)
        {
            string tid = id;
            // For collection "orders" and id "line" the tuple id is "orders.line". A null id gives
            // "orders", and without a collection identifier the id passes through unchanged.
            if (Identifier != null)
            {
                //说明此Collection是有id的。
                tid = Identifier;
                if (id != null)
                {
                    tid = Identifier + "." + id;
                }
            }
            return new Tuple(size, this._manager, tid);
        }

        public void Add(Tuple t)
        {
            // A collection without an identifier accepts any tuple.
            if (this.Identifier != null)
            {
                if (t.Identifier == null)
                {
                    throw new Exception("Cannot add a tuple which does not belong to this collection.");
                }
                // Requiring the dot keeps "orders2" out of a collection named "orders" while
                // letting "orders.x" in.
                if (t.Identifier != this.Identifier && !t.Identifier.StartsWith(this.Identifier + "."))
                {
                    throw new Exception("Cannot add a tuple which does not belong to this collection.");
                }
                
            }
            this.List.Add(t);
        }
        /// <summary>
        /// 用items创建tuple并添加。
        /// </summary>
        public void Add(params object[] items)
        {
            // The new tuple carries the collection's identifier, so the check in Add always
            // accepts it.
            Tuple t = CreateTuple(items.Length, null);
            t.InitData(items);
            Add(t);
        }
        public Tuple Find(Object value, int index)
        {
            foreach (Tuple t in this.List)
            {
                // A null item matches only a null value; other items are compared with Equals on
                // the stored item.
                if (t[index] != null)
                {
                    if (t[index].Equals(value))
                    {
                        return t;
                    }
                }
                else
                {
                    if (value == null)
                    {
                        return t;
                    }
                }
            }
            return null;
        }

        public Tuple Find(object value, string key)
        {
            // Relies on the manager given to the constructor to map this collection's identifier
            // and the item name to a position.
            int index = _manager.GetItemIndex(Identifier, key);
            return Find(value, index);
        }


        public void Remove(Tuple t)
        {
            this.List.Remove(t);
        }

        public void Remove(int idx)
        {
            this.List.RemoveAt(idx);
        }

        private ITupleManager _manager = null;
        private string _identifier = null;
    }
}
