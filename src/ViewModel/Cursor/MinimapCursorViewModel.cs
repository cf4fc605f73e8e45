using System.Windows;
using System.Windows.Media;
using WPFControls.Collection;
using SymeRex.Controls;
using SymeRex.ViewModel.TraceViewModels;

namespace SymeRex.ViewModel.Cursor
    {
    /// <summary>
    /// ViewModel for the cursors in the minimap part
    /// </summary>
    public class MinimapCursorViewModel : AbstractCursorViewModel
        {
        #region Constructors

        public MinimapCursorViewModel(Model.Cursor cursor, ObservableCollectionExtended<TraceViewModel> viewModels, Color color, ViewportData viewport, Timeunit traceUnitBase, int frequencyCarrier)
            : base(cursor, viewModels, viewport, color, traceUnitBase, frequencyCarrier)
            {}

        #endregion

        #region Helper methods

        /// <summary>
        /// Get the cursor margins (left and top). Use the ViewportData.ToAbsolutePosition function and add a left margin.
        /// The left margin of 5 pixels is fixed
        /// </summary>
        /// <returns>The cursors marging</returns>
        protected override Thickness GetMargin()
            {
            // The minimap places the cursor over the whole trace, not just the visible span. The 5
            // px offset centres a 10 px marker, e.g. a position of 15 becomes a margin of 10.
            double currentPosition = ViewportData.ToAbsolutePosition(Cursor.ShownValue);
            return new Thickness(currentPosition - 5, 0, 0, 0);
            }

        #endregion

        #region Properties
        /// <summary>
        /// Minimap cursors never show a label; this override has no setter, so the assignment in
        /// the base constructor does not affect it.
        /// </summary>
        public override bool ShowLabel { get { return false; } }

        #endregion
        }
    }
