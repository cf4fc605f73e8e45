// Stand-in for Ookii.Dialogs.Wpf.VistaOpenFileDialog of the outside Ookii.Dialogs.Wpf library:
// shown as the framework's Microsoft.Win32.OpenFileDialog.
using Microsoft.Win32;

namespace Ookii.Dialogs.Wpf
{
    public class VistaOpenFileDialog : VistaFileDialog
    {
        protected override FileDialog CreateDialog()
        {
            return new OpenFileDialog();
        }
    }
}
