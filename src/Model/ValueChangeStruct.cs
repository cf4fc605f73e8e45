/*
 * A date/value pair that compares by date alone.
 */
using System;
using System.Collections.Generic;

namespace SymeRex.Model
{
    public struct ValueChangeStruct : IComparer<ValueChangeStruct>
    {
        public ValueChangeStruct(double date, double value)
            : this()
        {
            Date = date;
            Value = value;
        }
        public double Date { get;  set; }

        public double Value { get;  set; }

        public int CompareTo(ValueChangeStruct value2)
        {
            return this.Compare(this, value2);
        }

        /// <summary>
        /// Value is ignored, so equal dates compare as 0. Compare does not use this instance, so
        /// any instance, even a default one, can serve as the comparer for sorting.
        /// </summary>
        public int Compare(ValueChangeStruct x, ValueChangeStruct y)
        {
            return x.Date.CompareTo(y.Date);
        }
    }
}
