// Stand-in for the layout model base of the outside docking library Xceed.Wpf.AvalonDock: every
// element knows its parent; a change anywhere in a tree tells the root, which tells its docking
// manager to lay the panes out again.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Markup;

namespace Xceed.Wpf.AvalonDock.Layout
{
    public abstract class LayoutElement
    {
        public LayoutElement Parent { get; internal set; }

        public LayoutRoot Root
        {
            get
            {
                var element = this;
                while (element.Parent != null)
                    element = element.Parent;
                return element as LayoutRoot;
            }
        }

        internal virtual IEnumerable<LayoutElement> ChildElements
        {
            get { return Enumerable.Empty<LayoutElement>(); }
        }

        internal virtual void RemoveChild(LayoutElement child)
        {
        }

        protected void NotifyLayoutChanged()
        {
            var root = Root;
            if (root != null)
                root.OnLayoutChanged();
        }
    }

    /// <summary>
    /// A panel or pane: its children in order, and the size it takes in its parent panel
    /// (DockWidth in a horizontal panel, DockHeight in a vertical one; one star by default).
    /// </summary>
    [ContentProperty("Children")]
    public abstract class LayoutGroup<T> : LayoutElement where T : LayoutElement
    {
        private GridLength _dockWidth = new GridLength(1, GridUnitType.Star);
        private GridLength _dockHeight = new GridLength(1, GridUnitType.Star);

        protected LayoutGroup()
        {
            Children = new ObservableCollection<T>();
            Children.CollectionChanged += OnChildrenChanged;
        }

        public ObservableCollection<T> Children { get; private set; }

        public GridLength DockWidth
        {
            get { return _dockWidth; }
            set
            {
                _dockWidth = value;
                NotifyLayoutChanged();
            }
        }

        public GridLength DockHeight
        {
            get { return _dockHeight; }
            set
            {
                _dockHeight = value;
                NotifyLayoutChanged();
            }
        }

        /// <summary>
        /// Sets a size taken from the screen (a splitter drag) without laying the panes out again.
        /// </summary>
        internal void SetDockSize(GridLength width, GridLength height)
        {
            _dockWidth = width;
            _dockHeight = height;
        }

        internal override IEnumerable<LayoutElement> ChildElements
        {
            get { return Children; }
        }

        internal override void RemoveChild(LayoutElement child)
        {
            if (child is T)
                Children.Remove((T)child);
        }

        private void OnChildrenChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
                foreach (LayoutElement child in e.OldItems)
                    if (child.Parent == this)
                        child.Parent = null;
            if (e.NewItems != null)
                foreach (LayoutElement child in e.NewItems)
                {
                    if (child.Parent != null && child.Parent != this)
                        child.Parent.RemoveChild(child);
                    child.Parent = this;
                }
            NotifyLayoutChanged();
        }
    }

    public static class LayoutExtensions
    {
        /// <summary>
        /// Every element below the given one, depth first.
        /// </summary>
        public static IEnumerable<LayoutElement> Descendents(this LayoutElement element)
        {
            foreach (var child in element.ChildElements)
            {
                yield return child;
                foreach (var descendent in child.Descendents())
                    yield return descendent;
            }
        }
    }
}
