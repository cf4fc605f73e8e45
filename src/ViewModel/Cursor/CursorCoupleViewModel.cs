/*
 * Shows the time between two cursors as text and keeps it current. Each cursor's viewport view
 * model raises ShownValueChanged when its date moves; a CursorUnitChangedMessage can also switch
 * the ETU and per-frequency flags. Either one raises a change on CursorsDuration, so the text is
 * rebuilt on the next read. The unit in force, _traceUnit, is rebuilt from the base unit and the
 * two flags in the same order in the constructor and in the message handler. Cleanup undoes every
 * subscription before cleaning both cursors.
 */
using System;
using System.Windows;
using System.Windows.Input;
using SymeRex.Messages;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using DecoderMPLogC.Tools;
using SymeRex.Controls;
using SymeRex.Utils;

namespace SymeRex.ViewModel.Cursor
    {
    public class CursorCoupleViewModel : ViewModelBase
        {
        #region Constructors

        /// <summary>
        /// Both cursors and their ViewportCursorViewModel must be non-null, since their events are
        /// subscribed at once; the flags given here hold until the first CursorUnitChangedMessage
        /// arrives.
        /// </summary>
        public CursorCoupleViewModel( CursorViewModel cursorViewModel1, CursorViewModel cursorViewModel2, bool isEtuActivated, Timeunit traceUnit, bool isPerFrequency, int frequency )
            {
            FirstCursor = cursorViewModel1;
            SecondCursor = cursorViewModel2;

            FirstCursor.ViewportCursorViewModel.ShownValueChanged += ViewportCursorViewModel_ShownValueChanged;
            SecondCursor.ViewportCursorViewModel.ShownValueChanged += ViewportCursorViewModel_ShownValueChanged;

            // Labels are forced on for both viewport cursors, whatever they were set to before.
            FirstCursor.ViewportCursorViewModel.ShowLabel = true;
            SecondCursor.ViewportCursorViewModel.ShowLabel = true;

            _etuActivated = isEtuActivated;
            _isPerFrequency = isPerFrequency;
            _fc = frequency;

            _traceUnitBase = traceUnit;
            _traceUnit = traceUnit;
            // PerFc is tested last, so it wins when both flags are set: ETU on and per-frequency
            // on give PerFc.
            if (_etuActivated)
                {
                _traceUnit = Timeunit.Etu;
                }
            if (_isPerFrequency)
                {
                _traceUnit = Timeunit.PerFc;
                }

            // The Messenger keeps this registration until Cleanup unregisters it.
            Messenger.Default.Register<CursorUnitChangedMessage>(this, OnCursorUnitChanged);
            MouseUpCommand = new RelayCommand(OnPreviewMouseLeftButtonUp);
            }

        #endregion

        #region Properties

        public ICommand MouseUpCommand { get; set; }

        public CursorViewModel FirstCursor { get; set; }
        public CursorViewModel SecondCursor { get; set; }

        /// <summary>
        /// Is save cut trace button enable ?
        /// </summary>
        public bool CutTraceEnable {
            get
                {
                // Read from the shared SavePartOfTraceTool instance on each get, not stored here.
                return SavePartOfTraceTool.Instance.IsEnableSaveCutTrace;
                }
            }

        private bool _etuActivated;
        private bool _isPerFrequency;
        private int _fc;

        #region CursorUnit Manipulation

        /// <summary>
        /// The unit of _cursor_ duration 
        /// </summary>
        private Timeunit _traceUnit;
        /// <summary>
        /// Kept apart from _traceUnit so a message that clears both flags brings the unit back to
        /// the one given at construction.
        /// </summary>
        private Timeunit _traceUnitBase;

        #endregion

        /// <summary>
        /// Format date into string
        /// </summary>
        public string CursorsDuration
            {
            get {
                // Without ETU the raw date gap is formatted, either in the base unit or per
                // carrier frequency using _fc.
                if (!_etuActivated)
                    {
                    if (!_isPerFrequency)
                        {
                        return TimeFormatter.NanoToString(Math.Abs(FirstCursor.ViewportCursorViewModel.Date - SecondCursor.ViewportCursorViewModel.Date), TimeFormatter.Convert(_traceUnitBase));
                        }
                    return TimeFormatter.NanoToPerFcString(Math.Abs(FirstCursor.ViewportCursorViewModel.Date - SecondCursor.ViewportCursorViewModel.Date), _fc);
                    }
                // Reading CurrentEtu and CurrentFrequence also stores each cursor's values, which
                // GetDateEtu(false) below reuses, so these checks must run first; a gap spanning
                // different ETU or frequency values gives "??".
                if (FirstCursor.ViewportCursorViewModel.CurrentEtu.Value != SecondCursor.ViewportCursorViewModel.CurrentEtu.Value)
                    {
                    return "??";
                    }
                if (FirstCursor.ViewportCursorViewModel.CurrentFrequence.Value != SecondCursor.ViewportCursorViewModel.CurrentFrequence.Value)
                    {
                    return "??";
                    }
                // E.g. cursors at 4 ETU and 2 ETU give |4 - 2| = 2, formatted as ETU.
                double duration = Math.Abs( FirstCursor.ViewportCursorViewModel.GetDateEtu( false ) - SecondCursor.ViewportCursorViewModel.GetDateEtu( false ) );
                if (_traceUnit == Timeunit.Clk)
                    {
                    duration /= 1000;
                    }
                return TimeFormatter.NanoToString(duration, TimeUnit.ETU);
                }
            }

        #endregion

        #region Events

        /// <summary>
        /// Cursor Mouse Capture
        ///</summary>
        public event EventHandler MouseLeftButtonUpChanged;

        /// <summary>
        /// Cursor Mouse Capture
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnMouseLeftButtonUpChanged( EventArgs e )
            {
            // Copied to a local so a handler removed between the null test and the call cannot
            // leave a null to invoke.
            var handler = MouseLeftButtonUpChanged;
            if( handler != null )
                {
                handler( this, e );
                }
            }

        #endregion

        #region Bindings callback

        private void ViewportCursorViewModel_ShownValueChanged( object sender, EventArgs e )
            {
            RaisePropertyChanged(() => CursorsDuration);
            }

        #endregion

        #region Preview Events Callback

        private void OnPreviewMouseLeftButtonUp()
            {
            OnMouseLeftButtonUpChanged(new EventArgs());
            }

        #endregion

        #region Messenger callback

        /// <summary>
        /// When the Time Unit between ns and ETU
        /// </summary>
        /// <param name="obj"></param>
        private void OnCursorUnitChanged( CursorUnitChangedMessage obj )
            {
            _etuActivated = obj.IsEtuActivated;
            _fc = obj.Fc;
            _isPerFrequency = obj.IsEPerFrequencyActivated;
            
            // Reset to the base first so turning a flag off drops Etu or PerFc; PerFc again wins
            // when both flags are on.
            _traceUnit = _traceUnitBase;
            if (_etuActivated)
                {
                _traceUnit = Timeunit.Etu;
                }
            if (_isPerFrequency)
                {
                _traceUnit = Timeunit.PerFc;
                }
            RaisePropertyChanged(() => CursorsDuration);
            }

        #endregion

        #region MVVM Cleanup

        /// <summary>
        ///     Remove everything
        /// </summary>
        public override void Cleanup()
            {
            base.Cleanup();
            Messenger.Default.Unregister<CursorUnitChangedMessage>(this, OnCursorUnitChanged);

            // Handlers are removed before each cursor's Cleanup, and the null checks let Cleanup
            // run again once the cursors are set to null.
            if(FirstCursor != null)
                {
                if(FirstCursor.ViewportCursorViewModel != null)
                    {
                    FirstCursor.ViewportCursorViewModel.ShownValueChanged -= ViewportCursorViewModel_ShownValueChanged;
                    }
                FirstCursor.Cleanup();
                }
            FirstCursor = null;

            if(SecondCursor != null)
                {
                if(SecondCursor.ViewportCursorViewModel != null)
                    {
                    SecondCursor.ViewportCursorViewModel.ShownValueChanged -= ViewportCursorViewModel_ShownValueChanged;
                    }
                SecondCursor.Cleanup();
                }
            SecondCursor = null;
            }

        #endregion
        }
    }
