/*
 * The two sequence helpers the program calls on device lists and other
 * collections (ToArrayList for the ArrayList-based device APIs, ForEach as on List<T>).
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Britetec.VidosLite.ConfigManager
{
    public static class EnumerableExtensions
    {
        public static ArrayList ToArrayList<T>(this IEnumerable<T> items)
        {
            ArrayList list = new ArrayList();
            if (items != null)
                foreach (T item in items)
                    list.Add(item);
            return list;
        }

        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (T item in items)
                action(item);
        }
    }
}
