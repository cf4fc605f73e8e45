/*
 * Carries a double's previous and new value for change events, such as the viewport's
 * CenterChanged event.
 */
using System;

namespace SymeRex.ViewModel
{
   public class DoubleValueChangedEventArgs : EventArgs
    {
       public DoubleValueChangedEventArgs(double oldValue, double newValue)
       {
           OldValue = oldValue;
           NewValue = newValue;

       }

       public double OldValue { get; set; }
       public double NewValue { get; set; }

    }
}
