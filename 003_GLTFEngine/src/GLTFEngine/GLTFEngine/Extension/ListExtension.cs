using System.Collections.Generic;
using System.Linq;

namespace GLTFEngine.Extension
{
    public static class ListExtension
    {
        /// <summary>
        /// Compares two lists item by item; two missing lists are equal.
        /// </summary>
        public static bool CompareLists<T>(this List<T> list, List<T> otherList)
        {
            if (list == null || otherList == null)
            {
                return list == null && otherList == null;
            }

            return list.SequenceEqual(otherList);
        }
    }
}
