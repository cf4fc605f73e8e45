/*
 * Mouse wheel event arguments extended with a settable Parent element, passed in alongside the
 * device, timestamp and wheel delta.
 */
using System.Windows;
using System.Windows.Input;

namespace SymeRex.Utils
{
    public class ViewportMouseWheelEventArgs : MouseWheelEventArgs
    {
        public UIElement Parent { get; set; }

        public ViewportMouseWheelEventArgs(UIElement parent, MouseDevice mouse, int timestamp, int delta)
            : base (mouse, timestamp, delta)
        {
            Parent = parent;
        }
    }
}
