// Stand-in for Xceed.Wpf.AvalonDock.DockingManager of the outside docking library: shows a layout
// tree plainly. Panels become grids with splitters, panes become tab controls whose tab headers
// carry auto-hide, float and close buttons, auto-hidden tool windows become buttons of a side bar
// that open them in a popup, and floating contents get windows of their own.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Media;
using Xceed.Wpf.AvalonDock.Layout;

namespace Xceed.Wpf.AvalonDock
{
    /// <summary>
    /// Derives from FrameworkElement with one fixed DockPanel child, while AvalonDock's
    /// DockingManager is a templated Control, so this stub has no Template or other Control
    /// properties to set.
    /// </summary>
    [ContentProperty("Layout")]
    public class DockingManager : FrameworkElement
    {
        private readonly DockPanel _host = new DockPanel();
        private readonly List<ContentControl> _contentHosts = new List<ContentControl>();
        /// <summary>
        /// Floating is a flag on each content in this stub; AvalonDock instead moves floating
        /// contents into floating-window elements of the layout's FloatingWindows collection.
        /// </summary>
        private readonly Dictionary<LayoutContent, Window> _floatingWindows = new Dictionary<LayoutContent, Window>();
        private LayoutRoot _layout;

        public DockingManager()
        {
            AddVisualChild(_host);
            AddLogicalChild(_host);
        }

        /// <summary>
        /// A plain property in this stub, while AvalonDock's Layout is a dependency property, so
        /// binding or styling it does not work here.
        /// </summary>
        public LayoutRoot Layout
        {
            get { return _layout; }
            set
            {
                if (_layout != null)
                    _layout.Manager = null;
                _layout = value;
                if (_layout != null)
                    _layout.Manager = this;
                UpdateLayoutView();
            }
        }

        #region Visual host

        protected override int VisualChildrenCount
        {
            get { return 1; }
        }

        protected override Visual GetVisualChild(int index)
        {
            return _host;
        }

        protected override IEnumerator LogicalChildren
        {
            get { return new object[] { _host }.GetEnumerator(); }
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            _host.Measure(availableSize);
            return _host.DesiredSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            _host.Arrange(new Rect(finalSize));
            return finalSize;
        }

        #endregion

        /// <summary>
        /// Builds the view of the whole layout again; called on every change of the layout tree.
        /// </summary>
        internal void UpdateLayoutView()
        {
            // Releases every content from its former host, so it can be placed again.
            foreach (var contentHost in _contentHosts)
                contentHost.Content = null;
            _contentHosts.Clear();
            _host.Children.Clear();

            var contents = _layout == null
                               ? new List<LayoutContent>()
                               : _layout.Descendents().OfType<LayoutContent>().ToList();
            foreach (var pair in _floatingWindows.ToList())
                if (!contents.Contains(pair.Key) || !IsShownFloating(pair.Key))
                    CloseFloatingWindow(pair.Key);
            if (_layout == null)
                return;

            var autoHidden = contents.OfType<LayoutAnchorable>()
                                     .Where(a => a.IsAutoHidden && !a.IsHidden && !a.IsFloating)
                                     .ToList();
            if (autoHidden.Count > 0)
            {
                var sideBar = new WrapPanel();
                // Every auto-hidden tool window goes to one bar at the bottom in this stub;
                // AvalonDock collapses it to the left, right, top or bottom side nearest where it
                // was docked.
                DockPanel.SetDock(sideBar, Dock.Bottom);
                foreach (var anchorable in autoHidden)
                    AddSideBarButton(sideBar, anchorable);
                _host.Children.Add(sideBar);
            }
            var main = BuildElement(_layout.RootPanel);
            if (main != null)
                _host.Children.Add(main);

            foreach (var content in contents.Where(IsShownFloating))
                if (!_floatingWindows.ContainsKey(content))
                    OpenFloatingWindow(content);
        }

