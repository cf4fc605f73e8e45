using System.Windows;
using System.Windows.Media;
using WPFControls.Collection;
using SymeRex.Controls;
using SymeRex.ViewModel.TraceViewModels;

namespace SymeRex.ViewModel.Cursor
    {
    /// <summary>
    /// Cette classe décrit le viewModel pour les curseurs dans la partie de visibilité réelle
    /// </summary>
    public class ViewportCursorViewModel : AbstractCursorViewModel
        {
        #region Constructors

        public ViewportCursorViewModel(Model.Cursor cursor, ObservableCollectionExtended<TraceViewModel> viewModels, Color color, ViewportData viewport, Timeunit traceUnitBase, int frequencyCarrier)
            : base(cursor, viewModels, viewport, color, traceUnitBase, frequencyCarrier)
            { }

        #endregion

        #region Helper methods

        /// <summary>
        /// Get the cursor margins (left and top). Use the ViewportData.ToViewportRelativePosition function and add a left margin.
        /// The left margin ends with '- 5' because the size of the triangle at the top is 10 pixels and apply a middle.
        /// For example, if the cursor has to be at 15 upon the viewport, it's with 15 - 5 = 10 that the cursor will be placed after calibrate it.
        /// </summary>
        /// <returns>The cursors marging</returns>
        protected override Thickness GetMargin()
            {
            // The position is relative to the visible span, so a date outside the viewport gives a
            // margin off-screen or negative.
            double currentPosition = ViewportData.ToViewportRelativePosition(Cursor.ShownValue);
            return new Thickness(currentPosition - 5, 0, 0, 0);
            }

        #endregion
        }
    }
