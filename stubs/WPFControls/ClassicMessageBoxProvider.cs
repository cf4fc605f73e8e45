// Stand-in for WPFControls.ClassicMessageBoxProvider of the outside WPFControls library: shows the
// message in the framework's MessageBox with an error icon.
using System.Windows;

namespace WPFControls
{
    public class ClassicMessageBoxProvider : IMessageBoxProvider
    {
        public void ShowErrorMessageBox(string message)
        {
            MessageBox.Show(message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
}
