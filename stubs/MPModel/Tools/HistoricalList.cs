// Stand-in for MPModel.Tools.HistoricalList of the host's MPModel library: a list of recent items,
// newest first, holding at most Capacity items.
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace MPModel.Tools
{
    public class HistoricalList<T> : Collection<T>
    {
        /// <summary>Capacity of a list built without one.</summary>
        public const int DefaultCapacity = 10;

        public HistoricalList()
            : this(DefaultCapacity)
        {
        }

        public HistoricalList(int capacity)
        {
            Capacity = capacity;
        }

        public int Capacity { get; private set; }

        /// <summary>
        /// A list holding the given items in their order (newest first), cut to the capacity.
        /// </summary>
        public static HistoricalList<string> CreateHistoricalList(StringCollection items, int capacity)
        {
            var list = new HistoricalList<string>(capacity);
            foreach (var item in items)
            {
                if (list.Count == capacity)
                {
                    break;
                }
                if (item != null && !list.Contains(item))
                {
                    list.Add(item);
                }
            }
            return list;
        }

        /// <summary>
        /// Puts the item first (moving it if already present) and drops the oldest items beyond
        /// the capacity. A null item is not recorded.
        /// </summary>
        public void AddRecentItem(T item)
        {
            if (item == null)
            {
                return;
            }
            Remove(item);
            Insert(0, item);
            while (Count > Capacity)
            {
                RemoveAt(Count - 1);
            }
        }
    }
}
