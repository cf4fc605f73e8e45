/*
 * Holds the display settings of one grid column: a name, a visibility flag, a size and an order.
 * Visibility, Size and Order raise PropertyChanged only when their value really changes. A change
 * of Visibility also raises the plain VisibilityChanged event, which a model that owns several
 * columns can subscribe to.
 */
using System;
using GalaSoft.MvvmLight;

namespace SymeRex.Model
{
    [Serializable]
    public class DetailColumn : ViewModelBase
    {
        bool _visibility;
        double _size;
        int _order;

        public DetailColumn()
        {

        }

        public DetailColumn(string name, bool visibility, double size, int order)
        {
            Name = name;

            Visibility = visibility;
            Size = size;
            Order = order;
        }

        #region INotifyPropertyChange
        /// <summary>
        /// Name raises no PropertyChanged when it is assigned.
        /// </summary>
        public string Name { get; set; }
        public bool Visibility
        {
            get
            {
                return _visibility;
            }
            set
            {
                // Equal values return early, so assigning the current value raises neither
                // PropertyChanged nor VisibilityChanged.
                if (value == _visibility)
                {
                    return;
                }

                _visibility = value;
                RaisePropertyChanged("Visibility");
                // VisibilityChanged is raised after PropertyChanged.
                OnVisibilityChanged();
            }
        }


        public double Size
        {

            get
            {
                return _size;
            }
            set
            {
                if (_size == value)
                {
                    return;
                }

                _size = value;
                RaisePropertyChanged("Size");
            }
        }

        public int Order
        {
            get
            {
                return _order;
            }
            set
            {
                if (_order == value)
                {
                    return;
                }

                _order = value;
                RaisePropertyChanged("Order");
            }
        }
        #endregion

        public event EventHandler VisibilityChanged;

        protected virtual void OnVisibilityChanged()
        {
            // The delegate is read once, so the null check and the call use the same value.
            EventHandler handler = VisibilityChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }


    }
}