        private static bool IsShownFloating(LayoutContent content)
        {
            var anchorable = content as LayoutAnchorable;
            return content.IsFloating && (anchorable == null || !anchorable.IsHidden);
        }

        private static bool IsShownDocked(LayoutContent content)
        {
            var anchorable = content as LayoutAnchorable;
            return !content.IsFloating && (anchorable == null || (!anchorable.IsHidden && !anchorable.IsAutoHidden));
        }

        #region Panels and panes

        private UIElement BuildElement(LayoutElement element)
        {
            var panel = element as LayoutPanel;
            if (panel != null)
                return BuildPanel(panel);
            var anchorablePane = element as LayoutAnchorablePane;
            if (anchorablePane != null)
                return BuildPane(anchorablePane.Children);
            var documentPane = element as LayoutDocumentPane;
            if (documentPane != null)
                return BuildPane(documentPane.Children);
            return null;
        }

        /// <summary>
        /// A grid with one cell per child that shows something, sized by the child's DockWidth or
        /// DockHeight, and a splitter between cells; a drag writes the new sizes back to the children.
        /// </summary>
        private UIElement BuildPanel(LayoutPanel panel)
        {
            var horizontal = panel.Orientation == Orientation.Horizontal;
            var grid = new Grid();
            var cells = new List<KeyValuePair<LayoutElement, DefinitionBase>>();
            foreach (var child in panel.Children)
            {
                var view = BuildElement(child);
                if (view == null)
                    continue;
                if (cells.Count > 0)
                {
                    // Splitters are the only way to rearrange the layout in this stub; AvalonDock
                    // also lets tabs be dragged to dock them elsewhere.
                    var splitter = new GridSplitter
                                       {
                                           ResizeBehavior = GridResizeBehavior.PreviousAndNext,
                                           ResizeDirection = horizontal ? GridResizeDirection.Columns : GridResizeDirection.Rows,
                                           HorizontalAlignment = HorizontalAlignment.Stretch,
                                           VerticalAlignment = VerticalAlignment.Stretch,
                                           Width = horizontal ? 5 : double.NaN,
                                           Height = horizontal ? double.NaN : 5
                                       };
                    splitter.DragCompleted += (s, e) => StoreSizes(cells, horizontal);
                    PlaceInGrid(grid, splitter, GridLength.Auto, horizontal);
                }
                var definition = PlaceInGrid(grid, view, GetDockSize(child, horizontal), horizontal);
                cells.Add(new KeyValuePair<LayoutElement, DefinitionBase>(child, definition));
            }
            return cells.Count == 0 ? null : grid;
        }

        private static DefinitionBase PlaceInGrid(Grid grid, UIElement view, GridLength size, bool horizontal)
        {
            DefinitionBase definition;
            if (horizontal)
            {
                definition = new ColumnDefinition { Width = size };
                grid.ColumnDefinitions.Add((ColumnDefinition)definition);
                Grid.SetColumn(view, grid.ColumnDefinitions.Count - 1);
            }
            else
            {
                definition = new RowDefinition { Height = size };
                grid.RowDefinitions.Add((RowDefinition)definition);
                Grid.SetRow(view, grid.RowDefinitions.Count - 1);
            }
            grid.Children.Add(view);
            return definition;
        }

        private static GridLength GetDockSize(LayoutElement element, bool horizontal)
        {
            var panel = element as LayoutPanel;
            if (panel != null)
                return horizontal ? panel.DockWidth : panel.DockHeight;
            var anchorablePane = element as LayoutAnchorablePane;
            if (anchorablePane != null)
                return horizontal ? anchorablePane.DockWidth : anchorablePane.DockHeight;
            var documentPane = element as LayoutDocumentPane;
            if (documentPane != null)
                return horizontal ? documentPane.DockWidth : documentPane.DockHeight;
            return new GridLength(1, GridUnitType.Star);
        }

