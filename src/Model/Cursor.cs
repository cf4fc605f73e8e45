/*
 * Holds one shown value and raises ShownValueChanged on every assignment, even when the new value
 * equals the old one.
 */
using System;

namespace SymeRex.Model
{
    public class Cursor
    {
        #region Events

        public event EventHandler ShownValueChanged;

        #endregion

        #region Properties & fields - Non-Public

        private double _shownValue;

        #endregion

        #region Properties & fields - Public

        public double ShownValue
        {
            get { return _shownValue; }
            set
            {
                _shownValue = value;
                // The null check skips raising the event when nothing is subscribed, and the event
                // args are passed as null.
                if (ShownValueChanged != null)
                    ShownValueChanged(this, null);
            }
        }

        #endregion
    }
}
