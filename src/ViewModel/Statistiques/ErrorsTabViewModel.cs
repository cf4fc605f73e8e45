/*
 * Drives an error statistics tab. The user picks a decoder, a sender filter (all, reader or card)
 * and an error type, and the view model rebuilds a date-ordered list of EventError objects from
 * the selected decoder's ErrorsRepository. It then redraws two pie charts from that list. The
 * selection setters rebuild the type list and error list synchronously and only then queue chart
 * updates on the UI dispatcher, so the charts count the rebuilt list. AddEventBlock is where new
 * decoders arrive: it either selects the first decoder or merges new type keys and rebuilds.
 * Cleanup tears down decoders, charts and lists.
 */
#region

using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Threading;
using Microsoft.Scripting.Utils;
using MPModel.Tools;
using SymeRex.Messages;
using SymeRex.Model;
using SymeRex.Model.Statistiques;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using WPFControls.Charts.ViewModels;
using Color = System.Windows.Media.Color;

#endregion

namespace SymeRex.ViewModel.Statistiques
{
    public sealed class ErrorsTabViewModel : ViewModelBase
    {
        #region Constants

        /// <summary>
        /// Sentinel first entry of the type list. While it is selected, RefreshError keeps every
        /// error key, and UpdateGraphErrorType skips it when building slices.
        /// </summary>
        private const string AllError = "All error";

        #endregion

        #region Fields

        private List<DecoderViewModel> _decoders;
        private DecoderViewModel _selectedDecoder;
        private string _selectedSender;
        private string _selectedErrorType;
        private SortableObservableCollection<EventError> _errors;
        private List<string> _errorTypesList;
        private EventError _selectedError;

        private readonly PieChartsViewModel _errorTypeData;
        private readonly PieChartsViewModel _errorCard;

        /// <summary>
        /// Twenty colours; CreatePieData picks one by slice index modulo 20, so a 21st slice reuses
        /// the first colour.
        /// </summary>
        private readonly Color[] _colors = new[]
        {
            Colors.MediumSeaGreen, Colors.Orange, Colors.Red, Colors.SaddleBrown, Colors.Violet, Colors.YellowGreen,
            Colors.DeepSkyBlue, Colors.PowderBlue,
            Colors.NavajoWhite, Colors.BlueViolet, Colors.SeaGreen, Colors.SteelBlue, Colors.OrangeRed, Colors.DeepPink,
            Colors.MediumVioletRed, Colors.ForestGreen,
            Colors.MediumBlue, Colors.LightSteelBlue, Colors.HotPink, Colors.Blue
        };
        #endregion

        #region Constructors

        public ErrorsTabViewModel(ViewerConfiguration conf)
        {
            Configuration = conf;
            _decoders = new List<DecoderViewModel>();
            _errorTypesList = new List<string> {AllError};
            _errors = new SortableObservableCollection<EventError>();
            // Both lists must exist before these reads, so the initial filters are "All Sender"
            // and "All error".
            _selectedSender = SenderList[0];
            _selectedErrorType = ErrorTypesList[0];
            MessengerInstance.Register<ProtocolColorChangedMessage>(this, ProtocolColorChanged);
            // DispatcherHelper must be initialized before any RunAsync call, and the later setters
            // and InsertSortError all depend on it. It captures the dispatcher of the constructing
            // thread.
            DispatcherHelper.Initialize();
            _errorTypeData = new PieChartsViewModel();
            _errorCard = new PieChartsViewModel();
            RaisePropertyChanged("ErrorTypeData");
            RaisePropertyChanged("ErrorCard");
            _errorTypeData.NotifyRefresh();
            _errorCard.NotifyRefresh();
        }
        #endregion

        #region Methods
        public ViewerConfiguration Configuration { get; set; }

        /// <summary>
        /// A new list is built on each read, but filters compare by string content. Index 0
        /// therefore always means every sender, 1 means reader errors (IsCard false) and 2 means
        /// card errors (IsCard true).
        /// </summary>
        public List<string> SenderList => new List<string> {"All Sender", "Reader", "Card"};

        public PieChartsViewModel ErrorTypeData => _errorTypeData;

        public PieChartsViewModel ErrorCard => _errorCard;

        public List<string> ErrorTypesList
        {
            get { return _errorTypesList; }
            set
            {
                if (_errorTypesList != value)
                {
                    _errorTypesList = value;
                    RaisePropertyChanged("ErrorTypesList");
                }
            }
        }


        public List<DecoderViewModel> Decoders
        {
            get { return _decoders; }
            set
            {
                _decoders = value;
                RaisePropertyChanged("Decoders");
            }
        }

