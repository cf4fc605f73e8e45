/*
 * Lets the user resize a viewport interval by dragging a left and a right adorner. Each drag turns
 * the horizontal pixel change into a duration, clamps the moved edge, and passes the new bounds to
 * SetInterval on the ViewportData DataContext.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SymeRex.ViewModel;

namespace SymeRex.Controls {
    /// <summary>
    /// Interaction logic for ViewPortSelector.xaml
    /// </summary>
    public partial class ViewPortSelector : UserControl {
		public ViewPortSelector() {
			InitializeComponent();

			LeftAdorner.DragDelta += OnLeftDrag;
			RightAdorner.DragDelta += OnRightDrag;
		}

		void OnLeftDrag(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs args) {

			var viewPortData = (ViewportData)this.DataContext;
			if (viewPortData == null) {
				return;
			}
			    

			// The left edge is clamped between DataStart and the current End, so dragging past the
			// right edge stops there rather than inverting the interval.
			double delta = ViewportData.ToAbsoluteDuration(args.HorizontalChange);
			var left = Math.Max(viewPortData.DataStart, Math.Min(viewPortData.Start + delta, viewPortData.End));

			viewPortData.SetInterval(left, viewPortData.End);
		}

		void OnRightDrag(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs args) {
			if (args == null) {
				return;
			}

			var delta = ViewportData.ToAbsoluteDuration(args.HorizontalChange);
			var viewPortData = this.DataContext as ViewportData;
			if (viewPortData == null) {
				return;
			}

			// End is clamped between Start and OverallEnd. For example, with Start 10, End 50,
			// OverallEnd 100 and a delta of 70, End becomes 100.
			var end = Math.Min(viewPortData.OverallEnd, Math.Max(viewPortData.End + delta, viewPortData.Start));
			viewPortData.SetInterval(viewPortData.Start, end);
		}
	}
}
