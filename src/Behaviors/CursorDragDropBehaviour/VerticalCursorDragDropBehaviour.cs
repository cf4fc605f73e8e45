/*
 * Lets the user drag a vertical cursor sideways to move its date. A press on the cursor element
 * sets a per-behavior drag flag and sends a drag-started message. Moves over the Container update
 * the cursor's Date only while that flag, the container TraceContainerViewModel's
 * CursorDragDropStarted flag and the left button all hold. Minimap cursors convert the pointer's X
 * through ViewportData.ToAbsoluteDate, and other cursors convert it through
 * ToViewportRelativeDate. If the container is magnetizable and shift is not pressed, the date is
 * then replaced by the cursor's MagnetizeDate. A release over the container clears the flag and
 * sends a drag-stopped message.
 */
using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight.Messaging;
using SymeRex.Messages;
using SymeRex.ViewModel;
using SymeRex.ViewModel.Cursor;
using SymeRex.ViewModel.TraceViewModels;

namespace SymeRex.Behaviors.CursorDragDropBehaviour
{
    /// <summary>
    /// DragDrop behavior for vertical cursors.
    /// </summary>    
    public class VerticalCursorDragDropBehaviour : System.Windows.Interactivity.Behavior<UIElement>
    {        

        public static readonly DependencyProperty ContainerProperty =
           DependencyProperty.Register("Container", typeof(UIElement), typeof(VerticalCursorDragDropBehaviour), new PropertyMetadata(null, OnContainerChanged));

        public UIElement Container
        {
            get { return (UIElement)GetValue(ContainerProperty); }
            set { SetValue(ContainerProperty, value); }
        }    
          

        /// <summary>
        /// Each behavior instance has its own flag, so of all the cursors listening on one
        /// container, only the pressed one reacts to moves.
        /// </summary>
        private bool _dragStarted = false;

        /// <summary>
        /// Every Container assignment moves the pair of handlers from the old container to the new
        /// one.
        /// </summary>
        private static void OnContainerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as VerticalCursorDragDropBehaviour).AttachContainerListeners(e.OldValue as UIElement);
        }

        protected override void OnAttached()
        {            
            AssociatedObject.PreviewMouseLeftButtonDown += PreviewMouseDown;
        }        

        /// <summary>
        /// Unhooks the old container before hooking the new one, so exactly one container feeds
        /// moves and releases to this cursor.
        /// </summary>
        private void AttachContainerListeners(UIElement oldContainer)
        {
            if (oldContainer != null)
            {
                oldContainer.PreviewMouseMove -= PreviewMouseMove;
                oldContainer.PreviewMouseLeftButtonUp -= PreviewMouseUp;
            }
            if (Container == null)
                return;
            Container.PreviewMouseMove += PreviewMouseMove;
            Container.PreviewMouseLeftButtonUp += PreviewMouseUp;
        }

        private void PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            Messenger.Default.Send<DragDropStartedMessage>(new DragDropStartedMessage(true));
            _dragStarted = true;
        }

        private void PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // The container's data context supplies the drag-started flag, the magnetize setting
            // and the viewport's shift state checked below.
            TraceContainerViewModel containerTraceContainerViewModel = (Container as FrameworkElement).DataContext as TraceContainerViewModel;            

            if (_dragStarted && containerTraceContainerViewModel.CursorDragDropStarted && e.LeftButton == MouseButtonState.Pressed)
            {
                double elementRelativePositionX = e.GetPosition(Container).X;
                AbstractCursorViewModel elementCursorViewModel = (AssociatedObject as FrameworkElement).DataContext as AbstractCursorViewModel;
                // The viewport-relative date is computed for every cursor and then overwritten for
                // minimap cursors, which map X across the whole time range instead.
                double elementDate = ViewportData.ToViewportRelativeDate(elementRelativePositionX);              
                if (elementCursorViewModel as MinimapCursorViewModel != null)
                {
                    elementDate = ViewportData.ToAbsoluteDate(elementRelativePositionX);
                }                
                elementCursorViewModel.Date = elementDate;
                // Snapping runs only after the raw date is assigned; holding shift skips it and
                // keeps the date under the pointer.
                if (containerTraceContainerViewModel.IsMagnetizable && !containerTraceContainerViewModel.Viewport.ShiftPressed)
                {
                    SetMagnetizeDate();
                }
            }            
        }

        private void PreviewMouseUp(object sender, MouseEventArgs e)
        {            
            _dragStarted = false;
            Messenger.Default.Send<DragDropStartedMessage>(new DragDropStartedMessage(false));
        }

        /// <summary>
        /// Reads the cursor from the DataContext again and copies its MagnetizeDate into Date, so
        /// this method only makes sense after Date has been set for the current move.
        /// </summary>
        private void SetMagnetizeDate()
        {
            AbstractCursorViewModel acvm = (AssociatedObject as FrameworkElement).DataContext as AbstractCursorViewModel;
            acvm.Date = acvm.MagnetizeDate;
        }
    }
}
