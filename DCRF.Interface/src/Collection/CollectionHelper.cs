/*
 * Copies a params array of T, in order, into a new List<T>.
 */
using System.Collections.Generic;

namespace DCRF.Interface.Collection
{
    public class CollectionHelper<T>
    {
        public static List<T> BuildList(params T[] items)
        {
            List<T> list = new List<T>();
            for (int i = 0; i < items.Length; i++)
            {
                list.Add(items[i]);
            }
            return list;
        }
    }
}
