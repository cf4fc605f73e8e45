/*
 * Lets the user drag a horizontal cursor up and down to change its value. A mouse press on the
 * cursor element sets a per-behavior drag flag and sends a drag-started message. Mouse moves over
 * the Container change the value only while that flag, the container TraceViewModel's
 * CursorDragDropStarted flag and the left button all hold, and only while the cursor's
 * IsHeightVisibility is false. The pointer's Y position is turned into a value through
 * ValueComputationHelper.ToValue. Releasing the button over the container clears the flag and
 * sends a drag-stopped message.
 */
using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight.Messaging;
using SymeRex.Messages;
using SymeRex.Model;
using SymeRex.ViewModel.Cursor;
using SymeRex.ViewModel.TraceViewModels;

namespace SymeRex.Behaviors.CursorDragDropBehaviour
{
    /// <summary>
    /// DragDrop behavior for horizontal cursors.
    /// </summary>
    public class HorizontalDragDropBehavior : System.Windows.Interactivity.Behavior<UIElement>
    {       

        public static readonly DependencyProperty ContainerProperty =
           DependencyProperty.Register("Container", typeof(FrameworkElement), typeof(HorizontalDragDropBehavior), new PropertyMetadata(null, OnContainerChanged));

        public FrameworkElement Container
        {
            get { return (FrameworkElement)GetValue(ContainerProperty); }
            set { SetValue(ContainerProperty, value); }
        }        

        /// <summary>
        /// Set by a press on this cursor and cleared by a release on the container, so moves over a
        /// shared container only move the cursor that was pressed.
        /// </summary>
        private bool _dragStarted = false;

        private static void OnContainerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as HorizontalDragDropBehavior).AttachContainerListeners(e.OldValue as FrameworkElement);
        }

        protected override void OnAttached()
        {
            AssociatedObject.PreviewMouseLeftButtonDown += PreviewMouseDown;
        }


        /// <summary>
        /// Takes the previous container so its handlers are removed before the new one gets them,
        /// which keeps moves from being handled twice after a reassignment; a null Container leaves
        /// no handlers attached.
        /// </summary>
        private void AttachContainerListeners(FrameworkElement oldContainer)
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
            TraceViewModel containerTraceViewModel = (Container.DataContext as TraceViewModel);
            HorizontalCursorViewModel elementCursorViewModel = (AssociatedObject as FrameworkElement).DataContext as HorizontalCursorViewModel;
            if (_dragStarted && containerTraceViewModel.CursorDragDropStarted && !elementCursorViewModel.IsHeightVisibility && e.LeftButton == MouseButtonState.Pressed)
            {
                // The pointer's Y inside the container is reduced by 5 before conversion.
                double elementRelativePositionY = e.GetPosition(Container).Y - 5;
                // WPF Y grows downward, so TimelineHeight minus the position gives the height
                // above the bottom edge. For example, a TimelineHeight of 200 and a pointer Y of
                // 55 give 200 - 50 = 150, which ToValue maps into the MinValue to MaxValue range.
                double elementValue = ValueComputationHelper.ToValue(elementCursorViewModel.TimelineHeight - elementRelativePositionY, elementCursorViewModel.MaxValue, elementCursorViewModel.MinValue, elementCursorViewModel.TimelineHeight);
                elementCursorViewModel.Value = elementValue;
            }
        }

        /// <summary>
        /// This handler listens on the container rather than on the cursor, so releasing anywhere
        /// over the container ends the drag.
        /// </summary>
        private void PreviewMouseUp(object sender, MouseEventArgs e)
        {            
            _dragStarted = false;
            Messenger.Default.Send<DragDropStartedMessage>(new DragDropStartedMessage(false));
        }
    }
}
