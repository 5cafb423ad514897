using System.Collections.Generic;

namespace Meldatec.McuFusion.Common.Utils
{
    /// <summary>
    /// Provides helper methods for generic collections.
    /// </summary>
    public static class CollectionHelper
    {
        /// <summary>
        /// Returns an array that represents content of the specified collection.
        /// </summary>
        /// <typeparam name="T">A type of a collection item.</typeparam>
        /// <param name="collection">A collection containing items to be stored in the array.</param>
        /// <returns></returns>
        public static T[] ToArray<T>(ICollection<T> collection)
        {
            // A null collection gives null rather than an empty array.
            if (collection == null)
                return null;

            // An array is returned as is, not copied, so writing to the result also changes the
            // caller's array.
            if (collection is T[])
            {
                return collection as T[];
            }
            else
            {
                T[] array = new T[collection.Count];
                int n = 0;
                foreach (T item in collection)
                    array[n++] = item;
                return array;
            }
        }
    }
}
