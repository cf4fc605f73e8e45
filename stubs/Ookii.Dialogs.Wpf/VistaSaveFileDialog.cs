// Stand-in for Ookii.Dialogs.Wpf.VistaSaveFileDialog of the outside Ookii.Dialogs.Wpf library:
// shown as the framework's Microsoft.Win32.SaveFileDialog.
using Microsoft.Win32;

namespace Ookii.Dialogs.Wpf
{
    public class VistaSaveFileDialog : VistaFileDialog
    {
        protected override FileDialog CreateDialog()
        {
            return new SaveFileDialog();
        }
    }
}