        /// <summary>
        /// Star sizes keep their unit, with the shown size as weight; pixel sizes take the shown size.
        /// </summary>
        private static void StoreSizes(IEnumerable<KeyValuePair<LayoutElement, DefinitionBase>> cells, bool horizontal)
        {
            foreach (var cell in cells)
            {
                var column = cell.Value as ColumnDefinition;
                var row = cell.Value as RowDefinition;
                var old = GetDockSize(cell.Key, horizontal);
                var actual = horizontal ? column.ActualWidth : row.ActualHeight;
                var size = new GridLength(actual, old.IsAbsolute ? GridUnitType.Pixel : GridUnitType.Star);
                SetDockSize(cell.Key, horizontal, size);
            }
        }

        private static void SetDockSize(LayoutElement element, bool horizontal, GridLength size)
        {
            var panel = element as LayoutPanel;
            if (panel != null)
                panel.SetDockSize(horizontal ? size : panel.DockWidth, horizontal ? panel.DockHeight : size);
            var anchorablePane = element as LayoutAnchorablePane;
            if (anchorablePane != null)
                anchorablePane.SetDockSize(horizontal ? size : anchorablePane.DockWidth, horizontal ? anchorablePane.DockHeight : size);
            var documentPane = element as LayoutDocumentPane;
            if (documentPane != null)
                documentPane.SetDockSize(horizontal ? size : documentPane.DockWidth, horizontal ? documentPane.DockHeight : size);
        }

        private UIElement BuildPane(IEnumerable<LayoutContent> children)
        {
            var shown = children.Where(IsShownDocked).ToList();
            if (shown.Count == 0)
                return null;
            var tabs = new TabControl();
            foreach (var content in shown)
                tabs.Items.Add(new TabItem { Header = CreateHeader(content, true), Content = HostContent(content) });
            // The first tab is selected after every rebuild, so each layout change loses the
            // selection; AvalonDock keeps each pane's selected content.
            tabs.SelectedIndex = 0;
            return tabs;
        }

        private ContentControl HostContent(LayoutContent content)
        {
            var contentHost = new ContentControl { Content = content.Content };
            _contentHosts.Add(contentHost);
            return contentHost;
        }

        /// <summary>
        /// Title, then the buttons: for a tool window auto-hide and float (or dock back when it is
        /// floating), and close, which hides a tool window that cannot be closed; for a document a
        /// close button only when it can be closed.
        /// </summary>
        private static UIElement CreateHeader(LayoutContent content, bool withFloat)
        {
            var header = new StackPanel { Orientation = Orientation.Horizontal };
            header.Children.Add(new TextBlock { Text = content.Title, VerticalAlignment = VerticalAlignment.Center });
            var anchorable = content as LayoutAnchorable;
            if (anchorable != null)
            {
                if (!anchorable.IsFloating)
                    header.Children.Add(CreateHeaderButton(anchorable.IsAutoHidden ? "Dock" : "Auto hide", anchorable.ToggleAutoHide));
                if (withFloat)
                    header.Children.Add(CreateHeaderButton(anchorable.IsFloating ? "Dock" : "Float", () =>
                                                                                                 {
                                                                                                     if (anchorable.IsFloating)
                                                                                                         anchorable.Dock();
                                                                                                     else
                                                                                                         anchorable.Float();
                                                                                                 }));
                header.Children.Add(CreateHeaderButton("Close", () => CloseOrHide(content)));
            }
            else if (content.CanClose)
            {
                header.Children.Add(CreateHeaderButton("Close", content.Close));
            }
            return header;
        }

        private static Button CreateHeaderButton(string text, System.Action action)
        {
            var button = new Button { Content = text, Margin = new Thickness(4, 0, 0, 0), Padding = new Thickness(2, 0, 2, 0), FontSize = 9 };
            button.Click += (s, e) => action();
            return button;
        }

