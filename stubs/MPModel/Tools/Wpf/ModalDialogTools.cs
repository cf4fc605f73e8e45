// Stand-in for MPModel.Tools.Wpf.ModalDialogTools of the host's MPModel library: shows a dialog
// modally on the UI thread and returns when it is closed. A Window is shown as it is; any other
// content (e.g. a Grid) is shown in a plain Window. A CloseModalDialogMessage closes the dialog.
using System.Windows;
using GalaSoft.MvvmLight.Messaging;
using MPModel.Messages;

namespace MPModel.Tools.Wpf
{
    public static class ModalDialogTools
    {
        public static bool? ShowModal(object dialog)
        {
            return CrossThreadUtility.InvokeAction(() =>
            {
                var window = dialog as Window ?? new Window
                {
                    Content = dialog,
                    SizeToContent = SizeToContent.WidthAndHeight,
                    WindowStartupLocation = WindowStartupLocation.CenterScreen
                };

                Messenger.Default.Register<CloseModalDialogMessage>(window, message => window.Close(), true);
                try
                {
                    return window.ShowDialog();
                }
                finally
                {
                    Messenger.Default.Unregister<CloseModalDialogMessage>(window);
                }
            });
        }
    }
}
