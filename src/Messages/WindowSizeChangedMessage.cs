using System.Windows;
using GalaSoft.MvvmLight.Messaging;

namespace SymeRex.Messages
{
    /// <summary>
    /// Content is the new render size of the timeline band.
    /// </summary>
    public class WindowSizeChangedMessage : GenericMessage<Size>
    {
        public WindowSizeChangedMessage(Size size)
            : base(size)
        {
        }
    }
}
