/*
 * Runs a trace viewer's main screen: it owns a high-level and a low-level event store, a viewport,
 * cursor couples, the detail grid and the statistics, trace-info and error tabs, and it builds
 * them all anew in Cleanup (CleanUpData, InitStores, Configuration.Clear, ReinitDatas). The
 * constructor only binds commands and sets defaults, so the stores and child view models exist
 * only after the first Cleanup call. User actions such as open, superimpose, save, close and
 * decoder reload are sent as MvvmLight messages, and loading code calls back into AddProtocol,
 * AddHighLevelEvent, AddLowLevelEvent and AddDataToStatistiquesModel. Statistics blocks go through
 * a concurrent queue that one thread-pool worker at a time drains. Unit display switches between
 * the trace base unit, ETU and per-Fc through IsEtuActivated, IsPerFcActivated and
 * UpdateUnitChange, and the choices are kept in CPersistentContext. Filter and trigger settings
 * are stored as an .xml file beside the trace.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using DecoderMPLogC.Tools;
using DecodersHandler;
using DecodersHandler.Messages;
using DecodeUtils;
using DecodeUtils.Events;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using MPLogDrawer;
using SymeRex.Business;
using SymeRex.Business.TimingsAnalyse;
using SymeRex.Controller;
using SymeRex.Controls;
using SymeRex.Messages;
using SymeRex.Model;
using SymeRex.Resources;
using SymeRex.Utils;
using SymeRex.ViewModel.Cursor;
using SymeRex.ViewModel.Statistiques;
using SymeRex.ViewModel.TraceViewModels;
using MPModel.Resources;
using MPModel.Tools.Ini;
using MPModel.Tools.Wpf;
using WPFControls;
using WPFControls.Collection;
using Ookii.Dialogs.Wpf;
using MPModel.Tools.Benchmark;
using AlphaFS = Alphaleonis.Win32.Filesystem;
using Alphaleonis.Win32.Filesystem;

namespace SymeRex.ViewModel
{
    /// <summary>
    /// Main view model of the trace viewer: timelines, cursors, statistics, filters and trace commands.
    /// </summary>
    public class MainViewModel : ViewModelBase
    {
        #region Constants

        /// <summary>
        /// The Start ending Padding amount
        /// </summary>
        private const double WindowMargin = 0.05;

        #endregion

        #region Variables

        /// <summary>
        /// the view data
        /// </summary>
        private CViewerModel _viewerModel;

        /// <summary>
        /// value of the ProtocotlListData property
        /// </summary>
        private ProtocolListViewModel _protocolListData;

        /// <summary>
        /// value of the StatisticData property
        /// </summary>
        private StatisticViewModel _statisticData;

        /// <summary>
        /// value of the GridData property.
        /// </summary>
        private DetailGridViewModel _gridData;

        /// <summary>
        /// value of the ViewportData property
        /// </summary>
        private ViewportData _viewportData;

        /// <summary>
        /// Cursors Data collection
        /// </summary>
        private ObservableCollectionExtended<CursorCoupleViewModel> _cursorsData;

        /// <summary>
        /// Protocol data
        /// </summary>
        private HighLevelEventStore _highLevelEventStore;

        /// <summary>
        /// Protocol data
        /// </summary>
        private LowLevelEventStore _lowLevelEventStore;

        /// <summary>
        /// ETU Mode activated ?
        /// </summary>
        private bool _isEtuActivated;

        /// <summary>
        /// last trace open was superimposed
        /// </summary>
        private bool _lastTraceSuperimposed;

        /// <summary>
        /// Blocks waiting for the statistics worker. AddDataToStatistiquesModel fills it from any
        /// thread and TreatStatsRender drains it; an EndOfDecoding block ends a worker's loop.
        /// </summary>
        private readonly ConcurrentQueue<CEventBlock> _qBlocks = new ConcurrentQueue<CEventBlock>();

        /// <summary>
        /// Guards only _isWritingStat, so that the check and the set of that flag happen as one
        /// step; the queue itself is concurrent and needs no lock.
        /// </summary>
        private readonly object _lockWriting = new object();

        /// <summary>
        /// current block is a continuous flow
        /// </summary>
        private bool _blkIsContinousFlow;

        /// <summary>
        /// Backs IsLoading; it is set from outside this class and makes CloseTraceAction stop right
        /// after sending its message.
        /// </summary>
        private bool _isCurrentlyLoading;

        /// <summary>
        /// enable save button
        /// </summary>
        private bool _saveEnabled;

        /// <summary>
        /// enable save between cursors button
        /// </summary>
        private bool _saveBetweenCursorsEnabled;

        /// <summary>
        /// True while a TreatStatsRender worker is running or queued; it is read and written only
        /// under _lockWriting.
        /// </summary>
        private bool _isWritingStat;


       

        /// <summary>
        /// Read once from the ini file in the constructor; when false no minimap container is
        /// created and the minimap refreshes in NewPositionRequested are skipped.
        /// </summary>
        private readonly bool activateMinimap;

        /// <summary>
        /// Backs HasISO7816Char; together with _hasC7 it decides CanDoTimeAnalysis.
        /// </summary>
        private bool _hasIso7816Char;

        /// <summary>
        /// contains the filename
        /// </summary>
        private string _filename;

        /// <summary>
        /// is the low level loaded ?
        /// </summary>
        private bool _lowLevelLoaded;

        /// <summary>
        /// Timeunit of the Timerule
        /// </summary>
        private Timeunit _timeunit;

        /// <summary>
        /// Handed to each new ProtocolListViewModel built in ReinitDatas.
        /// </summary>
        private readonly IMessageBoxProvider _messageBoxProvider;

        /// <summary>
        /// Backs HasC7; AddProtocol sets it when a series named "C7" is added, and ReinitDatas
        /// clears it.
        /// </summary>
        private bool _hasC7;

        /// <summary>
        /// Filter and trigger settings. They stay null until InitFilter, FilterAndTriggerAction or
        /// LoadFilterConfig creates them, and they can go back to null when the dialog is cancelled
        /// with no earlier filter.
        /// </summary>
        private FilterAndTriggerViewModel _filterAndTrigger;

        /// <summary>
        /// Backs SuperImposeEnable, the enabled state of the superimpose command, not whether a
        /// trace is superimposed.
        /// </summary>
        private bool _superimpose;
        #endregion   

        /// <summary>
        /// The default colors
        /// </summary>
        public Color[] DefaultColors = { (Color)ColorConverter.ConvertFromString("#FFe48701")
                                         , (Color)ColorConverter.ConvertFromString("#FFa5bc4e")
                                         , (Color)ColorConverter.ConvertFromString("#FF1b95d9")
                                         , (Color)ColorConverter.ConvertFromString("#FFcaca9e")
                                         , (Color)ColorConverter.ConvertFromString("#FF6693b0")
                                         , (Color)ColorConverter.ConvertFromString("#FFf05e27")
                                         , (Color)ColorConverter.ConvertFromString("#FF86d1e4")
                                         , (Color)ColorConverter.ConvertFromString("#FFe4f9a0")
                                         , (Color)ColorConverter.ConvertFromString("#FFffd512")
                                         , (Color)ColorConverter.ConvertFromString("#FF75b000")
                                         , (Color)ColorConverter.ConvertFromString("#FF0662b0")
                                         , (Color)ColorConverter.ConvertFromString("#FFede8c6")
                                         , (Color)ColorConverter.ConvertFromString("#FFcc3300")
                                         , (Color)ColorConverter.ConvertFromString("#FFd1dfe7")
                                         , (Color)ColorConverter.ConvertFromString("#FF52d4ca")
                                         , (Color)ColorConverter.ConvertFromString("#FFc5e05d")
                                         , (Color)ColorConverter.ConvertFromString("#FFe7c174")
                                         , (Color)ColorConverter.ConvertFromString("#FFfff797")
                                         , (Color)ColorConverter.ConvertFromString("#FFc5f68f")
                                         , (Color)ColorConverter.ConvertFromString("#FFbdf1e6")
                                         , (Color)ColorConverter.ConvertFromString("#FF9e987d")
                                         , (Color)ColorConverter.ConvertFromString("#FFeb988d")
                                         , (Color)ColorConverter.ConvertFromString("#FF91c9e5")
                                         , (Color)ColorConverter.ConvertFromString("#FF93dc4a")
                                         , (Color)ColorConverter.ConvertFromString("#FFffb900")
                                         , (Color)ColorConverter.ConvertFromString("#FF9ebbcd")
                                         , (Color)ColorConverter.ConvertFromString("#FF009797")
                                         , (Color)ColorConverter.ConvertFromString("#FF0db2c2")
                                      };

        /// <summary>
        /// Initializes a new instance of the <see cref="MainViewModel"/> class.
        /// </summary>
        /// <param name="messageBoxProvider">provider of the message boxes</param>
        public MainViewModel(IMessageBoxProvider messageBoxProvider) : base(Messenger.Default)
        {
            // Configuration is created once here and only cleared afterwards, so it outlives every
            // Cleanup.
            Configuration = new ViewerConfiguration();
            // Taken from the MvvmLight IoC container; its MplogPath tells where the filter file is
            // saved after the filter dialog.
            _viewerModel = SimpleIoc.Default.GetInstance<CViewerModel>();
            PreviousConfiguration = new Dictionary<string, ProtocolConfiguration>();
            // Stays hidden until the viewport reports a center through ViewportCenterUpdated.
            CenterDateVisibility = Visibility.Hidden;
            // Bind the commands
            AddCursorsCommand = new RelayCommand(OnCursorsAdded);
            ChangeUnitCommand = new RelayCommand(OnUnitChangeRequested);
            ZoomFitCommand = new RelayCommand(ZoomToFit);
            ZoomInCommand = new RelayCommand(ZoomIn);
            ZoomOutCommand = new RelayCommand(ZoomOut);
            TimingAnalysisCommand = new RelayCommand(OnTimingAnalysisRequested);
            // The generic commands receive the cursor couple or cursor that the view passes as the
            // command parameter.
            RemoveCursorsCommand = new RelayCommand<CursorCoupleViewModel>(OnCursorsRemoved);
            ZoomCursorsCommand = new RelayCommand<CursorCoupleViewModel>(OnCursorsZoomed);
            GoToCursorCommand = new RelayCommand<CursorViewModel>(OnGoToCursor);
            OpenTrace = new RelayCommand(OpenTraceAction);
            SuperImpose = new RelayCommand(SuperImposeAction);
            CloseTrace = new RelayCommand(CloseTraceAction);
            LoadDecoderConfig = new RelayCommand(LoadDecoderConfigAction);
            FilterAndTrigger = new RelayCommand(FilterAndTriggerAction);
            SaveTrace = new RelayCommand(SaveTraceAction);
            SaveTraceBetweenCursors = new RelayCommand<CursorCoupleViewModel>(SaveTraceBetweenCursorsAction);
            _messageBoxProvider = messageBoxProvider;
            SuperImposeEnable = false;
            SaveEnabled = false;
            // Written to the backing field, so no change notification is raised for it here,
            // unlike SaveEnabled just above.
            _saveBetweenCursorsEnabled = false;
            _lastTraceSuperimposed = false;
            // An empty list makes AddProtocol show every protocol rather than hide them all.
            UnLookConfiguration = new List<string>();
            activateMinimap = MPManagerIniFile.Instance.ViewerAvticateMinimap;
            // Assigned to the field, not through FrequencyCarrier, because that setter runs
            // UpdateUnitChange, which needs TraceContainterVM and that does not exist yet.
            _frequencyCarrier = 13560000;
        }

        /// <summary>
        /// Handles LoadCompleteMessage, registered in ReinitDatas. Superimposing is enabled only
        /// after a correct load that was not itself a superimposition, so a superimposed result
        /// cannot be superimposed again from here.
        /// </summary>
        private void OnTraceLoaded(LoadCompleteMessage obj)
        {
            _lastTraceSuperimposed = obj.FromSuperimpose ;
            if (obj.CorrectlyLoaded)
            {
                SuperImposeEnable = !_lastTraceSuperimposed ;
            }
            else
            {
                SuperImposeEnable = false;
            }
            // Saving is enabled after any load, including one reported as not correctly loaded.
            SaveEnabled = true ;
          
        }

        /// <summary>
        /// creates the event stores
        /// </summary>
        private void InitStores()
        {
            // Called by Cleanup right before ReinitDatas, which hands these two new stores to the
            // new container, grid and viewport code.
            _highLevelEventStore = new HighLevelEventStore();
            _lowLevelEventStore = new LowLevelEventStore(this);
            // A change of CanConvertToEtu on the store runs OnEtuChanged, which picks ETU or
            // per-Fc mode for the new trace.
            _lowLevelEventStore.CanConvertToEtuChanged += OnEtuChanged;
            _lowLevelEventStore.IsQiTraceChanged += OnIsQiTraceChanged;
        }

        /// <summary>
        /// zoom to fit command
        /// </summary>
        private void ZoomToFit()
        {
            // Before the first Cleanup, or between CloseTraceAction and the rebuild, there is
            // nothing to fit.
            if(_highLevelEventStore ==null || _viewportData == null)
                return;

            // Only the high-level store sets the fit range; RecomputeViewPort uses both stores
            // plus a margin.
            var firstStart = _highLevelEventStore.FirstStartInTime;
            var lastEnd = _highLevelEventStore.LastEndInTime;

            // Don't trigger a refresh if all data are END field. 
            if (Math.Abs(firstStart - lastEnd) > 0.1)
            {
                // A span of 0.1 or less is not applied; for example a first start of 200 and a
                // last end of 200.05 leaves the interval unchanged.
                _viewportData.SetInterval(firstStart, lastEnd);                
            }
            // Clearing IsZoomed lets the next RecomputeViewPort reset the interval to the full
            // padded range again.
            ViewportData.IsZoomed = false ;
        }

        /// <summary>
        /// zoom in command
        /// </summary>
        private void ZoomIn()
        {

            // ViewportData is created by ReinitDatas, so this needs a Cleanup to have run first.
            ViewportData.ZoomIn() ;

        }

        /// <summary>
        /// zoom out command
        /// </summary>
        private void ZoomOut()
        {

            ViewportData.ZoomOut();

        }

        public ICommand ZoomFitCommand { get; private set; }

        public ICommand ZoomInCommand { get; private set; }

        public ICommand ZoomOutCommand { get; private set; }
        #region Commands

        #region Commands Objects definition
        public RelayCommand<RoutedEventArgs> LoadEventsCommand { get; protected set; }

        public RelayCommand AddCursorsCommand { get; protected set; }

        public RelayCommand ChangeUnitCommand { get; protected set; }

        public RelayCommand TimingAnalysisCommand { get; protected set; }

        public RelayCommand<CursorCoupleViewModel> RemoveCursorsCommand { get; protected set; }

        public RelayCommand<CursorCoupleViewModel> ZoomCursorsCommand { get; protected set; }

        public RelayCommand<CursorCoupleViewModel> SaveTraceBetweenCursors { get; protected set; }

        public RelayCommand<CursorViewModel> GoToCursorCommand { get; protected set; }

        
        /// <summary>
        /// Open trace command
        /// </summary>
        public RelayCommand OpenTrace { get; private set; }

        /// <summary>
        /// Superimpose command
        /// </summary>
        public RelayCommand SuperImpose { get; private set; }

        /// <summary>
        /// Close trace command
        /// </summary>
        public RelayCommand CloseTrace { get; private set; }

        /// <summary>
        /// Save trace command
        /// </summary>
        public RelayCommand SaveTrace { get; private set; }

        /// <summary>
        /// Load low level command
        /// </summary>
        public RelayCommand LoadLowLevel { get; private set; }

        /// <summary>
        /// Filter and trigger command
        /// </summary>
        public RelayCommand FilterAndTrigger { get; private set; }

       
        #endregion

       

        #region additionnal Properties

        /// <summary>
        /// Set false when a trace is opened, superimposed or closed, and true by OnTraceLoaded.
        /// </summary>
        public bool SaveEnabled
        {
            get { return _saveEnabled; }
            set
            {
                _saveEnabled = value;

                RaisePropertyChanged("SaveEnabled");
            }
        }

        /// <summary>
        /// True once a cursor couple exists; cleared when the last couple is removed, on open,
        /// superimpose and close, and in ReinitDatas.
        /// </summary>
        public bool SaveBetweenCursorsEnabled
        {
            get { return _saveBetweenCursorsEnabled; }
            set
            {
                _saveBetweenCursorsEnabled = value;

                RaisePropertyChanged("SaveBetweenCursorsEnabled");
            }
        }

        /// <summary>
        /// True after a correct non-superimposed load, or after saving a trace that was not
        /// superimposed; opening, superimposing and closing set it false.
        /// </summary>
        public bool SuperImposeEnable
        {
            get { return _superimpose; }
            set
            {
                _superimpose = value;

                RaisePropertyChanged("SuperImposeEnable");
            }
        }

        /// <summary>
        /// Load decoder config command
        /// </summary>
        public RelayCommand LoadDecoderConfig { get; private set; }

        /// <summary>
        /// the Timeunit value of the timerule
        /// 
        /// </summary>
        public Timeunit Timeunit
        {
            // Unit shown on the time ruler; the IsEtuActivated and IsPerFcActivated setters and
            // ChangeTimeUnit write it.
            get { return _timeunit; }
            set
            {
                _timeunit = value;

                RaisePropertyChanged("Timeunit");
            }
        }
        #endregion


        #endregion

        /// <summary>
        /// Action when the decoder config is to load
        /// </summary>
        private void LoadDecoderConfigAction()
        {
            // MvvmLight runs the registered handlers during Send, so any decoder change they make
            // is already visible to InitFilter below.
            Messenger.Default.Send(new DecoderConfigMessage()); 
            

            // With no filter yet nothing is rebuilt; the first use of ProtocolFilters or the
            // filter dialog builds one from the decoders loaded then.
            if (_filterAndTrigger == null)
            {
                    return;
            }
            // The existing filter is replaced by a fresh one, so earlier selections are dropped
            // and its lists match the current decoders.
            InitFilter();
        }

        /// <summary>
        /// Builds a new filter with the reader and card frame lists of every loaded decoder and
        /// default triggers: CRC error off, power on and power off off, reader and card detection
        /// on.
        /// </summary>
        private void InitFilter()
        {
            _filterAndTrigger = new FilterAndTriggerViewModel();

            _filterAndTrigger.FilenameTrace = Filename;

            foreach (CDecoder decoder in CDecodersManager.DecodersManager.Decoders)
            {
                _filterAndTrigger.AddListOfReaderFrameInFilter(decoder.Name, decoder.GetReaderFrames());
                _filterAndTrigger.AddListOfCardFrameInFilter(decoder.Name, decoder.GetCardFrames());
            }

            // Each default is applied only if the new view model left that trigger list null.
            if (_filterAndTrigger.ErrorTrigger == null)
                _filterAndTrigger.ErrorTrigger = new ObservableCollection<FilterTriggerDictionary>() { new FilterTriggerDictionary() { Key = "CRC", Value = false } };

            if (_filterAndTrigger.FieldTrigger == null)
                _filterAndTrigger.FieldTrigger = new ObservableCollection<FilterTriggerDictionary>() { new FilterTriggerDictionary() { Key = "Power On", Value = false }, new FilterTriggerDictionary() { Key = "Power Off", Value = false } };

            if (_filterAndTrigger.DetectionFramesTrigger == null)
                _filterAndTrigger.DetectionFramesTrigger = new ObservableCollection<FilterTriggerDictionary>() { new FilterTriggerDictionary() { Key = "Reader", Value = true }, new FilterTriggerDictionary() { Key = "Card", Value = true } };
        }
        
        public bool HasOpenedTrace { get; set; }

        /// <summary>
        /// Edits the current filter in place in a modal dialog; a clone taken first is what
        /// restores the earlier state if the dialog is cancelled.
        /// </summary>
        private void FilterAndTriggerAction()
        {
            FilterAndTriggerViewModel old = null;
            if (_filterAndTrigger == null)
            {
                _filterAndTrigger = new FilterAndTriggerViewModel();

                _filterAndTrigger.FilenameTrace = Filename ;
            }
            else
            {
                old = _filterAndTrigger.Clone() ;
               
            }

            foreach (CDecoder decoder in CDecodersManager.DecodersManager.Decoders)
            {
                // Decoders already present by name keep their entries and selections; only
                // decoders that have no entry yet get their frame lists appended.
                if (_filterAndTrigger.ProtocolFilterList.FirstOrDefault(p => p.Name == decoder.Name) == null)
                {
                    _filterAndTrigger.AddListOfReaderFrameInFilter(decoder.Name, decoder.GetReaderFrames());
                    _filterAndTrigger.AddListOfCardFrameInFilter(decoder.Name, decoder.GetCardFrames());

                }
            }

            if (_filterAndTrigger.ErrorTrigger == null)
                _filterAndTrigger.ErrorTrigger = new ObservableCollection<FilterTriggerDictionary>() {new FilterTriggerDictionary() {Key = "CRC", Value = false}};

            if (_filterAndTrigger.FieldTrigger == null)
                _filterAndTrigger.FieldTrigger = new ObservableCollection<FilterTriggerDictionary>() {new FilterTriggerDictionary() {Key = "Power On", Value = false}, new FilterTriggerDictionary(){Key="Power Off",Value=false}};

            if (_filterAndTrigger.DetectionFramesTrigger == null)
                _filterAndTrigger.DetectionFramesTrigger = new ObservableCollection<FilterTriggerDictionary>() { new FilterTriggerDictionary() { Key = "Reader", Value = true }, new FilterTriggerDictionary() { Key = "Card", Value = true } };

            FilterAndTriggerView view = new FilterAndTriggerView() {DataContext = _filterAndTrigger};

            try
            {
                // ShowModal blocks until the dialog closes; the view's Ok flag then tells accept
                // from cancel.
                ModalDialogTools.ShowModal(view);
                if (!view.Ok)
                {
                    // On cancel the filter goes back to the copy taken before the dialog; with no
                    // filter before, old is null and later uses start again from a new one.
                    _filterAndTrigger = old;
                }
            }
            finally
            {
                (view).Dispose();
            }

            // The filter is written beside the trace whether the dialog was accepted or cancelled,
            // as long as the trace file exists; with a null filter SaveFilterConfig returns at
            // once.
            if (_viewerModel != null && _viewerModel.MplogPath != null && File.Exists(_viewerModel.MplogPath))
            {
                SaveFilterConfig(_viewerModel.MplogPath);
            }
        }

        /// <summary>
        /// Save the filter config to the trace directory with name tracename.mplog.xml
        /// </summary>
        /// <param name="path"></param>
        public void SaveFilterConfig(string path)
        {
            // With no filter there is nothing to write and no file is created.
            if (_filterAndTrigger == null)
                return;

            // The suffix checks are case-sensitive. For example "run.mplog" and "run.mp007" lose 6
            // characters to give "run" and then "run.xml"; "run.mplog2" is not matched here and
            // loses 7 characters below; "run.mpspy" keeps its suffix and becomes "run.mpspy.xml".
            if (path.EndsWith(".mplog") || path.EndsWith(".mp007"))
            {
                path = path.Remove(path.Count() - 6);
            }
            if (path.EndsWith(".mplog2"))
            {
                path = path.Remove(path.Count() - 7);
            }
            if (!path.EndsWith(".xml"))
                path += ".xml";

            // The filter view model writes the file at the mapped path.
            _filterAndTrigger.SaveFilter(path);
        }

        /// <summary>
        /// Maps the trace name to its filter file exactly as SaveFilterConfig does, then loads that
        /// file, or writes the current filter there if the file is missing.
        /// </summary>
        public void LoadFilterConfig(string filename)
        {
            string path = filename;

            if (path.EndsWith(".mplog") || path.EndsWith(".mp007"))
            {
                path = path.Remove(path.Count() - 6);
            }
            if (path.EndsWith(".mplog2"))
            {
                path = path.Remove(path.Count() - 7);
            }
            if (!path.EndsWith(".xml"))
                path += ".xml";

            if (File.Exists(path))
            {
                // An existing file replaces any filter in memory with a new one read from it.
                _filterAndTrigger = new FilterAndTriggerViewModel();
                _filterAndTrigger.LoadFilter(path);
            }
            else if (_filterAndTrigger != null)
            {
                // The original trace name is passed on, and SaveFilterConfig maps it to the same
                // .xml path again.
                SaveFilterConfig(filename);
            }

            // With no file and no filter in memory the field stays null, and a later InitFilter
            // builds the defaults.
            if (_filterAndTrigger != null)
            {
                _filterAndTrigger.FilenameTrace = filename;
            }
        }

        /// <summary>
        /// Initiates the timing analysis command
        /// </summary>
        private void OnTimingAnalysisRequested()
        {
            // Fetched again so the analysis uses the MplogPath of the trace loaded now rather than
            // the one seen at construction.
            _viewerModel = SimpleIoc.Default.GetInstance<CViewerModel>();
            CTimingsAnalyseModel modelAnalyse = new CTimingsAnalyseModel() { MplogPath = _viewerModel.MplogPath };
            // The controller gets the analysis model and this view model; it is not kept in a
            // field here.
            new WpfTimingAnalysisController(modelAnalyse, this);
        }

        /// <summary>
        /// Action when unit is to change
        /// </summary>
        private void OnUnitChangeRequested()
        {
            // can't change if contactless trace
            if (IsContactLessTrace && IsEtu)
                return;

            // A trace that can convert to ETU toggles ETU, any other trace toggles per-Fc. For
            // example, on a contact ETU trace with ETU off, one press sets IsEtuActivated true and
            // Timeunit becomes Etu, and UpdateUnitChange then sets the viewport unit to ETU.
            if (IsEtu)
                IsEtuActivated = !IsEtuActivated ;
            else
                IsPerFcActivated = !IsPerFcActivated ;

            // Runs after the toggle so the viewport, lists and cursors pick up the new flag.
            UpdateUnitChange();
        }

        /// <summary>
        /// Pushes the current unit flags to the viewport, the filtered trace list and the cursors.
        /// It dereferences TraceContainterVM, so it needs ReinitDatas to have run first.
        /// </summary>
        private void UpdateUnitChange()
        {
            if (IsEtu)
            {
                // Stored so that OnEtuChanged can restore the same choice for the next ETU-capable
                // trace.
                CPersistentContext.IsEtuTest = IsEtuActivated;

                TraceContainterVM.Viewport.CurrentUnit = (IsEtuActivated) ? TimeUnit.ETU : TimeUnit.US ;

                // The list is refreshed and the viewport change raised only after the new unit is
                // set, so both redraw in it.
                _traceContainterVM.RefreshFilteredTraceList();
                _traceContainterVM.Viewport.OnViewportChanged();
            
                // Cursors get the unit through their own message after the viewport is updated.
                Messenger.Default.Send(new CursorUnitChangedMessage(IsEtuActivated, IsPerFcActivated, FrequencyCarrier));
            }
            else
            {
                //save activation
                CPersistentContext.IsPerFrequency = IsPerFcActivated;
                // The frequency is saved only in this branch, so on an ETU-capable trace a new
                // frequency is not saved here.
                CPersistentContext.FrequencyCarrier = FrequencyCarrier;

                // This branch also sends UnitChangedMessage before it touches the viewport, which
                // the ETU branch does not.
                Messenger.Default.Send(new UnitChangedMessage(IsEtuActivated, IsPerFcActivated, FrequencyCarrier));

                // Fc is assigned before CurrentUnit, so the viewport already holds the carrier
                // when its unit changes.
                TraceContainterVM.Viewport.Fc = FrequencyCarrier;

                TraceContainterVM.Viewport.CurrentUnit = (IsPerFcActivated) ? TimeUnit.PerFc : TimeUnit.US;

                _traceContainterVM.RefreshFilteredTraceList();
                _traceContainterVM.Viewport.OnViewportChanged();

                Messenger.Default.Send(new CursorUnitChangedMessage(IsEtuActivated, IsPerFcActivated, FrequencyCarrier));

            }
            
        }

        /// <summary>
        /// Save trace
        /// </summary>
        private void SaveTraceAction()
        {
            // The message carries the displayed file name; after it, superimposing is enabled
            // again unless the last load was itself a superimposition.
            Messenger.Default.Send(new SaveTraceMessage(Filename));
            if (!_lastTraceSuperimposed)
                SuperImposeEnable = true;
        }

        /// <summary>
        /// Save trace between cursors
        /// </summary>
        private void SaveTraceBetweenCursorsAction(CursorCoupleViewModel cursorCoupleViewModel)
        {
            // Equal dates send nothing. Otherwise the dates go out in first-cursor, second-cursor
            // order, even when the second is earlier.
            if (cursorCoupleViewModel.FirstCursor.ViewportCursorViewModel.Date != cursorCoupleViewModel.SecondCursor.ViewportCursorViewModel.Date)
            {
                Messenger.Default.Send(new SaveTraceBetweenCursorsMessage(Filename, cursorCoupleViewModel.FirstCursor.ViewportCursorViewModel.Date, cursorCoupleViewModel.SecondCursor.ViewportCursorViewModel.Date));
            }
        }

        /// <summary>
        /// return true if an option allow us to save File
        /// </summary>
        public bool SaveTraceVisibility
        {
            get
            {
                // Reflects the save-cut-trace option of SavePartOfTraceTool; no change
                // notification is raised for it, so bindings see a new value only when they read
                // it again.
                switch (SavePartOfTraceTool.Instance.IsEnableSaveCutTrace)
                {
                    case true:
                        return true;

                    case false:
                        return false;

                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// Close Trace
        /// </summary>
        private void CloseTraceAction()
        {
            // Sent before the loading check, so while loading the message acts as the cancel
            // request that CloseTraceLabel offers, and nothing else is done.
            Messenger.Default.Send(new CloseTraceMessage(IsLoading));
            if (IsLoading)
                return;

            SuperImposeEnable = false;
            SaveEnabled = false;
            SaveBetweenCursorsEnabled = false;

            // Blocks the calling thread for half a second before the teardown below.
            Thread.Sleep(500);
            // Setting the property to null first notifies the bindings; the old list is kept aside
            // and cleaned up after the Cleanup pass, which releases the lanes they share first.
            var protocolListData = _protocolListData;
            ProtocolListData = null;
            if (_viewportData != null)
            {
                // The viewport is cleaned and dropped here, so the ViewportData check in
                // CleanUpData finds null and skips it.
                _viewportData.Cleanup() ;
                _viewportData = null;
            }
            if (_cursorsData != null)
            {
                // Emptied and dropped; ReinitDatas assigns a new collection during Cleanup.
                _cursorsData.Clear();
                _cursorsData = null;
            }
            if(_highLevelEventStore != null)
            {
                // Events are cleared first, then the rest of the store, before the reference is
                // dropped.
                _highLevelEventStore.ClearEvents();
                _highLevelEventStore.Clear();
                _highLevelEventStore = null;
            }
            // Dropped without clearing; InitStores inside Cleanup creates a new low-level store.
            _lowLevelEventStore = null;

            // Rebuilds an empty state: new stores, an empty configuration, new child view models
            // and fresh message registrations.
            Cleanup();

            if (protocolListData != null)
            {
                protocolListData.Cleanup() ;
            }
        }
        /// <summary>
        /// Action when trace is to open
        /// </summary>
        private void OpenTraceAction()
        {
             // Hidden until a new trace reports a viewport center, even if the dialog is
             // cancelled.
             CenterDateVisibility = Visibility.Hidden;

            // The dialog opens in the last viewer folder, or in the spy trace folder when that
            // folder no longer exists.
            string directory = CPersistentContext.ViewerDirectory;

            if (!Directory.Exists(directory))
            {
                directory = CPersistentContext.SpyTraceDirectory;
            }
            VistaOpenFileDialog openFileDialog = new VistaOpenFileDialog
                                                     {
                                                         Filter = "MPManager Spy Log File (*.mplog,*.mplog2, *.mpspy,*.mp007,*.MP7)|*.mplog;*.mplog2;*.mpspy;*.mp007;*.MP7",
                                                         InitialDirectory = Alphaleonis.Win32.Filesystem.Path.GetFullPath(directory)
                                                     };

            if (openFileDialog.ShowDialog() == true)
            {
                // The buttons stay disabled until OnTraceLoaded reports the end of loading.
                SuperImposeEnable = false;
                SaveEnabled = false;
                SaveBetweenCursorsEnabled = false;
                // Every ".mpspy" in the path is removed, so "D:\logs\a.mpspy" is sent as
                // "D:\logs\a"; other extensions pass through unchanged.
                Messenger.Default.Send(new OpenTraceMessage(openFileDialog.FileName.Replace(".mpspy", string.Empty)));
                // The chosen file's folder is remembered so the next open or superimpose dialog
                // starts there.
                AlphaFS.DirectoryInfo info = (new FileInfo(openFileDialog.FileName)).Directory;
                if (info != null) CPersistentContext.ViewerDirectory = info.FullName;
            }
        }

        /// <summary>
        /// superimpose action
        /// </summary>
        private void SuperImposeAction()
        {
            // Same folder choice as OpenTraceAction; the filter below offers fewer file types than
            // the open dialog does.
            string directory = CPersistentContext.ViewerDirectory;

            if (!Directory.Exists(directory))
            {
                directory = CPersistentContext.SpyTraceDirectory;
            }
            VistaOpenFileDialog openFileDialog = new VistaOpenFileDialog
                                                     {
                                                         Filter = "MPManager Spy Log File (*.mplog,*.mplog2, *.mpspy)|*.mplog;*.mplog2;*.mpspy",
                                                         InitialDirectory = Path.GetFullPath(directory)
                                                     };

            if (openFileDialog.ShowDialog() == true)
            {
                SaveEnabled = false;
                SuperImposeEnable = false;
                SaveBetweenCursorsEnabled = false;
                // The current trace is listed first and the added file second. The shown name has
                // its "&" doubled by the loader; the path has them single.
                string[] filenames = new[] { _filename.Replace("&&", "&"), openFileDialog.FileName };
                
                // The message path loses ".mpspy" as in OpenTraceAction, while Files holds both
                // full names, the current trace first.
                Messenger.Default.Send(new SuperimposeMessage(openFileDialog.FileName.Replace(".mpspy", string.Empty)){Files=filenames});
                AlphaFS.DirectoryInfo info = (new FileInfo(openFileDialog.FileName)).Directory;
                if (info != null) CPersistentContext.ViewerDirectory = info.FullName;
            }
        }

        #region properties

        /// <summary>
        /// Gets a value indicating whether the current <see cref="MainViewModel"/> is etu.
        /// </summary>
        public bool IsEtuActivated
        {
            get { return _isEtuActivated; }
            set
            {
                // The old value is kept so the message carries the old and new pair. The message
                // is sent even when the value does not change, for example false to false.
                bool wasEtuActivated = _isEtuActivated;
                _isEtuActivated = value;
                // Switching ETU off falls back to the unit of the opened trace, which
                // ChangeTimeUnit stores.
                Timeunit = value ? Timeunit.Etu : TimeUnitTraceBase;
                Messenger.Default.Send(new EtuChangedMessage(wasEtuActivated, value, "IsEtuActivated"));
                    
                RaisePropertyChanged("IsEtuActivated");
            }
        }

        /// <summary>
        /// Timeunit value for the currently opened base
        /// </summary>
        public Timeunit TimeUnitTraceBase;

        /// <summary>
        /// Backs IsPerFcActivated; OnEtuChanged restores it from CPersistentContext.IsPerFrequency
        /// for traces that cannot use ETU.
        /// </summary>
        private bool _isPerFcActivated = false ;

        /// <summary>
        /// Carrier frequency value passed to the viewport and to new cursors; the constructor gives
        /// it its first value.
        /// </summary>
        private int _frequencyCarrier;

        /// <summary>
        /// Unlike IsEtuActivated, this setter sends no message; UpdateUnitChange sends the unit
        /// messages.
        /// </summary>
        public bool IsPerFcActivated
        {
            get { return _isPerFcActivated; }
            set
            {
                _isPerFcActivated = value;
                // Switching per-Fc off falls back to the unit of the opened trace.
                Timeunit = value ? Timeunit.PerFc : TimeUnitTraceBase;
                RaisePropertyChanged("IsPerFcActivated");
            }
        }

        /// <summary>
        /// Every set, even to the same value, runs UpdateUnitChange, so it needs TraceContainterVM
        /// to exist. On an ETU-capable trace that call takes the ETU branch, which neither saves
        /// nor applies the frequency.
        /// </summary>
        public int FrequencyCarrier
        {
            get { return _frequencyCarrier; }
            set
            {
                _frequencyCarrier = value;
                RaisePropertyChanged("FrequencyCarrier");
                UpdateUnitChange();
            }
        }

        private TraceContainerViewModel _traceContainterVM;

        /// <summary>
        /// Gets or sets the value of the TraceContainterVM property.
        /// </summary>
        public TraceContainerViewModel TraceContainterVM
        {
            // Main timeline container; ReinitDatas creates it with the current stores and cursor
            // collections, and CleanUpData cleans it and sets it to null.
            get { return _traceContainterVM; }
            set
            {
                _traceContainterVM = value;
                RaisePropertyChanged("TraceContainterVM");
            }
        }

        /// <summary>
        /// Second container that shares the stores and viewport with the main one; it is created
        /// only when activateMinimap is set.
        /// </summary>
        private TraceContainerViewModel _miniMapContainterVM;

        /// <summary>
        /// Second cursor collection handed to both containers alongside CursorsData; CleanUpData
        /// cleans its couples too.
        /// </summary>
        private ObservableCollectionExtended<CursorCoupleViewModel> _cursorsDataStat;

        private TraceInfoViewModel _traceInfoViewModel;

        private ErrorsTabViewModel _errorsData;

        /// <summary>
        /// Gets or sets the value of the MiniMapContainterVM property.
        /// </summary>
        public TraceContainerViewModel MiniMapContainterVM
        {
            get { return _miniMapContainterVM; }
            set
            {
                _miniMapContainterVM = value;
                RaisePropertyChanged("MiniMapContainterVM");
            }
        }

        /// <summary>
        /// Gets or sets the value of the ViewportData property.
        /// </summary>
        public ViewportData ViewportData
        {
            // The value must not be null, because the setter subscribes to its CenterChanged.
            // CloseTraceAction clears the field directly and so avoids that.
            get { return _viewportData; }
            set
            {
                _viewportData = value;
                // Each new viewport gets the handler; ReinitDatas assigns a new one on every
                // Cleanup.
                _viewportData.CenterChanged += ViewportCenterUpdated ;
                RaisePropertyChanged("ViewportData");
            }
        }

        private void ViewportCenterUpdated(object sender, DoubleValueChangedEventArgs e)
        {
            // long.MinValue marks that there is no center. For example a NewValue of 1234.7 casts
            // to 1234, which is not MinValue, so the center date becomes Visible.
            CenterDateVisibility = (long)e.NewValue != long.MinValue ? Visibility.Visible : Visibility.Collapsed ;
            // ViewportData is raised as well so bindings to its members re-read the new center.
            RaisePropertyChanged("ViewportData");
            RaisePropertyChanged("CenterDateVisibility");
        }

        /// <summary>
        /// Plain auto-property: only ViewportCenterUpdated raises its change, so the sets in the
        /// constructor and in OpenTraceAction do not notify.
        /// </summary>
        public Visibility CenterDateVisibility { get; set; }

        /// <summary>
        /// Gets or sets the value of the ProtocolListData property.
        /// </summary>
        public ProtocolListViewModel ProtocolListData
        {
            // A new list always starts with the low level hidden; CloseTraceAction sets null here
            // to detach the bindings.
            get { return _protocolListData; }
            set
            {
                _protocolListData = value;
                if (value != null)
                {
                    value.LowLevelDisplayed = false;
                }
                RaisePropertyChanged("ProtocolListData");
            }
        }


        /// <summary>
        /// gets or sets the tab with all the statistics
        /// </summary>
        public StatisticViewModel StatisticData
        {
            get { return _statisticData; }
            set
            {
                _statisticData = value;
                RaisePropertyChanged("StatisticData");
            }
        }

        /// <summary>
        /// Gets the Trace information data containing the name of the file opened, the duration and the date.
        /// </summary>
        public TraceInfoViewModel TraceInfoViewModel
        {
            get { return _traceInfoViewModel; }
            set
            {
                _traceInfoViewModel = value;
                RaisePropertyChanged("TraceInfoViewModel");
            }
        }

        /// <summary>
        /// Errors containing the number of CRC, the number of errored APDU, and the number of timeout and notification.
        /// </summary>
        public ErrorsTabViewModel ErrorData
        {
            get { return _errorsData; }
            set
            {
                _errorsData = value;
                RaisePropertyChanged("ErrorData");
            }
        }

        /// <summary>
        /// Builds the default filter on first use. It returns a new list each call, so callers
        /// cannot change the filter's own list, though the ProtocolFilter items are shared.
        /// </summary>
        public List<ProtocolFilter> ProtocolFilters
        {
            get
            {
                if (_filterAndTrigger == null)
                    InitFilter() ;

                return _filterAndTrigger.ProtocolFilterList.ToList();
            }
        }

        /// <summary>
        /// May be null; see _filterAndTrigger.
        /// </summary>
        public FilterAndTriggerViewModel FilterAndTriggerViewModel
        {
            get
            {
                return _filterAndTrigger;
            }
        }

        #endregion

        /// <summary>
        /// Reset the StatisticsModel
        /// </summary>
        public void ResetStat()
        {

            // The flag is left as it is: a worker that has not seen its end marker is still
            // running and takes the next blocks from the queue, so no second worker is started on
            // the same statistics models.
        }

        /// <summary>
        /// adds an event {one block of event} to the StatisticsModel in order to keep states of trace
        /// </summary>
        /// <param name="cEventBlock"></param>
        /// <param name="isContinuousFlow"></param>
        public void AddDataToStatistiquesModel(CEventBlock cEventBlock, bool isContinuousFlow)
        {
            // Stored in a field: the worker reads this field for each block it processes, not a
            // value carried with the block.
            _blkIsContinousFlow = isContinuousFlow;

            CDecoder decoder = null;
            // The end marker has no decoder, so the lookup is made only for real blocks.
            if(cEventBlock.DecoderName != ViewerStringResources.EndOfDecoding)
                decoder = CDecodersManager.DecodersManager.GetDecoder(cEventBlock.DecoderName);
                                  
            if (cEventBlock.DecoderName != ViewerStringResources.EndOfDecoding)
            {
                // Blocks from unknown decoders or decoders with statistics off are dropped before
                // queueing; the end marker is always queued.
                if (decoder == null || !decoder.StatsEnabled)
                    return;
            }


            // The block is queued before the flag check so a worker that is already running picks
            // it up.
            _qBlocks.Enqueue(cEventBlock);

            lock (_lockWriting)
            {
                // A worker is already running; the block queued above is left to it.
                if (_isWritingStat)
                    return;

                // Only the caller that turns the flag from false to true starts a worker.
                _isWritingStat = true;
            }

            // The queued worker runs on a thread-pool thread, so the statistics models are updated
            // off the UI thread.
            ThreadPool.QueueUserWorkItem(w => TreatStatsRender());

          
        }

        /// <summary>
        /// Drains _qBlocks until it takes an EndOfDecoding block. When the queue is empty the loop
        /// tries again at once without waiting.
        /// </summary>
        private void TreatStatsRender()
        {
            bool end = false;
            while (!end)
            {
                CEventBlock cEventBlock;
                if (_qBlocks.TryDequeue(out cEventBlock))
                {
                    if (cEventBlock.DecoderName == ViewerStringResources.EndOfDecoding)
                    {
                        end = true;
                        // The finish message is sent from the pool thread, before the flag is
                        // cleared below.
                        Messenger.Default.Send(new RenderProcessStatsFinishMessage(this,""));
                    }
                    else
                    {
                        // The statistics get the block first, then the trace info, then the errors
                        // tab, which reads the statistics decoders after this block was added.
                        _statisticData.AddEventBlock(cEventBlock, _blkIsContinousFlow);
                        _traceInfoViewModel.AddEventBlock(cEventBlock);
                        _errorsData.AddEventBlock(_statisticData.Decoders.ToList());
                    }
                }
            }

            // Clearing the flag under the lock lets the next AddDataToStatistiquesModel call start
            // a new worker; until then, new blocks are only enqueued and picked up by the running
            // loop. A block queued after the end marker was taken found the flag still set, so a
            // new worker is started for it here.
            bool blocksLeft;
            lock (_lockWriting)
            {
                _isWritingStat = blocksLeft = !_qBlocks.IsEmpty;
            }
            if (blocksLeft)
                ThreadPool.QueueUserWorkItem(w => TreatStatsRender());
        }


        #region Config Management

        /// <summary>
        /// contains the configurations of the spy (display,setting...)
        /// </summary>
        public ViewerConfiguration Configuration { get; set; }

        /// <summary>
        /// contains the config to considering 
        /// </summary>
        public IDictionary<string, ProtocolConfiguration> PreviousConfiguration { get; set; }

        /// <summary>
        /// Protocols to show. When null or empty, every protocol is shown; otherwise AddProtocol
        /// sends the names not listed to GridData.LookProtocols.
        /// </summary>
        public List<string> UnLookConfiguration { get; set; }
        #endregion

        #region Detail Grid

        /// <summary>
        /// Value of the GridData property.
        /// </summary>
        public DetailGridViewModel GridData
        {
            get { return _gridData; }
            set
            {
                _gridData = value;
                RaisePropertyChanged("GridData");
            }
        }

        /// <summary>
        /// Cursor couples on the timelines; OnCursorsAdded inserts the newest at index 0.
        /// </summary>
        public ObservableCollectionExtended<CursorCoupleViewModel> CursorsData
        {
            get { return _cursorsData; }
            set
            {
                _cursorsData = value;
                RaisePropertyChanged("CursorsData");
            }
        }


        public ObservableCollectionExtended<CursorCoupleViewModel> CursorsDataStat
        {
            get { return _cursorsDataStat; }
            set
            {
                _cursorsDataStat = value;
                RaisePropertyChanged("CursorsDataStat");
            }
        }

        /// <summary>
        /// return true if magnetize activated (in {@link TraceContainerViewModel})
        /// </summary>
        public bool IsMagnetizable {
            // Reads the container's flag and gives false when there is no container.
            get
            {
                if (_traceContainterVM == null)
                    return false;

                return _traceContainterVM.IsMagnetizable;
            }
            set
            {
                // A set made while there is no container only raises the notification; the value
                // is not kept.
                if (_traceContainterVM != null)
                {
                    _traceContainterVM.IsMagnetizable = value;
                }
                RaisePropertyChanged("IsMagnetizable");
            }
        }

        /// <summary>
        /// True when the low-level store can convert to ETU; ReinitDatas resets that to false for
        /// every new trace.
        /// </summary>
        public bool IsEtu
        {
            get
            {
                if (_lowLevelEventStore == null)
                    return false;

                return _lowLevelEventStore.CanConvertToEtu;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the current trace is Contact less.
        /// </summary>
        public bool IsContactLessTrace
        {
            get
            {
                if (_lowLevelEventStore == null)
                    return false;

                return _lowLevelEventStore.IsContactlessTrace;
            }           
        }

        /// <summary>
        /// Gets a value indicating whether the current trace is PLC qi.
        /// </summary>
        public bool IsQiTrace
        {
            // Reads the store; OnIsQiTraceChanged raises its change when the store's flag moves.
            get
            {
                if (_lowLevelEventStore == null)
                    return false;

                return _lowLevelEventStore.IsQiTrace;
            }
        }

        private void OnIsQiTraceChanged(object sender, EventArgs e)
        {
            RaisePropertyChanged("IsQiTrace");
        }

        /// <summary>
        /// Picks the unit mode when the store's ETU capability changes. A contactless ETU trace
        /// gets both modes off. Another ETU-capable trace gets per-Fc off and ETU restored from
        /// IsEtuTest. A trace without ETU gets ETU off and per-Fc restored from IsPerFrequency.
        /// </summary>
        private void OnEtuChanged(object sender, EventArgs e)
        {
            if(IsContactLessTrace && IsEtu)
            {
                IsPerFcActivated = false;
                IsEtuActivated = false;
            }
            else
                if (IsEtu)
                {
                    IsPerFcActivated = false;
                    // Setting IsEtuActivated sends EtuChangedMessage even when it keeps its value.
                    IsEtuActivated = CPersistentContext.IsEtuTest ;
                }
                else
                {
                    IsEtuActivated = false;
                    IsPerFcActivated = CPersistentContext.IsPerFrequency;
                }

            // Saves whether the current trace is ETU-capable, which this code treats as a contact
            // trace.
            CPersistentContext.IsContactTrace = IsEtu;

            RaisePropertyChanged("IsEtu");
        }

        public bool HasC7
        {
            get
            {
                return _hasC7;
            }
            set
            {
                _hasC7 = value;
                // Notifies CanDoTimeAnalysis, which combines this flag with HasISO7816Char.
                RaisePropertyChanged("CanDoTimeAnalysis");
            }
        }

        public bool HasISO7816Char
        {
            get
            {
                return _hasIso7816Char ;
            }
            set
            {
                _hasIso7816Char = value;
                // Notifies CanDoTimeAnalysis, which combines this flag with HasC7.
                RaisePropertyChanged("CanDoTimeAnalysis");
            }
        }

        /// <summary>
        /// Gets or sets a value that states if timing analysis
        /// are available. Set to true when a new trace is loaded
        /// </summary>        
        public bool CanDoTimeAnalysis
        {
            get
            {
                // Both series must have been added to the current trace; AddProtocol sets each
                // flag when it sees "C7" or "ISO7816 Char" in any case, and ReinitDatas clears
                // both.
                return HasC7 && HasISO7816Char;
            }
        }

        /// <summary>
        /// contains the filename 
        /// </summary>
        public string Filename
        {
            // Displayed name of the trace; SuperImposeAction turns each "&&" back into "&" to use
            // it as a path.
            get { return _filename; }
            set
            {
                _filename = value; 
                RaisePropertyChanged("Filename");
            }
        }

        public bool LowLevelLoaded
        {
            get
            {
                return _lowLevelLoaded;
            }
            set
            {
                // HasToLoadLowLevel is notified too because it is derived from this flag.
                _lowLevelLoaded = value;
                RaisePropertyChanged("LowLevelLoaded");
                RaisePropertyChanged("HasToLoadLowLevel");
            }
        }

        /// <summary>
        /// when this property return true, we need a LoadLowLevelMessage to load the low level Trace
        /// </summary>
        public bool HasToLoadLowLevel
        {
            get { return !_lowLevelLoaded; }
        }

        
        
        
        
        #endregion
        
        
        /// <summary>
        /// change the traceunit
        /// </summary>
        /// <param name="timeUnit"></param>
        public void ChangeTimeUnit(Timeunit timeUnit)
        {
            // Sends the trace's base unit to the container, viewport and grid when they exist.
            if (TraceContainterVM != null)
            {
                TraceContainterVM.TimeUnit = timeUnit;
            }
            if (ViewportData != null)
                ViewportData.TraceUnit = timeUnit;

            // Stored first so that switching ETU or per-Fc off later falls back to this unit.
            TimeUnitTraceBase = timeUnit;
            Timeunit = timeUnit;
            if (GridData != null)
            {
                GridData.TraceUnit = timeUnit;
            }
        }

        public static object lockobject = new object(); 

        /// <summary>
        /// Kill all connections before deletion
        /// </summary>
        public override void Cleanup()
        {
            // The order matters: ReinitDatas needs the new stores from InitStores and an emptied
            // configuration.
            Watchlog.Start("WATCH_CLEANUP");

            // Runs base.Cleanup and tears down the old child view models while the fields still
            // point to them.
            CleanUpData();

            InitStores();

            // Only Configuration is emptied; PreviousConfiguration keeps the series settings for
            // the next trace.
            Configuration.Clear();

            ReinitDatas();

            Watchlog.Stop("WATCH_CLEANUP");
        }

        public void ReinitDatas()
        {
            // Registered again on every rebuild, because the base cleanup in CleanUpData drops
            // this view model's Messenger registrations.
            Messenger.Default.Register<LoadCompleteMessage>(this, OnTraceLoaded);
            Messenger.Default.Register<TimelineLinePositionChangeMessage>(this, NewPositionRequested);

            // Starts from an empty interval; RecomputeViewPort below widens it only if the new
            // stores already report a range.
            this.ViewportData = new ViewportData(0, 0, 0, 0);
            CursorsData = new ObservableCollectionExtended<CursorCoupleViewModel>();
            CursorsDataStat = new ObservableCollectionExtended<CursorCoupleViewModel>();            
            SaveBetweenCursorsEnabled = false;
            RecomputeViewPort();
            
            // The main container is built with the flag true, the minimap with false; both share
            // the stores, viewport and cursor collections.
            TraceContainterVM = new TraceContainerViewModel(_highLevelEventStore, _lowLevelEventStore, true, _viewportData, CursorsData, CursorsDataStat);
            // Detail requests from the timelines are forwarded to the grid; CleanUpData detaches
            // this handler.
            TraceContainterVM.DetailsRequested+=TraceContainterVM_DetailsRequested;

            if (activateMinimap)
            {
                MiniMapContainterVM = new TraceContainerViewModel(_highLevelEventStore, _lowLevelEventStore, false, _viewportData, CursorsData, CursorsDataStat);
            }
            // Set after the container exists, since the setter only stores the value on a
            // container.
            IsMagnetizable = true;            
            // The protocol list works on the main container's AllTracesCollection.
            ProtocolListData = new ProtocolListViewModel(TraceContainterVM.AllTracesCollection, Configuration, _messageBoxProvider);
            StatisticData = new StatisticViewModel(this, Configuration);
            TraceInfoViewModel = new TraceInfoViewModel();
            ErrorData = new ErrorsTabViewModel(Configuration);
            List<string> groups = null;
            List<SortDescription> sortList = null;
            // The first time, the default groups and sorts are copied into local lists; on later
            // rebuilds the defaults are written onto the old grid, which carries them to the new
            // one through the fallback below.
            if (GridData == null)
            {
                if (Configuration.DefaultConfigurations.GroupsList != null && Configuration.DefaultConfigurations.GroupsList.Count > 0)
                {
                    groups = Configuration.DefaultConfigurations.GroupsList.ToList();
                }
            }
            else
            {
                if (Configuration.DefaultConfigurations.GroupsList != null && Configuration.DefaultConfigurations.GroupsList.Count > 0)
                {
                    GridData.Groups = Configuration.DefaultConfigurations.GroupsList;
                }
            }
            if (GridData == null)
            {
                if (Configuration.DefaultConfigurations.SortList != null && Configuration.DefaultConfigurations.SortList.Count > 0)
                {
                    sortList = Configuration.DefaultConfigurations.SortList.ToList();
                }
            }
            else
            {
                if (Configuration.DefaultConfigurations.SortList != null && Configuration.DefaultConfigurations.SortList.Count > 0)
                {
                    GridData.Sorts = Configuration.DefaultConfigurations.SortList;
                }
            }
            // Local lists win; otherwise the old grid's groups and sorts carry over. For example,
            // default groups of ["A"] on the first build give ["A"], and a later rebuild with no
            // defaults reuses the previous grid's groups.
            GridData = new DetailGridViewModel(_highLevelEventStore, Configuration, (groups != null && groups.Count > 0) ? groups : (GridData == null) ? null : GridData.Groups, (sortList != null && sortList.Count > 0) ? sortList : (GridData == null) ? null : GridData.Sorts);
            // Tells listeners which groups the new grid uses.
            Messenger.Default.Send(new GridResetMessage(GridData.Groups));
            // keep the key input bindings
            GridData.SubscribeToInputKeyBindings(TraceContainterVM);

            // Reset on the new store so that the next trace's loading decides ETU and Qi mode
            // again.
            _lowLevelEventStore.CanConvertToEtu = false;
            _lowLevelEventStore.IsQiTrace = false;
            HasC7 = false;
            HasISO7816Char = false;
            Messenger.Default.Send(new DataResetMessage());

            // reinet lastModifications
            if (ViewportData != null)
            {
                // Clears the viewport's previous changes after all the new view models are
                // attached.
                ViewportData.Reinit();
            }
        }

        /// <summary>
        /// kill trace connections and intialize datacontext
        /// </summary>
        private void CleanUpData()
        {
            // base cleanup
            base.Cleanup();

            // The viewport is cleaned but the field is kept; ReinitDatas replaces it.
            if (ViewportData != null)
            {
                ViewportData.Cleanup();                
            }
            if (CursorsData != null)
            {
                // Each couple is cleaned before the collection is emptied.
                foreach (CursorCoupleViewModel cursorCouple in CursorsData)
                {
                    cursorCouple.Cleanup();
                }
                CursorsData.Clear();
            }
            if (CursorsDataStat != null)
            {
                foreach (CursorCoupleViewModel cursorCouple in CursorsDataStat)
                {
                    cursorCouple.Cleanup();
                }
                CursorsDataStat.Clear();
            }

            // The handler is detached before the container is cleaned and then dropped.
            if (TraceContainterVM != null)
            {
                TraceContainterVM.DetailsRequested -= TraceContainterVM_DetailsRequested;
                TraceContainterVM.DetailsRequested -= TraceContainterVM_DetailsRequested;
                TraceContainterVM.Cleanup();
            }
            if (MiniMapContainterVM != null)
            {
                MiniMapContainterVM.Cleanup();
            }

            if (TraceContainterVM != null)
            {
                TraceContainterVM.DetailsRequested -= TraceContainterVM_DetailsRequested;
                TraceContainterVM = null;
            }

            // The minimap is dropped whether or not it existed.
            MiniMapContainterVM = null;        

            // Uses the field; CloseTraceAction has already cleared it when it closes a trace.
            if (_protocolListData != null)
            {
                _protocolListData.Cleanup();
            }

            if (StatisticData != null)
            {
                StatisticData.Cleanup();
            }

            if (TraceInfoViewModel != null)
            {
                TraceInfoViewModel.Cleanup();
            }
            
            if (ErrorData != null)
            {
                ErrorData.Cleanup();
            }

            // The grid is cleaned but kept, because ReinitDatas still reads its Groups and Sorts
            // when building the new one.
            if (GridData != null)
            {
                GridData.Cleanup();
            }
        }

        void TraceContainterVM_DetailsRequested(object sender, DetailsEventArgs e)
        {
            if (GridData != null)
            {
                // Shows the element chosen on a timeline in the grid; nothing is shown when there
                // is no grid.
                GridData.SetDetailsForEvent(e.RequestedElement);
            }
        }

        private void RecomputeViewPort()
        {
            if(_lowLevelEventStore == null || _highLevelEventStore == null)
                return ;
            
            // The earliest start of both stores. The margin below scales the value itself, not the
            // span. For example, a first start of 1000 and a last end of 5000 give a start of 950,
            // an end of 5250 and a duration of 4300; 1,000,000 and 1,000,100 give 950,000 and
            // 1,050,105.
            double start = Math.Min(_lowLevelEventStore.FirstStartInTime, _highLevelEventStore.FirstStartInTime);

            // padding on data start side (5% of data)
            start = (1.0 - WindowMargin)*(start);

            double end = Math.Max(_lowLevelEventStore.LastEndInTime, _highLevelEventStore.LastEndInTime);

            // padding on data end side (5% of data)
            end = (1.0 + WindowMargin) * (end);

            double duration = end-start;

            // compute ViewportData parameters
            if (double.IsInfinity(start) || duration <= 0.0)
                return ;

            if (_viewportData == null)
                return;

            // The data and ETU extents are updated even when the user has zoomed, so only the
            // visible interval is kept.
            _viewportData.DataStart = start;
            ViewportData.EtuStart = _lowLevelEventStore.FirstEtu;
            // ETU duration is the low-level store's last ETU minus its first.
            ViewportData.EtuDuration = _lowLevelEventStore.LastEtu - _lowLevelEventStore.FirstEtu;
            _viewportData.DataDuration = duration;

            // a zoom has been done outside this method ; dont reinit
            if (ViewportData.IsZoomed)
                return;

            // Shows the whole padded range only when no zoom has been made.
            _viewportData.SetInterval(start, end);
        }

        /// <summary>
        /// allow us to refresh grid
        /// </summary>
        public void RefreshGrid()
        {
            // Needs GridData, which exists after the first Cleanup.
            GridData.ForceRefresh();
        }

        /// <summary>
        /// refresh viewer
        /// </summary>
        public void RefreshViewer()
        {
            // Updates the data extents, and the interval too when there is no zoom.
            RecomputeViewPort();
        }


        /// <summary>
        /// add protocol
        /// </summary>
        /// <param name="serieName"></param>
        /// <param name="visibility"></param>
        /// <param name="levelDisplay"></param>
        /// <param name="forcedVisibility"></param>
        /// <param name="thresholds"></param>
        public void AddProtocol(string serieName, Visibility visibility, ProtocolConfiguration.DataLevelDisplay levelDisplay, bool  forcedVisibility,int? thresholds)
        {
            // Visibility comes from the caller unless the default configuration names the series,
            // which then wins and stops PreviousConfiguration from overriding it below.
            var viewVisibility = visibility;
            bool alreadyInConfigFile = false;
            if (Configuration.DefaultConfigurations.Dictionary.ContainsKey(serieName))
            {
                viewVisibility = Configuration.DefaultConfigurations.Dictionary[serieName].Visibility;
                alreadyInConfigFile = true;
            }

            // is it C7
            if (!HasC7 && string.Compare(serieName, "C7", StringComparison.OrdinalIgnoreCase) == 0)
            {
                HasC7 = true;
            }

            // is it ISO7816Char
            if (!HasISO7816Char && string.Compare(serieName, "ISO7816 Char", StringComparison.OrdinalIgnoreCase) == 0)
            {
                HasISO7816Char = true;
            }

            // Shown when the list is null or empty or names this series; otherwise the series only
            // goes to the grid's LookProtocols.
            if (UnLookConfiguration == null || UnLookConfiguration.Count == 0 || (UnLookConfiguration != null && UnLookConfiguration.Contains(serieName)))
            {
                if (!alreadyInConfigFile && PreviousConfiguration != null)
                {
                    if (PreviousConfiguration.Count > 0 && PreviousConfiguration.ContainsKey(serieName))
                    {
                        // A series left out of the defaults reuses the visibility it had in an
                        // earlier trace, unless forcedVisibility makes it Visible. For example a
                        // previous Hidden with forcedVisibility false stays Hidden.
                        viewVisibility = forcedVisibility ? Visibility.Visible : PreviousConfiguration[serieName].Visibility;
                    }
                }
                // The series is added to Configuration before it is read back by name below.
                Configuration.AddProtocol(viewVisibility, serieName, levelDisplay);

                if (PreviousConfiguration != null)
                {
                    if (!PreviousConfiguration.ContainsKey(serieName))
                    {
                        // PreviousConfiguration is not cleared in Cleanup, so this entry carries
                        // the series settings to the next trace opened.
                        PreviousConfiguration.Add(serieName, Configuration[serieName]);
                    }
                    else
                    {
                        PreviousConfiguration[serieName] = Configuration[serieName];
                    }
                }

                if (_traceContainterVM != null)
                {
                    // Timelines for the series are added to each existing container with the given
                    // thresholds.
                    _traceContainterVM.AddLine(Configuration[serieName], thresholds);
                }

                if (_miniMapContainterVM != null && activateMinimap)
                {
                    _miniMapContainterVM.AddLine(Configuration[serieName], thresholds);
                }
            }
            else
            {
                // if the protocol is to look, add it to unlook menuitem
                GridData.LookProtocols.Add(serieName);
            }
        }

        private void NewPositionRequested(TimelineLinePositionChangeMessage msg)
        {

            // Only changes of a timeline's Order are handled, and negative new orders are ignored.
            if (msg.PropertyName != "Order")
            {
                return;
            }
            if (msg.NewValue >= 0)
            {
                // The orders are rewritten on a pool task; the refresh of the containers and the
                // protocol list is sent through CrossThreadUtility.
                Action doNextAction = () =>
                                         {
                                             if (msg.OldValue < msg.NewValue)
                                             {
                                                 List<TraceViewModel> affectedTraces = new List<TraceViewModel>();

                                                 // Traces whose order lies between the old and new
                                                 // value are collected in the order SortedTraceList
                                                 // gives them.
                                                 foreach (var traceViewModel in TraceContainterVM.SortedTraceList)
                                                 {
                                                     TraceViewModel trace = traceViewModel as TraceViewModel;
                                                     if ((trace != null) && (trace.Configuration.Order >= msg.OldValue) && (trace.Configuration.Order <= msg.NewValue))
                                                     {
                                                         affectedTraces.Add(trace);
                                                     }
                                                 }
                                                 // Moving down, if the list gives orders 1, 2, 3 for
                                                 // a move from 1 to 3, each later trace takes the
                                                 // order of the one before it, leaving 2 and 3 as 1
                                                 // and 2, and the first collected trace gets 3.
                                                 for (int i = affectedTraces.Count - 1; i >= 1; i--)
                                                 {
                                                     affectedTraces[i].Configuration.Order = affectedTraces[i - 1].Configuration.Order;
                                                 }
                                                 affectedTraces[0].Configuration.Order = msg.NewValue;

                                                 CrossThreadUtility.InvokeAction(delegate
                                                                                     {
                                                                                         // Only the protocol of the moved trace is refreshed
                                                                                         // in the containers; the whole protocol list view is
                                                                                         // refreshed.
                                                                                         TraceContainterVM.RefreshVm(affectedTraces[0].ProtocolName);
                                                                                         if (activateMinimap)
                                                                                         {
                                                                                             MiniMapContainterVM.RefreshVm(affectedTraces[0].ProtocolName);
                                                                                         }
                                                                                         ProtocolListData.TimelinesData.Refresh() ;
                                                                                     });
                                                 

                                             }
                                             else
                                             {
                                                 List<TraceViewModel> affectedTraces = new List<TraceViewModel>();
                                                 foreach (var traceViewModel in TraceContainterVM.SortedTraceList)
                                                 {
                                                     TraceViewModel trace = traceViewModel as TraceViewModel;

                                                     // This branch also handles equal old and new values,
                                                     // which collect only traces at that order.
                                                     if ((trace != null) && (trace.Configuration.Order <= msg.OldValue) && (trace.Configuration.Order >= msg.NewValue))
                                                     {
                                                         affectedTraces.Add(trace);
                                                     }
                                                 }

                                                 // Moving up from 3 to 1 with orders 1, 2, 3, each
                                                 // trace takes the next one's order, giving 2 and 3,
                                                 // and the last collected trace gets 1.
                                                 for (int i = 0; i < affectedTraces.Count - 1; i++)
                                                 {
                                                     affectedTraces[i].Configuration.Order = affectedTraces[i + 1].Configuration.Order;
                                                 }
                                                 affectedTraces[affectedTraces.Count - 1].Configuration.Order = msg.NewValue;

                                                 CrossThreadUtility.InvokeAction(delegate
                                                                                     {
                                                                                         TraceContainterVM.RefreshVm(affectedTraces[affectedTraces.Count - 1].ProtocolName);
                                                                                         if (activateMinimap)
                                                                                         {
                                                                                             MiniMapContainterVM.RefreshVm(affectedTraces[affectedTraces.Count - 1].ProtocolName);
                                                                                         }
                                                                                         ProtocolListData.TimelinesData.Refresh();
                                                                                     });
                                                
                                             }

                                         };
                // Started on the default scheduler, so the handler returns before the orders
                // change.
                new Task(doNextAction).Start();
            }
        }

        #region event loading

        /// <summary>
        /// Add a high level event in the trace to be drawn.
        /// </summary>
        /// <param name="eventBase">The event to be displayed</param>
        /// <param name="isLast">Last event in the stack</param>
        public void AddHighLevelEvent(CEventBase eventBase, bool isLast = false)
        {
            // The last event is added with isLast set even when its protocol has no configuration,
            // so the store is always told that loading has ended; a configured event is drawn.
            ProtocolConfiguration prot = Configuration.GetConfiguration(eventBase.ProtocolName);
            if (prot == null)
            {
                if (isLast)
                    _highLevelEventStore.AddEvent(eventBase, true);
                return;
            }
	        // Configured events are added with the end flag false whatever isLast says.
	        _highLevelEventStore.AddEvent(eventBase, false);            
        }

        /// <summary>
        /// Add a low level event in the trace to be drawn.
        /// </summary>
        /// <param name="myevent"></param>
        /// <param name="timelineEventType"></param>
        /// <param name="flushData"></param>
        public void AddLowLevelEvent(CPoint myevent, string timelineEventType, bool  flushData)
        {
            // Points whose series is not in the configuration are dropped without error, including
            // every point while the configuration is empty.
            if (Configuration == null || Configuration.Count == 0 || !Configuration.ContainsKey(timelineEventType))
            {
                return;
            }
            
            ProtocolConfiguration prot = Configuration[timelineEventType] ;

            if (prot == null)
            {
                return;
            }

            // The store gets the point with the series type from its configuration and the point's
            // own title; flushData is passed on as given.
            _lowLevelEventStore.AddEvent(myevent, prot.Type, myevent.Title, flushData) ;
        }

        /// <summary>
        /// add a low level event
        /// </summary>
        /// <param name="value"></param>
        /// <param name="date"></param>
        /// <param name="etuDate"></param>
        /// <param name="title"></param>
        /// <param name="protocol"></param>
        /// <param name="otherIndication"></param>
        /// <param name="sender"></param>
        /// <param name="isError"></param>
        /// <param name="flushData"></param>
        public void AddLowLevelEvent(double value, double date, double etuDate, string title, string protocol, byte otherIndication, byte sender, bool isError, bool flushData)
        {
            // As in the overload above, points of protocols that are not configured are dropped.
            if (Configuration == null || Configuration.Count == 0 || !Configuration.ContainsKey(protocol))
            {
                return;
            }
            
            ProtocolConfiguration prot = Configuration[protocol] ;

            if (prot == null)
            {
                return;
            }
            
            // The CPoint constructor takes the date before the value, the reverse of this method's
            // parameter order.
            var cpoint = new CPoint(date, value, etuDate) { Title = title, OtherIndication = otherIndication, Sender = sender, IsError = isError };

            _lowLevelEventStore.AddEvent(cpoint, prot.Type, cpoint.Title, flushData) ;
        }

        /// <summary>
        /// Reads the configuration entry for the key through the Configuration indexer.
        /// </summary>
        public ProtocolConfiguration GetProtocol(string key)
        {
            return Configuration[key];
        }
        #endregion

        #region cursors
        private void OnCursorsAdded()
        {
            // A cursor couple needs a timeline container and a loaded trace name.
            if (_traceContainterVM == null || Filename == null)
            {
                return;
            }

            // Couple n uses colors 2n and 2n+1 of the 28 defaults. For example, with 3 couples
            // present the new one gets indexes 6 and 7, and with 14 present the indexes wrap to 0
            // and 1.
            var firstColor = DefaultColors[(CursorsData.Count * 2) % DefaultColors.Length];
            var secondColor = DefaultColors[(1 + CursorsData.Count * 2) % DefaultColors.Length];

            var newCursor = new CursorCoupleViewModel(
                new CursorViewModel(new Model.Cursor(), _traceContainterVM.TraceList, firstColor, ViewportData, TimeUnitTraceBase, FrequencyCarrier),
                new CursorViewModel(new Model.Cursor(), _traceContainterVM.TraceList, secondColor, ViewportData, TimeUnitTraceBase, FrequencyCarrier), IsEtuActivated, TimeUnitTraceBase, IsPerFcActivated, _frequencyCarrier);

            // The newest couple is put first in the list.
            CursorsData.Insert(0, newCursor);

            // Always true after the insert, so any added couple enables saving between cursors.
            if (CursorsData.Count > 0)
            {
                SaveBetweenCursorsEnabled = true;
            }
        }

        private void OnCursorsRemoved(CursorCoupleViewModel cursorCoupleViewModel)
        {
            // The couple is removed before it is cleaned; saving between cursors is disabled once
            // none remain.
            CursorsData.Remove(cursorCoupleViewModel);
            cursorCoupleViewModel.Cleanup();

            if (CursorsData.Count <= 0)
            {
                SaveBetweenCursorsEnabled = false;
            }
        }

        private void OnCursorsZoomed(CursorCoupleViewModel cursorCoupleViewModel)
        {
            // Zooms to the span when both cursors are visible at different dates. Otherwise it
            // centers on the first visible cursor, or on the second when only that one is visible,
            // and does nothing when neither is visible.
            var firstDate = cursorCoupleViewModel.FirstCursor.ViewportCursorViewModel.Date;
            var secondDate = cursorCoupleViewModel.SecondCursor.ViewportCursorViewModel.Date;

            if (cursorCoupleViewModel.FirstCursor.Visibility == Visibility.Visible &&
                cursorCoupleViewModel.SecondCursor.Visibility == Visibility.Visible &&
                !firstDate.Equals(secondDate))
            {
                ViewportData.ScaleViewportTo(firstDate, secondDate);
            }
            else
            {
                if (cursorCoupleViewModel.FirstCursor.Visibility == Visibility.Visible)
                {
                    ViewportData.CenterViewportTo(firstDate);
                }
                else
                {
                    if (cursorCoupleViewModel.SecondCursor.Visibility == Visibility.Visible)
                    {
                        ViewportData.CenterViewportTo(secondDate);
                    }
                }
            }
        }

        private void OnGoToCursor(CursorViewModel cursor)
        {
            // Centers on the cursor's date without changing the zoom.
            ViewportData.CenterViewportTo(cursor.ViewportCursorViewModel.Date);
        }
        #endregion

        #region Progression bar on loading

        public string CloseTraceLabel
        {
            // While loading, the close command acts as a cancel, which CloseTraceAction matches by
            // only sending its message.
            get { return IsLoading ? "Cancel Trace Loading" : "Close Trace"; }
        }

        public bool IsLoading
        {
            get { return _isCurrentlyLoading; }
            set
            {
                _isCurrentlyLoading = value;
                // Only CloseTraceLabel is notified; no change notification is raised for IsLoading
                // itself.
                RaisePropertyChanged(() => CloseTraceLabel);
            }
        }

        #endregion
    }
}
