// Stand-in for Ookii.Dialogs.Wpf.VistaFileDialog of the outside Ookii.Dialogs.Wpf library: the
// settings of a file dialog, handed on to the framework's Microsoft.Win32 dialog when shown, with
// the chosen file and filter read back.
using Microsoft.Win32;

namespace Ookii.Dialogs.Wpf
{
    public abstract class VistaFileDialog
    {
        protected VistaFileDialog()
        {
            FileName = string.Empty;
            Filter = string.Empty;
            DefaultExt = string.Empty;
            FilterIndex = 1;
            // As the Microsoft.Win32 dialogs: a name typed without an extension gets DefaultExt.
            AddExtension = true;
        }

        public string InitialDirectory { get; set; }

        public string FileName { get; set; }

        public bool AddExtension { get; set; }

        public string Filter { get; set; }

        public string DefaultExt { get; set; }

        /// <summary>One-based index of the filter chosen.</summary>
        public int FilterIndex { get; set; }

        public string Title { get; set; }

        protected abstract FileDialog CreateDialog();

        public bool? ShowDialog()
        {
            var dialog = CreateDialog();
            dialog.InitialDirectory = InitialDirectory ?? string.Empty;
            dialog.FileName = FileName ?? string.Empty;
            dialog.AddExtension = AddExtension;
            dialog.Filter = Filter ?? string.Empty;
            dialog.DefaultExt = DefaultExt ?? string.Empty;
            dialog.FilterIndex = FilterIndex;
            if (Title != null)
                dialog.Title = Title;
            var result = dialog.ShowDialog();
            if (result == true)
            {
                FileName = dialog.FileName;
                FilterIndex = dialog.FilterIndex;
            }
            return result;
        }
    }
}
