/*
 * Hosts the viewer's docking layout and works with a MainViewModel taken from DataContext. Layouts
 * are stored as XML files. On first run the constructor saves the layout built in markup as a
 * default file. LoadLayout restores the user file or that default, and SaveLayout writes the
 * layout back together with the detail grid columns. Messenger messages drive the floating detail
 * panes: a request opens one, a data reset closes them all, and detailsView tracks the open ones.
 * The rest handles the scroll arrows, focus, a PNG screen capture, viewport centering and pane
 * width.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Alphaleonis.Win32.Filesystem;
using GalaSoft.MvvmLight.Messaging;
using MPModel.Resources;
using MPModel.Tools;
using MPModel.Tools.Wpf;
using SymeRex.Controls;
using SymeRex.Controls.TraceViews;
using SymeRex.Messages;
using SymeRex.ViewModel;
using Ookii.Dialogs.Wpf;
using Xceed.Wpf.AvalonDock;
using Xceed.Wpf.AvalonDock.Layout;
using Xceed.Wpf.AvalonDock.Layout.Serialization;
using File = Alphaleonis.Win32.Filesystem.File;
using Path = Alphaleonis.Win32.Filesystem.Path;

namespace SymeRex
{
    public partial class ViewerPluginView : IDisposable
    {
        /// <summary>
        /// Set by the first load that applies column settings, so Resetconfig is subscribed to
        /// ResetConfig only once however often LoadLayout runs.
        /// </summary>
        private bool _firstLoadOk;
        /// <summary>
        /// Holds the layout captured from markup, and is the fallback when the user layout is
        /// missing, unreadable or reset.
        /// </summary>
        private readonly string _defaultLayoutConfig = Path.Combine(CPersistentContext.DocPanelsDirectory,
                                                                    "ViewerDefault.config");
        /// <summary>
        /// User layout file, written by SaveLayout with no argument and deleted by ResetLayout.
        /// </summary>
        private string _layoutConfig = Path.Combine(CPersistentContext.DocPanelsDirectory, "Viewer.config");
        /// <summary>
        /// Floating detail panes now open; each pane's Closing handler removes its entry.
        /// </summary>
        private readonly List<LayoutAnchorable> detailsView = new List<LayoutAnchorable>();
        /// <summary>
        /// The IsColorVisible value last seen, so the size handler resizes the pane only once per
        /// change.
        /// </summary>
        private bool _isColorVisible;


        public ViewerPluginView(ResourceDictionary dictionary, RoutedEventHandler onloaded)
        {
            // The locator resource is added by hand only in design mode when the base directory
            // path contains Blend 4.
            if (DesignerProperties.GetIsInDesignMode(this) && AppDomain.CurrentDomain.BaseDirectory.Contains("Blend 4"))
            {
                Resources.Add("Locator", ViewModelLocator.Instance);
            }
            InitializeComponent();
            // These docks are set to auto-hide before the default layout is captured below, so the
            // saved default records them hidden.
            TraceInfodock.ToggleAutoHide();
            Errordock.ToggleAutoHide();
            Statistiquedock.ToggleAutoHide();
            if (dictionary != null)
            {
                Resources.MergedDictionaries.Add(dictionary);
            }
            if (onloaded != null)
            {
                Loaded += onloaded;
            }
            // si le schema par defaut n'a pas été generé
            if (!File.Exists(_defaultLayoutConfig))
            {
                // On first run CreateAndLoadLayout creates the default file, serializes the
                // current layout into it and loads it back.
                CreateAndLoadLayout(_defaultLayoutConfig);
            }
            // Both handlers stay registered until Dispose unregisters them.
            Messenger.Default.Register<DataResetMessage>(this, DataReset);
            Messenger.Default.Register<DetailViewRequestedMessage>(this, DetailViewrequested);
        }

        public void OnExit()
        {
        }

        private void Resetconfig(object o, EventArgs e)
        {
            var viewmodel = DataContext as MainViewModel;
            // Columns are reapplied only when the default configuration has at least one size
            // entry; an empty list leaves the grid unchanged.
            if (viewmodel != null && viewmodel.Configuration.DefaultConfigurations.SizeColumnList.Count>0)
            {
                ViewerDetailGrid.DetailGridColumns.Model = viewmodel.Configuration.DefaultConfigurations.DetailGridColumns;
            }
        }

        public void LoadLayout(string file = null, bool isReset = false)
        {
            if (string.IsNullOrWhiteSpace(file))
            {
                // With a blank path, the user layout is used if it exists; otherwise the default
                // is used.
                file = File.Exists(_layoutConfig) ? _layoutConfig : _defaultLayoutConfig;
            }
            // A reset skips the column settings and reloads only the dock layout.
            if (!isReset)
            {
                var viewmodel = DataContext as MainViewModel;
                if (viewmodel != null && viewmodel.Configuration.DefaultConfigurations.SizeColumnList.Count > 0)
                {
                    if (!_firstLoadOk)
                    {
                        viewmodel.Configuration.ResetConfig += Resetconfig;
                        _firstLoadOk = true;
                    }
                    var cfg = new DetailGridColumnsViewModel
                                       {
                                           Model = viewmodel.Configuration.DefaultConfigurations.DetailGridColumns
                                       };
                    ViewerDetailGrid.UpdateDetailGridColumns(cfg);
                }
            }

            // The dock manager stays hidden while its panes are rebuilt, and is shown again
            // whether the load succeeded or fell back.
            dockManager.Visibility = Visibility.Hidden;
            var serializer = new XmlLayoutSerializer(dockManager);
            if (File.Exists(file))
            {
                var ok = true;
                try
                {
                    // Forward slashes are turned into the platform separator before the file is
                    // opened.
                    using (var Sr = File.Open(file.Replace('/', Path.DirectorySeparatorChar), FileMode.Open))
                    {
                        using (var sw = new StreamReader(Sr))
                            serializer.Deserialize(sw);
                    }
                }
                catch (Exception)
                {
                    ok = false;
                }
                // Any read or deserialization failure overwrites this file with the current layout
                // and loads the default instead.
                if (!ok)
                    CreateAndLoadLayout(file);
            }
            else
            {
                CreateAndLoadLayout(file);
            }
            dockManager.Visibility = Visibility.Visible;
            var data = LayoutRoot.DataContext as MainViewModel;
            // Caches the colour flag so that a later width change acts only if the flag has
            // changed since this load.
            if (data != null && data.ProtocolListData != null) _isColorVisible = data.ProtocolListData.IsColorVisible;
        }

        /// <summary>
        /// Deletes file and rewrites it from the dock manager's current layout, then loads the
        /// default. If the default is missing it is first created empty; when file is the default
        /// itself, that empty file is then replaced by the serialized layout.
        /// </summary>
        private void CreateAndLoadLayout(string file)
        {
            if (File.Exists(file))
            {
                File.Delete(file);
            }
            if (!File.Exists(_defaultLayoutConfig))
            {
                // The using closes the new file's handle right away, so SaveLayout can reopen it.
                using (File.Create(_defaultLayoutConfig))
                {
                }
            }
            SaveLayout(file);
            LoadLayout(_defaultLayoutConfig);
        }

        public void SaveLayout(string file = "")
        {
            try
            {
                var serializer = new XmlLayoutSerializer(dockManager);
                // A null or empty argument saves to the user layout file.
                var tmp = (!String.IsNullOrEmpty(file) ? (file) : _layoutConfig);
                // FileMode.Create truncates an existing file, so the whole layout is rewritten.
                using (
                    var Sw = File.Open(tmp.Replace('/', Path.DirectorySeparatorChar),
                                       FileMode.Create))
                {
                    using (var sw = new StreamWriter(Sw))
                        serializer.Serialize(sw);
                }
            }
            catch (Exception e)
            {
                // Write failures are logged and not rethrown; the column settings below are still
                // saved.
                CFileTools.TraceError(e);
            }
            var viewmodel = DataContext as MainViewModel;
            if (viewmodel != null)
            {
                viewmodel.Configuration.WriteDetailGridColumns(viewmodel.Configuration.DefaultConfigurations.DetailGridColumns);
            }

        }

        public void ResetLayout()
        {
            File.Delete(_layoutConfig);
            // Deleting the user file first makes blank-path loads fall back to the default, and
            // isReset keeps the current columns.
            LoadLayout(_defaultLayoutConfig, true);
            InvalidateVisual();
        }

        private void DataReset(DataResetMessage msg)
        {
            // The size is forwarded only once the band has a nonzero laid-out width.
            if (MainBand.RenderSize.Width > 0)
                Messenger.Default.Send(new WindowSizeChangedMessage(MainBand.RenderSize));

            // Close raises Closing, which removes the item from detailsView, so a copy is walked.
            foreach (var d in detailsView.ToList())
                d.Close();
            detailsView.Clear();
        }

        /// <summary>
        /// Opens a floating 400 by 400 pane titled after the selected entry; for example, a
        /// selection titled Frame gives "Frame detail".
        /// </summary>
        private void DetailViewrequested(DetailViewRequestedMessage msg)
        {
            var Event = msg.Content;
            var vmodel = new DetailViewModel(Event);
            var view = new DetailView { DataContext = vmodel };
            var anchor = new LayoutAnchorable();
            var selected = Event.Find(d => d.Selected);
            // With no selected entry no pane appears, and the view model and view built above are
            // dropped.
            if (selected == null) return;
            anchor.Title = selected.Title + " detail";
            anchor.CanClose = true;
            anchor.Content = view;
            anchor.FloatingWidth = 400;
            anchor.FloatingHeight = 400;
            anchor.AddToLayout(dockManager, AnchorableShowStrategy.Most);
            anchor.Float();
            // The Closing handler keeps detailsView in line with the panes that are actually open.
            anchor.Closing += l_layoutAnchorable_Closed;
            detailsView.Add(anchor);
        }

        private void l_layoutAnchorable_Closed(object sender, EventArgs e)
        {
            detailsView.Remove((sender as LayoutAnchorable));
        }

        #region Scrollbar Buttons
        private void RightRepeatButton_Click(object sender, RoutedEventArgs e)
        {
            // Each click moves 10 units, and ScrollViewer clamps offsets past either end.
            scrollviewer.ScrollToHorizontalOffset(scrollviewer.HorizontalOffset + 10);
        }

        private void LeftRepeatButton_Click(object sender, RoutedEventArgs e)
        {
            scrollviewer.ScrollToHorizontalOffset(scrollviewer.HorizontalOffset - 10);
        }


        private void scrollviewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Each arrow is hidden when there is nothing left to scroll its way. Hidden keeps the
            // button's space, so the content does not shift.
            LeftRepeatButton.Visibility = scrollviewer.HorizontalOffset > 0 ? Visibility.Visible : Visibility.Hidden;
            RightRepeatButton.Visibility = scrollviewer.HorizontalOffset < scrollviewer.ScrollableWidth
                                               ? Visibility.Visible
                                               : Visibility.Hidden;
        }
        #endregion

        public void RefreshDocks()
        {
            // Each docked container is given LayoutRoot's data context directly, so all panels
            // bind to the same view model.
            BorderContainer.DataContext = LayoutRoot.DataContext;
            protocolListContainer.DataContext = LayoutRoot.DataContext;
            detailGridContainer.DataContext = LayoutRoot.DataContext;
            detailViewContainer.DataContext = LayoutRoot.DataContext;
            statistiquesViewContainer.DataContext = LayoutRoot.DataContext;
            TraceInfoContainer.DataContext = LayoutRoot.DataContext;
            ErrorContainer.DataContext = LayoutRoot.DataContext;
        }

        public void ForceFocus()
        {
            Focusable = true;
            Focus();
            FocusManager.SetFocusedElement(this, this);
            FocusManager.SetIsFocusScope(this, true);
            Keyboard.Focus(this);
        }

        #region Screenshot

        /// <summary>
        /// GDI and user32 imports that Screenshot_Click uses to copy a screen region into a bitmap.
        /// </summary>
        [DllImport("gdi32.dll")]
        private static extern bool BitBlt(IntPtr hdcDest, int xDest, int yDest, int wDest,
            int hDest, IntPtr hdcSource, int xSrc, int ySrc, CopyPixelOperation rop);
        [DllImport("user32.dll")]
        private static extern bool ReleaseDC(IntPtr hWnd, IntPtr hDc);
        [DllImport("gdi32.dll")]
        private static extern IntPtr DeleteDC(IntPtr hDc);
        [DllImport("gdi32.dll")]
        private static extern IntPtr DeleteObject(IntPtr hDc);
        [DllImport("gdi32.dll")]
        private static extern IntPtr CreateCompatibleBitmap(IntPtr hdc, int nWidth, int nHeight);
        [DllImport("gdi32.dll")]
        private static extern IntPtr CreateCompatibleDC(IntPtr hdc);
        [DllImport("gdi32.dll")]
        private static extern IntPtr SelectObject(IntPtr hdc, IntPtr bmp);
        [DllImport("user32.dll")]
        public static extern IntPtr GetWindowDC(IntPtr ptr);

        [DllImport("user32.dll")]
        public static extern IntPtr GetDesktopWindow();

        private void Screenshot_Click(object sender, RoutedEventArgs e)
        {
            // recupere l'absolute position
            var data = MainBand.TranslatePoint(new System.Windows.Point(0, 0), null);
            // soustrait les 52 pixels du BandHeader
            data = Application.Current.MainWindow.PointToScreen(data);
            var xpos = data.X;
            var ypos = data.Y - 52;
            var width = BorderContainer.ActualWidth;
            var height = BorderContainer.ActualHeight;
            // Convert.ToInt32 rounds halves to even, so 10.5 becomes 10 and 11.5 becomes 12.
            int iXpos = Convert.ToInt32(xpos);
            int iYpos = Convert.ToInt32(ypos);
            int iWidth = Convert.ToInt32(width);
            int iHeight = Convert.ToInt32(height);
            // The copy reads the desktop's device context, so anything on screen over the region,
            // including other windows, appears in the image.
            var hDesk = GetDesktopWindow();
            var hSrce = GetWindowDC(hDesk);
            // create a device context we can copy to
            var hDest = CreateCompatibleDC(hSrce);
            // create a bitmap we can copy it to
            var hBmp = CreateCompatibleBitmap(hSrce, iWidth, iHeight);
            // select the bitmap object
            var hOldBmp = SelectObject(hDest, hBmp);
            // bitblt over
            var b = BitBlt(hDest, 0, 0, iWidth, iHeight, hSrce, iXpos, iYpos, CopyPixelOperation.SourceCopy);
            // FromHbitmap makes a GDI+ copy, which is why hBmp can be deleted right after.
            var bm = System.Drawing.Image.FromHbitmap(hBmp);
            // restore selection
            SelectObject(hDest, hOldBmp);
            // clean up
            DeleteObject(hBmp);
            // The memory DC is deleted only after its original bitmap has been selected back. The
            // desktop DC came from GetWindowDC, so it is released rather than deleted.
            DeleteDC(hDest);
            ReleaseDC(hDesk, hSrce);

            try
            {
                // On ouvre une boite de dialog pour sauvegarder le fichier
                var sfDialog = new VistaSaveFileDialog { DefaultExt = "png", Filter = "Png Files|*.png" };
                var result = sfDialog.ShowDialog();

                // If the dialog is cancelled nothing is saved, but the finally block still
                // disposes the bitmap.
                if (result == true)
                {
                    bm.Save(sfDialog.FileName, System.Drawing.Imaging.ImageFormat.Png);
                    MessageBoxTools.ShowModal("File saved as " + sfDialog.FileName);
                }
            }
            finally
            {
                // on libere le bitmap
                bm.Dispose();
            }
        }

        #endregion
        private void ViewportCenter_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Bad input, or a DataContext that is not a MainViewModel, is swallowed silently.
                try
                {
                    var data = ViewportCenter.Text;
                    // Every "ns" is removed and the rest is parsed in French culture, where the
                    // comma is the decimal separator: "12,5ns" gives 12.5.
                    data = data.Replace("ns", "");
                    ((MainViewModel)DataContext).ViewportData.CenterViewportTo(Convert.ToDouble(data, CultureInfo.GetCultureInfo("fr-FR")));
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Unsubscribes from ResetConfig and the messenger, so neither calls into a discarded view.
        /// </summary>
        public void Dispose()
        {
            var data = DataContext as MainViewModel;
            if (data != null)
            {
                data.Configuration.ResetConfig -= Resetconfig;
            }
            Messenger.Default.Unregister<DataResetMessage>(this, DataReset);
            Messenger.Default.Unregister<DetailViewRequestedMessage>(this, DetailViewrequested);
        }

        /// <summary>
        /// Acts only on a width change to a positive width when IsColorVisible differs from the
        /// cached value. For example, cached false and now true resizes once; caching true then
        /// stops further resizing.
        /// </summary>
        private void FrameworkElement_OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            var viewmodel = LayoutRoot.DataContext as MainViewModel;
            if (viewmodel != null)
                if (e.WidthChanged)
                {
                    var size = e.NewSize;
                    if (size.Width > 0)
                        if (viewmodel.ProtocolListData != null && _isColorVisible != viewmodel.ProtocolListData.IsColorVisible)
                        {
                            // The first LayoutAnchorablePane found takes the new width; if there
                            // is none, the flag is still cached.
                            var protocolPane = dockManager.Layout.Descendents().OfType<LayoutAnchorablePane>().FirstOrDefault();
                            if (protocolPane != null)
                            {
                                protocolPane.DockWidth = new GridLength(e.NewSize.Width);
                            }
                            _isColorVisible = viewmodel.ProtocolListData.IsColorVisible;
                        }
                }
        }
    }
}