        private static void CloseOrHide(LayoutContent content)
        {
            var anchorable = content as LayoutAnchorable;
            if (anchorable != null && !anchorable.CanClose)
                anchorable.Hide();
            else
                content.Close();
        }

        #endregion

        #region Side bar and floating windows

        private void AddSideBarButton(Panel sideBar, LayoutAnchorable anchorable)
        {
            var button = new Button { Content = anchorable.Title, Margin = new Thickness(2), Padding = new Thickness(4, 0, 4, 0) };
            var body = new DockPanel { Background = SystemColors.WindowBrush };
            var header = CreateHeader(anchorable, false);
            DockPanel.SetDock(header, Dock.Top);
            body.Children.Add(header);
            body.Children.Add(HostContent(anchorable));
            // The popup is sized by FloatingWidth and FloatingHeight in this stub; AvalonDock
            // sizes an auto-hidden window by AutoHideWidth and AutoHideHeight instead.
            var popup = new Popup
                            {
                                Child = new Border { BorderBrush = SystemColors.ActiveBorderBrush, BorderThickness = new Thickness(1), Child = body },
                                PlacementTarget = button,
                                Placement = PlacementMode.Top,
                                StaysOpen = false,
                                Width = anchorable.FloatingWidth > 0 ? anchorable.FloatingWidth : 400,
                                Height = anchorable.FloatingHeight > 0 ? anchorable.FloatingHeight : 300
                            };
            button.Click += (s, e) => popup.IsOpen = true;
            sideBar.Children.Add(button);
            sideBar.Children.Add(popup);
        }

        /// <summary>
        /// Opens the window of a floating content at its floating place and size, and keeps them up
        /// to date; closing the window closes the content (or hides a tool window that cannot be
        /// closed).
        /// </summary>
        private void OpenFloatingWindow(LayoutContent content)
        {
            var body = new DockPanel();
            var header = CreateHeader(content, true);
            DockPanel.SetDock(header, Dock.Top);
            body.Children.Add(header);
            body.Children.Add(new ContentControl { Content = content.Content });
            var window = new Window
                             {
                                 Title = content.Title,
                                 Content = body,
                                 Width = content.FloatingWidth > 0 ? content.FloatingWidth : 300,
                                 Height = content.FloatingHeight > 0 ? content.FloatingHeight : 300,
                                 ShowInTaskbar = false,
                                 DataContext = DataContext
                             };
            if (!double.IsNaN(content.FloatingLeft) && !double.IsNaN(content.FloatingTop))
            {
                window.WindowStartupLocation = WindowStartupLocation.Manual;
                window.Left = content.FloatingLeft;
                window.Top = content.FloatingTop;
            }
            else
            {
                window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            var owner = Window.GetWindow(this);
            if (owner != null && owner.IsLoaded)
                window.Owner = owner;
            window.LocationChanged += (s, e) =>
                                          {
                                              content.FloatingLeft = window.Left;
                                              content.FloatingTop = window.Top;
                                          };
            window.SizeChanged += (s, e) =>
                                      {
                                          content.FloatingWidth = window.ActualWidth;
                                          content.FloatingHeight = window.ActualHeight;
                                      };
            window.Closed += (s, e) =>
                                 {
                                     Window current;
                                     if (!_floatingWindows.TryGetValue(content, out current) || current != window)
                                         return;
                                     _floatingWindows.Remove(content);
                                     ReleaseFloatingContent(window);
                                     CloseOrHide(content);
                                 };
            _floatingWindows[content] = window;
            window.Show();
        }

        private void CloseFloatingWindow(LayoutContent content)
        {
            var window = _floatingWindows[content];
            _floatingWindows.Remove(content);
            ReleaseFloatingContent(window);
            window.Close();
        }

        private static void ReleaseFloatingContent(Window window)
        {
            var body = (DockPanel)window.Content;
            ((ContentControl)body.Children[1]).Content = null;
        }

        #endregion
    }
}