        public DecoderViewModel SelectedDecoder
        {
            get { return _selectedDecoder; }
            set
            {
                if (_selectedDecoder != value)
                {
                    _selectedDecoder = value;
                    // The type list is rebuilt first, which resets SelectedErrorType to the
                    // sentinel and may itself rebuild the errors. The errors are then rebuilt for
                    // the new decoder, and the chart redraw is queued afterwards so it counts the
                    // new list.
                    RefreshErrorType();
                    RefreshError();
                    // Refresh graph
                    DispatcherHelper.RunAsync(() =>
                                              {
                                                  UpdateGraphErrorType();
                                                  UpdateGraphErrorCard();
                                              });

                    RaisePropertyChanged("SelectedDecoder");
                }
            }
        }

        public string SelectedSender
        {
            get { return _selectedSender; }
            set
            {
                if (_selectedSender == value)
                {
                    return;
                }
                _selectedSender = value;
                // Here errors are rebuilt before the type list. The following type reset to the
                // sentinel then rebuilds them again, unfiltered by type, if a specific type had
                // been chosen. Only the type chart is queued for redraw.
                RefreshError();
                RefreshErrorType();
                DispatcherHelper.RunAsync(UpdateGraphErrorType);
                RaisePropertyChanged("SelectedSender");
            }
        }

        public string SelectedErrorType
        {
            get { return _selectedErrorType; }
            set
            {
                if (_selectedErrorType != value)
                {
                    // A new type filter only rebuilds the error list; neither chart is redrawn
                    // from this setter.
                    _selectedErrorType = value;
                    RefreshError();
                    RaisePropertyChanged("SelectedErrorType");
                }
            }
        }

        public EventError SelectedError
        {
            get { return _selectedError; }
            set
            {
                _selectedError = value;
                // A null selection is stored without a message. A non-null one is broadcast as
                // ErrorRowChangedMessage tagged "ErrorSelectionChanged" so other listeners can
                // follow the chosen row.
                if (_selectedError != null)
                {
                    MessengerInstance.Send(new ErrorRowChangedMessage(value, "ErrorSelectionChanged"));
                }
                RaisePropertyChanged("SelectedError");
            }
        }

        public SortableObservableCollection<EventError> Errors
        {
            get { return _errors; }
            set
            {
                if (_errors != value)
                {
                    _errors = value;
                    RaisePropertyChanged("Errors");
                }
            }
        }

        /// <summary>
        /// Size of the current filtered list, also used as the denominator for every pie
        /// percentage.
        /// </summary>
        public int ErrorCount => _errors.Count;

        private void ProtocolColorChanged(ProtocolColorChangedMessage obj)
        {
            // Re-raising Configuration makes bindings re-read protocol colours from it after a
            // colour change.
            RaisePropertyChanged("Configuration");
        }

        public void AddEventBlock(List<DecoderViewModel> decoders)
        {
            // The incoming list reference is stored as given, with a Decoders notification.
            Decoders = decoders;
            // Composer le tableau d'erreur
            if (_decoders != null && _decoders.Count > 0)
            {
                // On the first call, selecting decoder 0 runs the full rebuild through the setter.
                // On later calls the selection is kept and only unseen type keys are appended, so
                // the chosen type filter survives.
                if (SelectedDecoder == null)
                {
                    SelectedDecoder = _decoders[0];
                }
                else
                {
                    // New type keys are appended, then the errors are rebuilt under the current
                    // sender and type filters.
                    foreach (var error in _selectedDecoder.ErrorsRepository.Errors)
                    {
                        if (!ErrorTypesList.Contains(error.Key))
                        {
                            ErrorTypesList.Add(error.Key);
                        }
                    }
                    RefreshError();
                }
            }
            // Both charts are redrawn in every case, including when the decoder list is null or
            // empty.
            DispatcherHelper.RunAsync(() =>
                                  {
                                      UpdateGraphErrorType();
                                      UpdateGraphErrorCard();
                                  });  
            
            RaisePropertyChanged("Errors");
            RaisePropertyChanged("ErrorCount");
            RaisePropertyChanged("ErrorTypesList");
        }

        private void InsertSortError(IEnumerable<EventError> eventerrors)
        {
            // Items are inserted on the dispatcher, and Wait blocks the caller until every insert
            // has run. This keeps RefreshError's ErrorCount notification after the list is
            // complete.
            DispatcherHelper.RunAsync(() =>
                                      {
                                          foreach (var eventerror in eventerrors)
                                          {
                                              // The comparer orders by ErrorEventDate ascending,
                                              // so errors from separate groups interleave by date.
                                              _errors.InsertSorted(eventerror,
                                                                   (e1, e2) =>
                                                                   e1.ErrorEventDate.CompareTo(e2.ErrorEventDate));
                                          }
                                      }).Wait();
        }

        private void UpdateGraphErrorType()
        {
            if (ErrorTypeData == null)
                return;
            // Slices are cleared before the null check, so a missing list leaves an empty chart
            // rather than stale slices.
            ErrorTypeData.PiesData.Clear();
            var list = ErrorTypeData.PiesData;
            if (_errors == null)
                return;

            // One slice per known type except the sentinel, counting matching ErrorType values.
            // For example, errors CRC, CRC, Parity with types All error, CRC, Parity, Timeout give
            // CRC 2 and Parity 1, and Timeout's zero produces no slice.
            var inListError = _errors.Select(e => e.ErrorType).ToList();
            int nbSpecificError;
            foreach (var errorType in _errorTypesList)
                if (errorType != AllError)
                {
                    nbSpecificError = inListError.Count(errType => errType == errorType);
                    list.AddRange(CreatePieData(errorType, nbSpecificError, list.Count));
                }
            ErrorTypeData.NotifyRefresh();
        }

