/*
 * Lets the user pan a bound viewport horizontally by dragging with the left mouse button over the
 * attached element. Button-down records the start position and arms the drag, and button-up
 * disarms it. While armed, each move past the system drag threshold shifts the Viewport and marks
 * it zoomed. The start X is then moved to the current X, so each shift covers only the movement
 * since the last one.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interactivity;
using SymeRex.ViewModel;

namespace SymeRex.Behaviors.MiniMapViewportDragDropBehaviour
{
    public class MiniMapViewportDragDropBehavior : Behavior<UIElement>
    {
        /// <summary>
        /// Window-relative position from GetPosition(null); only its X is advanced after a shift.
        /// </summary>
        private Point _dragStartPosition;
        private bool _dragStarted;

        public static readonly DependencyProperty ViewportProperty =
            DependencyProperty.Register("Viewport", typeof(ViewportData), typeof(MiniMapViewportDragDropBehavior));

        /// <summary>
        /// When true, the drag direction is flipped and the offset is scaled by the minimap zoom
        /// factor.
        /// </summary>
        public static readonly DependencyProperty IsRevertProperty =
            DependencyProperty.Register("IsRevert", typeof(bool), typeof(MiniMapViewportDragDropBehavior));

        public ViewportData Viewport
        {
            get { return (ViewportData)GetValue(ViewportProperty); }
            set { SetValue(ViewportProperty, value); }
        }

        public bool IsRevert
        {
            get { return (bool)GetValue(IsRevertProperty); }
            set { SetValue(IsRevertProperty, value); }
        }

        protected override void OnAttached()
        {
            AssociatedObject.PreviewMouseLeftButtonDown += PreviewMouseLeftButtonDown;
            AssociatedObject.PreviewMouseLeftButtonUp += PreviewMouseLeftButtonUp;
            AssociatedObject.PreviewMouseMove += PreviewMouseMove;
        }

        private void PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _dragStarted = false;
        }

        private void PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _dragStartPosition = e.GetPosition(null);
            _dragStarted = true;
        }

        private void PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // Moves are ignored until a Viewport is bound.
            if (Viewport == null)
            {
                return;
            }
            if (_dragStarted && e.LeftButton == MouseButtonState.Pressed)
            {
                var currentPosition = e.GetPosition(null);

                // Moves within the system drag distance are ignored. Purely vertical movement can
                // pass this check yet yields a zero offset.
                if (Math.Abs(currentPosition.X - _dragStartPosition.X) > SystemParameters.MinimumHorizontalDragDistance ||
                    Math.Abs(currentPosition.Y - _dragStartPosition.Y) > SystemParameters.MinimumVerticalDragDistance)
                {
                    // Without IsRevert the offset is start minus current, so dragging right by 10
                    // gives -10.
                    var offset = IsRevert ? currentPosition.X - _dragStartPosition.X : _dragStartPosition.X - currentPosition.X;

                    // For example, an overall duration of 100 and a viewport duration of 25 give
                    // 4, so a reverted 10-pixel drag becomes 40.
                    var miniMapZoomFactor = ViewportData.OverallDuration / Viewport.Duration;
                                       
                    if (IsRevert)
                    {
                       offset = offset * miniMapZoomFactor;
                    }

                    Viewport.MoveViewPortFromWidth(offset);

                    Viewport.IsZoomed = true;

                    // Y is kept at the press position, so vertical distance is measured from
                    // there.
                    _dragStartPosition.X = currentPosition.X;
                }
            }
        }        
    }
}
