using System.Windows;
using System.Windows.Media;
using GalaSoft.MvvmLight;
using WPFControls.Collection;
using SymeRex.Controls;
using SymeRex.ViewModel.TraceViewModels;

namespace SymeRex.ViewModel.Cursor
    {
    /// <summary>
    /// ViewModel for the cursors (minimap + viewport)
    /// </summary>
    public class CursorViewModel : ViewModelBase
        {
        #region Constructors
        /// <summary>
        /// Construct the CursorViewModel
        /// All parameters are required for MinimapCursorViewModel and ViewportCursorViewModel constructors
        /// </summary>
        /// <param name="cursor">
        /// Model cursor with a shown value, this value is the date
        /// </param>
        /// <param name="eventStore">
        /// List with all the events
        /// </param>
        /// <param name="color">
        /// Color of the cursor
        /// </param>
        /// <param name="viewport">
        /// Visible panel
        /// </param>
        public CursorViewModel(Model.Cursor cursor, ObservableCollectionExtended<TraceViewModel> eventStore, Color color, ViewportData viewport, Timeunit traceUnit, int frequencyCarrier)
            {
            // Both children wrap the same model cursor, so moving either one moves the other. Each
            // one registers its own handlers and messenger subscription.
            ViewportCursorViewModel = new ViewportCursorViewModel(cursor, eventStore, color, viewport, traceUnit, frequencyCarrier);
            MinimapCursorViewModel = new MinimapCursorViewModel(cursor, eventStore, color, viewport, traceUnit, frequencyCarrier);

            // This must run after both children exist, because the Visibility setter writes to
            // both of them.
            Visibility = Visibility.Visible;
            }

        #endregion

        #region Properties
        /// <summary>
        /// The dedicated viewModel for the minimap part
        /// </summary>
        public MinimapCursorViewModel MinimapCursorViewModel {
            get { return _minimapCursorViewModel; }
            set {
                _minimapCursorViewModel = value;
                RaisePropertyChanged(() => MinimapCursorViewModel);
                }
            }

        /// <summary>
        /// The dedicated viewModel for the viewportLayout part
        /// </summary>
        public ViewportCursorViewModel ViewportCursorViewModel {
            get { return _viewportCursorViewModel; }
            set {
                _viewportCursorViewModel = value;
                RaisePropertyChanged(() => ViewportCursorViewModel);
                }
            }

        /// <summary>
        /// Visibility of cursors
        /// </summary>
        public Visibility Visibility {
            get { return _visibility; }
            set {
                _visibility = value;
                ViewportCursorViewModel.Visibility = value;
                MinimapCursorViewModel.Visibility = value;
                RaisePropertyChanged(() => Visibility);
                }
            }
            
        #endregion

        #region Private Fields

        private ViewportCursorViewModel _viewportCursorViewModel;
        private MinimapCursorViewModel _minimapCursorViewModel;

        #endregion

        #region Properties Fields

        private Visibility _visibility;

        #endregion

        #region MVVM Cleanup

        /// <summary>
        ///     Remove everything
        /// </summary>
        public override void Cleanup()
            {
            base.Cleanup();
            // The children are not null-checked; a second Cleanup would still call into them. They
            // are left referenced after cleanup.
            ViewportCursorViewModel.Cleanup();
            MinimapCursorViewModel.Cleanup();
            }

        #endregion
        }
    }