        private void UpdateGraphErrorCard()
        {
            if (ErrorCard == null)
                return;
            ErrorCard.PiesData.Clear();
            var list = ErrorCard.PiesData;
            if (_errors == null || _selectedDecoder == null)
                return;

            // Card-flagged errors form one slice under the card sender name and the rest form
            // another under the reader name. For example, 5 errors with 2 card ones give 2 (40%)
            // and 3 (60%).
            var inListError = _errors.Select(e => e.IsCard).ToList();
            int nbError = inListError.Count(isCard => isCard);
            list.AddRange(CreatePieData(_selectedDecoder.CardSenderName, nbError, list.Count));

            nbError = inListError.Count - nbError;
            list.AddRange(CreatePieData(_selectedDecoder.ReaderSenderName, nbError, list.Count));

            ErrorCard.NotifyRefresh();
        }

        private IEnumerable<PieData> CreatePieData(string legend, int count, int index)
        {
            if (count == 0)
                yield break;
            // The share is count over ErrorCount, and count is nonzero here. For example, 3 of 4
            // gives 0.75 and the title "3 (75%)", with the percentage rounded to a whole number.
            var value = count/(double) ErrorCount;
            var title = string.Format("{0} ({1:0}%)", count, value*100);
            var indexMod20 = index%20;
            yield return new PieData(legend, value, title, _colors[indexMod20]);
        }

        private void RefreshErrorType()
        {
            // The field is replaced without notification until the end, and the sentinel selection
            // rebuilds the errors if a specific type was selected. Keys are added in repository
            // order, and duplicates are skipped.
            _errorTypesList = new List<string> {AllError};
            SelectedErrorType = _errorTypesList[0];
            if (_selectedDecoder != null &&
                _selectedDecoder.ErrorsRepository != null &&
                _selectedDecoder.ErrorsRepository.Errors != null)
            {
                foreach (var error in _selectedDecoder.ErrorsRepository.Errors)
                {
                    if (!_errorTypesList.Contains(error.Key))
                    {
                        ErrorTypesList.Add(error.Key);
                    }
                }
            }
            RaisePropertyChanged("ErrorTypesList");
        }

        private void RefreshError()
        {
            // A new collection replaces the old reference, and Errors is raised before filling so
            // views bind to it while InsertSortError adds items. A missing decoder or repository
            // leaves this empty list.
            _errors = new SortableObservableCollection<EventError>();
            RaisePropertyChanged("Errors");
            if (_selectedDecoder == null ||
                _selectedDecoder.ErrorsRepository == null ||
                _selectedDecoder.ErrorsRepository.Errors == null)
            {
                return;
            }
            foreach (var error in _selectedDecoder.ErrorsRepository.Errors)
            {
                // Skips a group whose key differs from the selected type, unless the sentinel is
                // selected.
                if (_selectedErrorType != error.Key &&
                    _selectedErrorType != AllError)
                    continue;
                // A sender string matching none of the three entries adds nothing, leaving the
                // list empty.
                if (_selectedSender == SenderList[0])
                {
                    InsertSortError(error.ErrorsNr.ToList());
                }
                else if (_selectedSender == SenderList[1])
                {
                    InsertSortError(error.ErrorsNr.Where(e => !e.IsCard).ToList());
                }
                else if (_selectedSender == SenderList[2])
                {
                    InsertSortError(error.ErrorsNr.Where(e => e.IsCard).ToList());
                }
            }
            RaisePropertyChanged("ErrorCount");
        }

        public bool ErrorCrc()
        {
            // Searches only the current filtered list, for any ErrorType containing "CRC"
            // case-sensitively; FindIndex gives -1 when none does.
            var index = _errors.FindIndex(e => e.ErrorType.Contains("CRC"));
            return index >= 0;
        }

        public override void Cleanup()
        {
            // Clean STUFF
            base.Cleanup();
            // Each decoder is cleaned before the list is emptied and then dropped, so Decoders
            // reads null afterwards.
            if (_decoders != null)
            {
                foreach (var decoder in _decoders)
                {
                    decoder.Cleanup();
                }
                _decoders.Clear();
            }
            _decoders = null;
            // The charts are cleaned, while the error and type lists are emptied but stay
            // non-null.
            if (ErrorCard != null)
                ErrorCard.Cleanup();
            if (ErrorTypeData != null)
                ErrorTypeData.Cleanup();
            if (_errors != null)
                _errors.Clear();
            if (ErrorTypesList != null)
                ErrorTypesList.Clear();
        }
        #endregion
    }
}
