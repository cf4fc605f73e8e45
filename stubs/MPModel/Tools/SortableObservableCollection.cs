// Stand-in for MPModel.Tools.SortableObservableCollection of the host's MPModel library.
using System;
using System.Collections.ObjectModel;

namespace MPModel.Tools
{
    public class SortableObservableCollection<T> : ObservableCollection<T>
    {
        /// <summary>
        /// Inserts the item after every item that does not sort after it, so a list kept sorted
        /// stays sorted and equal items keep their arrival order.
        /// </summary>
        public void InsertSorted(T item, Comparison<T> comparison)
        {
            int low = 0;
            int high = Count;
            while (low < high)
            {
                int middle = (low + high) / 2;
                if (comparison(this[middle], item) <= 0)
                {
                    low = middle + 1;
                }
                else
                {
                    high = middle;
                }
            }
            Insert(low, item);
        }
    }
}
