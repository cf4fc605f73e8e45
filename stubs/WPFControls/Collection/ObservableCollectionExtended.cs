// Stand-in for WPFControls.Collection.ObservableCollectionExtended<T> of the outside WPFControls
// library: the framework's ObservableCollection<T>, which the callers use as it is.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace WPFControls.Collection
{
    public class ObservableCollectionExtended<T> : ObservableCollection<T>
    {
        public ObservableCollectionExtended()
        {
        }

        public ObservableCollectionExtended(IEnumerable<T> collection) : base(collection)
        {
        }
    }
}
