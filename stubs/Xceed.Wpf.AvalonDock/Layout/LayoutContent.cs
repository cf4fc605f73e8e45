// Stand-in for Xceed.Wpf.AvalonDock.Layout.LayoutContent of the outside docking library: what a
// tab of a pane shows (title, content, id used by the layout files), and its closing and floating.
using System;
using System.ComponentModel;
using System.Windows.Markup;

namespace Xceed.Wpf.AvalonDock.Layout
{
    [ContentProperty("Content")]
    public abstract class LayoutContent : LayoutElement
    {
        private object _content;
        private string _title;

        protected LayoutContent()
        {
            CanClose = true;
            FloatingLeft = double.NaN;
            FloatingTop = double.NaN;
        }

        /// <summary>Raised first by Close; setting Cancel keeps the content.</summary>
        public event EventHandler<CancelEventArgs> Closing;

        public event EventHandler Closed;

        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                NotifyLayoutChanged();
            }
        }

        /// <summary>Names the content in a layout file, so a loaded layout finds it again.</summary>
        public string ContentId { get; set; }

        public object Content
        {
            get { return _content; }
            set
            {
                _content = value;
                NotifyLayoutChanged();
            }
        }

        public bool CanClose { get; set; }

        public double FloatingWidth { get; set; }

        public double FloatingHeight { get; set; }

        internal double FloatingLeft { get; set; }

        internal double FloatingTop { get; set; }

        internal bool IsFloating { get; set; }

        /// <summary>
        /// Shows the content in a window of its own (FloatingWidth by FloatingHeight); it keeps its
        /// place in its pane for when it is docked again.
        /// </summary>
        public void Float()
        {
            if (IsFloating)
                return;
            IsFloating = true;
            NotifyLayoutChanged();
        }

        internal void Dock()
        {
            if (!IsFloating)
                return;
            IsFloating = false;
            NotifyLayoutChanged();
        }

        /// <summary>
        /// Raises Closing, then, unless cancelled, takes the content out of the layout and raises
        /// Closed.
        /// </summary>
        public void Close()
        {
            var args = new CancelEventArgs();
            var closing = Closing;
            if (closing != null)
                closing(this, args);
            if (args.Cancel)
                return;
            var root = Root;
            if (Parent != null)
                Parent.RemoveChild(this);
            if (root != null)
                root.OnLayoutChanged();
            var closed = Closed;
            if (closed != null)
                closed(this, EventArgs.Empty);
        }
    }
}
