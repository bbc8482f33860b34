using System.Collections.Generic;
using System.Linq;

namespace GLTFEngine.Extension
{
    public static class ListExtension
    {
        /// <summary>
        /// Compares two lists or arrays item by item; two missing ones are equal, a missing one differs from any other.
        /// </summary>
        public static bool CompareLists<T>(this IEnumerable<T> list, IEnumerable<T> otherList)
        {
            if (list == null || otherList == null)
            {
                return list == null && otherList == null;
            }

            return list.SequenceEqual(otherList);
        }
    }
}
