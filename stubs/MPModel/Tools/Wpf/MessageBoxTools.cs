// Stand-in for MPModel.Tools.Wpf.MessageBoxTools of the host's MPModel library: a modal
// System.Windows.MessageBox shown on the UI thread.
using System.Windows;
using MPModel.Enums;

namespace MPModel.Tools.Wpf
{
    public static class MessageBoxTools
    {
        /// <summary>Ok is the only button choice (EModalMessageBoxButton).</summary>
        public static void ShowModal(string message, string caption = "", EModalMessageBoxButton button = EModalMessageBoxButton.Ok,
            MessageBoxImage image = MessageBoxImage.None)
        {
            CrossThreadUtility.InvokeAction(() => MessageBox.Show(message, caption, MessageBoxButton.OK, image));
        }
    }
}
