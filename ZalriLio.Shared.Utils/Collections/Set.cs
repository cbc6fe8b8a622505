using System.Collections.Generic;

namespace ZalriLio.Shared.Utils.Collections
{
    public class Set<T> : HashSet<T>
    {
        /// <summary>
        /// Returns false, and leaves the set as it was, when the item is already there.
        /// </summary>
        public bool AddIfNotExists(T item)
        {
            return Add(item);
        }
    }
}
