/*
 * Drives trace decoding for a viewer and routes the decoded results to its display. It loads
 * interpreter configurations into the shared decoders manager. It opens a single trace, two traces
 * superimposed, a packed two-part file or a streaming capture, and pushes filter, trigger and
 * output-strategy settings onto every decoder before decoding starts. Decoded blocks arrive in
 * DecoderHandler or DecoderHandlerStreamingMode, which add series and events to the interface,
 * count down _listDecoderUsed and signal AutoResetEvents. NotifyEndOfRendering waits on those
 * events for the grid and statistics, then raises the stop and LoadTraceFinished notifications.
 * InitWhenLoading resets the shared finish flags before each load, and an abort forces them true.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Documents;
using Alphaleonis.Win32.Filesystem;
using DecodeUtils;
using DecodeUtils.Enums;
using DecodersHandler;
using DecodersHandler.Messages;
using DecoderMPLogC.Tools;
using DecodeUtils.Events;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using LogDrawer2;
using MPManager.Messages;
using MPModel.Enums;
using MPModel.Resources;
using MPModel.Tools;
using MPModel.Tools.Benchmark;
using MPModel.Tools.ExtensionMethods;
using MPModel.Tools.Ini;
using MPModel.Tools.Wpf;
using MPModel.EventsArgs;
using MPModel.EventsArgs.Plugins;
using MPSDK;
using SymeRex.Messages;
using ViewerEventArgs = SymeRex.ViewerEventArgs;
using SymeRex.ViewModel;
using SymeRex.Resources;
using SymeRex.Utils;
using File = Alphaleonis.Win32.Filesystem.File;
using Path = Alphaleonis.Win32.Filesystem.Path;
using Directory = Alphaleonis.Win32.Filesystem.Directory;



namespace SymeRex.Business
{
    /// <summary>
    ///     Controller of the viewer.
    /// </summary>
    public abstract class CViewerControllerBase
    {
        protected const int AnimatedZoomFactorMin = 4;
        protected const int AnimatedZoomFactorMax = 32;

        public const double DateDivisor = 1000;

        [Obsolete]
        private const string EntryDecoderName = "MPLog";
        public const string SuperimposeTag = "(superimpose)";

        /// <summary>
        /// True only during the first decoding pass of LoadMplogFiles; while it is set,
        /// DecoderHandler does not display last blocks, so the end-of-decoding marker comes only
        /// from the second file's pass.
        /// </summary>
        private bool _isSuperimpose;
        /// <summary>
        /// Cleared at the start of LoadMplogFile, set in its catch, and reported as Error in the
        /// LoadTraceFinished arguments built by NotifyEndOfRendering.
        /// </summary>
        private bool _findErrorLoadTrace;

        /// <summary>
        ///     List of series being viewed.
        /// </summary>
        protected Dictionary<string, int> AvailableSeries;

        /// <summary>
        ///     Interface of the viewer.
        /// </summary>
        protected IViewerInterface Interface = null;

        /// <summary>
        ///     Main viewer window view model.
        /// </summary>
        public MainViewModel MainViewModel = null;

        /// <summary>
        /// Set true after a successful load and false on failure; LoadDecodersFromConfig reloads
        /// the current trace only while it is true.
        /// </summary>
        protected bool IsFileLoaded = false;

        /// <summary>
        /// Maps a full-duplex decoder's name to the directions seen so far, so each new direction
        /// gets its label appended only once.
        /// </summary>
        protected Dictionary<string, FullDuplexDirections> FullDuplexSeries;

        /// <summary>
        /// Next free row index for a series; ClearSeries resets it to 0 and each new
        /// non-full-duplex series takes the current value and increments it.
        /// </summary>
        protected int MaxOrdonnee;

        /// <summary>
        /// firstDir holds the first direction seen for a full-duplex decoder; secondDir starts as
        /// ESender.INVALIDDIR until a different direction arrives.
        /// </summary>
        protected class FullDuplexDirections
        {
            public ESender firstDir { get; set; }
            public ESender secondDir { get; set; }
        }

        /// <summary>
        ///     Viewer current model.
        /// </summary>
        protected CViewerModel ViewerModel = null;

        protected CViewerPluginBase ViewerPlugin = null;

        protected Color SelectedItemColor;

        public Color ProtocolsLabelColor = Color.WhiteSmoke;

        /// <summary>
        ///     Detects if a series has been selected.
        /// </summary>
        protected int SelectedIndex = -1;

        /// <summary>
        /// Backing field for SpySuperimpose; SaveLogFile reads it to choose between writing the
        /// packed two-part file and a plain copy.
        /// </summary>
        private bool _spySuperimpose = false;
        /// <summary>
        /// Set by InitWhenLoading from its argument, true only on the streaming load path.
        /// </summary>
        protected bool SpyIsStreaming = false;

        /// <summary>
        /// Taken by DecoderHandler so that only one decoded block at a time updates the series, the
        /// counters and the finish flags.
        /// </summary>
        protected object LockObj = new object();

        /// <summary>
        /// When true, CountDisabledDecodersAndConfigure initialises low-level decoding and routes
        /// entry-decoder blocks to LowLevelHandler, and NotifyEndOfRendering calls DisplayLowLevel.
        /// </summary>
        protected bool LoadLowLevel = true;

        /// <summary>
        ///     Creates a controller for the given viewer.
        /// </summary>
        /// <param name="model">Viewer current model.</param>
        protected CViewerControllerBase(CViewerModel model, CViewerPluginBase plugin)
        {
            // With FromPercent left at 0, a cut range of 0 to 100 percent makes
            // SetCutValuesToDecoder cover the whole trace by default.
            ToPercent = 100f;
            Messenger.Default.Register<CouplerChangedMessage>(this, OnCouplerChanged);


            ViewerModel = model;
            ViewerPlugin = plugin;


            // The decoders manager is a static shared instance, so interpreters are loaded from
            // configuration only while its state is still NOT_LOADED.
            if (DecodersManager.InterpretersLoadedState == DecodersHandler.CDecodersManager.EInterpretersLoadedState.NOT_LOADED)
            {
                LoadDecodersFromConfig();
            }

            // These completion messages release the grid and statistics waits in
            // NotifyEndOfRendering.
            Messenger.Default.Register<TreatDetailRowFinishMessage>(this, OnTreatDetailRow);
            Messenger.Default.Register<RenderProcessStatsFinishMessage>(this, OnProcessStatFinish);

            Messenger.Default.Register<StartStopSpyMessage>(this, OnStartStopSpy);
            Messenger.Default.Register<ShowInViewerMessage>(this, ShowInViewerMessage);

            IsDecoderRunning = false;

            IsMp007 = false;

            // The display switches are read once from the ini file here; their setters are
            // private, so later ini changes do not reach this instance.
            ViewerDisplayGrid = MPManagerIniFile.Instance.ViewerDisplayDetailGrid;
            ViewerDisplayLL = MPManagerIniFile.Instance.ViewerDisplayLowLevel;
            ViewerDisplayHL = MPManagerIniFile.Instance.ViewerDisplayHighLevel;
            ViewerDisplayStats = MPManagerIniFile.Instance.ViewerDisplayStats;
        }

        public bool ViewerDisplayGrid { get; private set; }
        public bool ViewerDisplayLL { get; private set; }
        public bool ViewerDisplayHL { get; private set; }
        public bool ViewerDisplayStats { get; private set; }

        /// <summary>
        /// Records that statistics rendering finished and wakes the stats wait loop; the event is
        /// null until the first load has created it.
        /// </summary>
        private void OnProcessStatFinish(RenderProcessStatsFinishMessage message)
        {
            _statsFinish = true;

            if (_waitStatFinish != null)
                _waitStatFinish.Set();
        }

        /// <summary>
        /// Grid completion counts only once at most one decoder is still pending; for example, with
        /// _listDecoderUsed at 2 the message is ignored, and at 1 or 0 it sets _detailFinish and
        /// releases the grid wait.
        /// </summary>
        private void OnTreatDetailRow(TreatDetailRowFinishMessage message)
        {
            if (_listDecoderUsed > 1)
                return;

            _detailFinish = true;
            if (_waitGridFinish != null)
                _waitGridFinish.Set();
        }

        /// <summary>
        /// Only start messages (Content true) act: any running decoding is aborted before the spy
        /// state is recorded.
        /// </summary>
        private void OnStartStopSpy(StartStopSpyMessage message)
        {
            if (! message.Content)
                return;

            AbortDecoding();
            ShowSpyInViewer = message.ShowInViewer;
            SpyInProgress = true;
        }

        private void ShowInViewerMessage(ShowInViewerMessage message)
        {
            ShowSpyInViewer = message.ShowInViewer;
            SpyInProgress = true;
        }

        /// <summary>
        ///     Get the name of the loaded trace.
        /// </summary>
        /// <returns>Name of the loaded trace on the viewer, could be null if a trace has been never loaded.</returns>
        /// <remarks>Pay attention the trace can be not yet loaded.</remarks>
        public string GetTraceName()
        {
            return ViewerModel.MplogPath;
        }

        /// <summary>
        ///     Changes the coupler for a new one.
        /// </summary>
        /// <param name="newCoupler">New coupler.</param>
        public void ChangeCoupler(ICoupler newCoupler)
        {
        }

        /// <summary>
        ///     %Coupler changed handler.
        /// </summary>
        /// <param name="message">Coupler changed message.</param>
        private void OnCouplerChanged(CouplerChangedMessage message)
        {
            // A null message leaves the current coupler unchanged.
            if (message == null)
            {
                return;
            }

            Coupler = message.Coupler.Cast<ICoupler>();
        }

        /// <summary>
        /// Start and end percentages of the trace cut handed to SetCutValuesToDecoder by the
        /// single-file and streaming loads.
        /// </summary>
        public float FromPercent { get; set; }
        public float ToPercent { get; set; }

        public bool SynchroInhibited { get; set; }
        public bool SynchroActive { get; set; }

        public bool FileLoaded
        {
            get { return IsFileLoaded; }
        }

        public CViewerPluginBase Plugin { get { return ViewerPlugin; } }

        public bool CancelTrace { get; set; }

        public string TemporarySuperimposedFileName
        {
            get { return ViewerModel.TemporarySuperimposedMplogPath; }
            set { ViewerModel.TemporarySuperimposedMplogPath = value; }
        }

        /// <summary>
        /// Set after a single-file decode from CurrentTraceIsSuperimposable.
        /// </summary>
        public bool IsSuperimposable { get; protected set; }

        public bool SpySuperimpose
        {
            get { return _spySuperimpose; }
            // The value is mirrored into ViewerModel.IsSuperimposed so the model's superimpose
            // flag stays equal to this controller's.
            set
            {
                _spySuperimpose = value;
                ViewerModel.IsSuperimposed = value;
            }
        }

        //Keep compatibility with mpview
        [Obsolete]
        public string BaseDecoderName
        {
            get { return EntryDecoderName; }
        }

        /// <summary>
        /// Returns the static manager, so every controller works on the same decoder set and the
        /// same entry decoder.
        /// </summary>
        public CDecodersManager DecodersManager
        {
            get { return CDecodersManager.DecodersManager; }
        }

        /// <summary>
        /// The entry decoder is the one given the input file name, aborted to stop decoding and fed
        /// the low-level handler.
        /// </summary>
        public CDecoder EntryDecoder
        {
            get { return DecodersManager.EntryDecoder; }
        }


        public IEnumerable<CDecoder> Decoders
        {
            get { return DecodersManager.Decoders; }
        }


        public ICoupler Coupler { get; set; }

        public bool ErrorFileLoad { get; set; }

        internal bool IsDecoderRunning { get; set; }

        /// <summary>
        ///     Raised after decoding is done.
        /// </summary>
        public event EventHandler<ViewerEventArgs.FinishedLoadTraceEventArgs> LoadTraceFinished;

        public IViewerInterface ViewerInterface
        {
            get { return Interface; }
        }

        public bool IsMp007 { get; set; }


        /// <summary>
        ///     Occurs when progress bar state has changed.
        /// </summary>
        public virtual event EventHandler<MPModel.EventsArgs.ProgressBarEventArgs> ProgressBarStateChange;

        #region State Changed Event

        public delegate void StateChanged(PluginEventArgs e);

        public event StateChanged OnStateChanged;

        /// <summary>
        ///     Trig the state changed event.
        /// </summary>
        /// <param name="e"></param>
        public virtual void OnProgressBarStateChange(MPModel.EventsArgs.ProgressBarEventArgs e)
        {
            // The delegate is copied first so an unsubscribe between the null check and the call
            // cannot leave a null invocation.
            var handler = ProgressBarStateChange;
            if (handler != null)
                handler(this, e);
        }

        /// <summary>
        ///     Trig the load trace finished event.
        /// </summary>
        /// <param name="e"></param>
        protected void OnLoadTraceFinished(ViewerEventArgs.FinishedLoadTraceEventArgs e)
        {
            var handler = LoadTraceFinished;
            if (handler != null)
                handler(this, e);
        }

        #endregion

        #region Save Log File

        /// <summary>
        /// Returns false at once for a blank name; otherwise ok is true only if the chosen write
        /// succeeds, and only then are the model path and the window file name switched to the new
        /// file.
        /// </summary>
        public bool SaveLogFile(string filename)
        {
            bool ok = false;
            if (string.IsNullOrWhiteSpace(filename))
                return false;

            if (_spySuperimpose)
            {
                // When both an original and a superimposed path exist, a packed file is written: a
                // CMplog2Header holding both sizes, then the original bytes, then the superimposed
                // bytes; for example, 1000 and 400 byte temp files give the header followed by
                // 1400 bytes. LoadMplog2File reads this layout back.
                if (!string.IsNullOrEmpty(ViewerModel.MplogPath) && !string.IsNullOrEmpty(ViewerModel.SuperimposedMplogPath))
                //Spy superimpose
                {
                    System.IO.FileStream originalStream = null;
                    System.IO.FileStream superImposedStream = null;
                    System.IO.FileStream fileStream = null;

                    try
                    {
                        // The data comes from the temporary copies made at load time, not from the
                        // paths shown to the user.
                        originalStream = File.OpenRead(ViewerModel.TemporaryMplogPath);
                        superImposedStream = File.OpenRead(ViewerModel.TemporarySuperimposedMplogPath);
                        fileStream = File.Create(filename);
                        CMplog2Header fileHeader = new CMplog2Header(originalStream.Length, superImposedStream.Length);

                        fileStream.Write(fileHeader.ToByteArray(), 0, CMplog2Header.HEADER_SIZE);
                        byte[] originalStreamBuffer = new byte[originalStream.Length];
                        byte[] superimposedStreamBuffer = new byte[superImposedStream.Length];
                        originalStream.Read(originalStreamBuffer, 0, (int)originalStream.Length);
                        superImposedStream.Read(superimposedStreamBuffer, 0, (int)superImposedStream.Length);
                        fileStream.Write(originalStreamBuffer, 0, (int)originalStream.Length);
                        fileStream.Write(superimposedStreamBuffer, 0, (int)superImposedStream.Length);
                        ok = true;

                        // After saving, the model points at the saved file; its temporary copies
                        // are unchanged.
                        SetMplogFile(filename);
                    }
                    catch (Exception ex)
                    {
                        MessageBoxTools.ShowModal(ex.Message, CResources.SaveFileErrorMessage);
                    }
                    finally
                    {
                        // Each stream is closed in finally whether or not the write failed; a
                        // stream that was never opened stays null and is skipped.
                        if (originalStream != null)
                            originalStream.Close();
                        if (superImposedStream != null)
                            superImposedStream.Close();
                        if (fileStream != null)
                            fileStream.Close();
                    }
                }
                else if (!string.IsNullOrEmpty(ViewerModel.MplogPath))
                //Standard save
                {
                    try
                    {
                        // Overwrite is true, so an existing file at the target name is replaced.
                        File.Copy(ViewerModel.TemporaryMplogPath, filename, true);
                        ok = true;
                        SetMplogFile(filename);
                    }
                    catch (Exception ex)
                    {
                        MessageBoxTools.ShowModal(ex.Message, CResources.SaveFileErrorMessage);
                    }
                }
            }
            else
            {
                try
                {
                    // Outside superimpose mode the temporary copy is always copied as is,
                    // overwriting any existing target.
                    File.Copy(ViewerModel.TemporaryMplogPath, filename, true);
                    ok = true;
                    SetMplogFile(filename);
                }
                catch (Exception ex)
                {
                    MessageBoxTools.ShowModal(ex.Message, CResources.SaveFileErrorMessage);
                }
            }

            if (ok)
            {
                ViewerInterface.ChangeFileName(filename);
            }

            return ok;
        }

        #endregion

        #region Specific mplogx (MPLog2) methods

        /// <summary>
        /// Splits a packed two-part file into two temporary files, then decodes them as a
        /// superimposed pair through LoadMplogFiles, with the packed file's name used as the grid
        /// title.
        /// </summary>
        internal bool LoadMplog2File(string filename)
        {
            System.IO.FileStream initialStream = null;
            System.IO.FileStream trace1Stream = null;
            System.IO.FileStream trace2Stream = null;

            try
            {
                if (DecodersManager.InterpretersLoadedState == DecodersHandler.CDecodersManager.EInterpretersLoadedState.NOT_LOADED)
                {
                    LoadDecodersFromConfig();
                }
                // Both MplogPath and SuperimposedMplogPath name the packed file; because the two
                // paths are equal, LoadDecodersFromConfig later reloads it through the single-file
                // plugin call instead of the two-file one.
                SetMplogFile(filename);
                ViewerModel.SuperimposedMplogPath = filename;

                ViewerModel.TemporaryMplogPath = TempFileTools.GetTempFileName();
                ViewerModel.TemporarySuperimposedMplogPath = TempFileTools.GetTempFileName();

                initialStream = File.OpenRead(filename);
                trace1Stream = File.OpenWrite(ViewerModel.TemporaryMplogPath);
                trace2Stream = File.OpenWrite(ViewerModel.TemporarySuperimposedMplogPath);

                // The fixed-size header carries File1Size and File2Size, which give how many bytes
                // each part takes after it.
                byte[] headerdata = new byte[CMplog2Header.HEADER_SIZE];
                initialStream.Read(headerdata, 0, CMplog2Header.HEADER_SIZE);

                CMplog2Header fileHeader = new CMplog2Header(headerdata);

                // The first File1Size bytes after the header become the main trace and the next
                // File2Size bytes the superimposed one, matching the order SaveLogFile writes.
                byte[] firstFileBuffer = new byte[fileHeader.File1Size];
                initialStream.Read(firstFileBuffer, 0, fileHeader.File1Size);
                trace1Stream.Write(firstFileBuffer, 0, fileHeader.File1Size);

                byte[] secondFileBuffer = new byte[fileHeader.File2Size];
                initialStream.Read(secondFileBuffer, 0, fileHeader.File2Size);
                trace2Stream.Write(secondFileBuffer, 0, fileHeader.File2Size);

            }
            catch (Exception e)
            {
                // On any failure the model paths are cleared and false is returned without
                // decoding; the finally block still closes whichever streams were opened.
                CFileTools.TraceError(e);
                IsFileLoaded = false;
                SetMplogFile(null);
                ViewerModel.TemporaryMplogPath = null;
                ViewerModel.SuperimposedMplogPath = null;
                ViewerModel.TemporarySuperimposedMplogPath = null;
                return false;
            }
            finally
            {
                if (initialStream != null)
                    initialStream.Close();
                if (trace1Stream != null)
                    trace1Stream.Close();
                if (trace2Stream != null)
                    trace2Stream.Close();
            }

            // A non-empty filename makes LoadMplogFiles use it as the title and skip its own
            // temp-copy step, since the temporary files already exist here.
            return LoadMplogFiles(new[] { ViewerModel.TemporaryMplogPath, ViewerModel.TemporarySuperimposedMplogPath }, filename);
        }


        #endregion

        /// <summary>
        /// Resets row allocation and selection, empties both series maps when they exist, and
        /// clears the interface series.
        /// </summary>
        public void ClearSeries()
        {
            MaxOrdonnee = 0;
            SelectedIndex = -1;
            if (AvailableSeries != null)
            {
                AvailableSeries.Clear();
            }

            if(FullDuplexSeries != null)
                FullDuplexSeries.Clear();

            Interface.ClearSeries();
        }

        /// <summary>
        /// Per-load reset shared by every load path; new unsignalled AutoResetEvents are created so
        /// a Set left over from an earlier load cannot release this load's waits early.
        /// </summary>
        private void InitWhenLoading(bool spyIsStreaming = false)
        {
            SpyIsStreaming = spyIsStreaming;

            IsAborted = false;
            _isFinishDecoding = false;

            _statsFinish = false;

            _waitforGrid = false;
            _endWaitGridByAbort = false;

            _synchroEndViewer = new AutoResetEvent(false);
            _waitGridFinish = new AutoResetEvent(false);
            _waitStatFinish = new AutoResetEvent(false);

            _oneDecoderFinish = false;
            _detailFinish = false;

            Interface.Reset();
        }

        /// <summary>
        ///     Configure enviroment when setting choice from user.
        /// </summary>
        /// <param name="configuration">Selected configuration.</param>
        private void InitConfiguration(LoadInViewerMessage configuration, bool spyIsStreaming = false)
        {


            // Whether decoded events reach the viewer at all; CountDisabledDecodersAndConfigure
            // and NotifyEndOfRendering both branch on it.
            _shouldShowInViewer = configuration.ShowInViewer;

            InitWhenLoading(spyIsStreaming);
        }

        private void InitConfiguration(LoadInViewer2FilesMessage configuration)
        {
            _shouldShowInViewer = configuration.ShowInViewer;

            InitWhenLoading();
        }

        /// <summary>
        /// Copies the current filter and trigger choices from the view model into every decoder's
        /// options; when there is no filter view model, the decoders keep whatever options they
        /// already had.
        /// </summary>
        private void SendFilterToDecoder()
        {
            if (MainViewModel.FilterAndTriggerViewModel == null)
                return;

            var protocolFilters = MainViewModel.ProtocolFilters;

            var activateTrigger = MainViewModel.FilterAndTriggerViewModel != null && MainViewModel.FilterAndTriggerViewModel.ActivateTrigger;
            var activateFilter = MainViewModel.FilterAndTriggerViewModel != null && MainViewModel.FilterAndTriggerViewModel.ActivateFilter;

            var errorTrigger = new List<string>();
            var fieldTrigger = new List<string>();
            var detectionFrameTrigger = new List<string>();
            var triggerCondition = MainViewModel.FilterAndTriggerViewModel != null ? MainViewModel.FilterAndTriggerViewModel.TriggerCondition : ETriggerCondition.DISABLED;


            // Only the list belonging to the selected trigger condition is filled, and only with
            // the keys whose value is true; the other lists are passed on empty. DISABLED and
            // EVENT both collect detection-frame keys.
            if (MainViewModel.FilterAndTriggerViewModel != null && MainViewModel.FilterAndTriggerViewModel.ActivateTrigger)
            {
                switch (triggerCondition)
                {
                    case ETriggerCondition.ERROR:
                        foreach (var errorValue in MainViewModel.FilterAndTriggerViewModel.ErrorTrigger)
                        {
                            if (errorValue.Value)
                                errorTrigger.Add(errorValue.Key);
                        }
                            
                        break;
                    case ETriggerCondition.FIELD:
                        foreach (var fieldValue in MainViewModel.FilterAndTriggerViewModel.FieldTrigger)
                        {
                            if (fieldValue.Value)
                                fieldTrigger.Add(fieldValue.Key);
                        }

                        break;
                    case ETriggerCondition.DISABLED:
                    case ETriggerCondition.EVENT:
                        foreach (var frameValue in MainViewModel.FilterAndTriggerViewModel.DetectionFramesTrigger)
                        {
                            if (frameValue.Value)
                                detectionFrameTrigger.Add(frameValue.Key);
                        }

                        break;
                }
            }

            foreach (var decoder in Decoders)
            {
                // A decoder without options gets defaults first, so the assignments below always
                // have an options object to write to.
                if (decoder.DecoderOptions == null)
                    decoder.CreateDefaultDecoderOption();

                // The static first-event tracking is reset to zero before decoding, ready for a
                // fresh search for the first event.
                FilterAndTrigger.CurrentDateEvent = 0;
                FilterAndTrigger.DateFirstEvent = 0;
                FilterAndTrigger.FirstEventFound = false;

                decoder.DecoderOptions.ActivateFilter = activateFilter;
                decoder.DecoderOptions.ActivateTrigger = activateTrigger;

                if (activateFilter)
                {
                    // The protocol filter is matched by exact decoder name; with no match, an
                    // empty frame filter is assigned.
                    var dec = protocolFilters.FirstOrDefault(p => p.Name == decoder.Name);

                    var configFilterFrame = new Dictionary<string, bool>();

                    if (dec != null)
                    {
                        // Reader frames are added before card frames and duplicates are skipped,
                        // so on a shared key the reader value wins; for example, "X" with reader
                        // true and card false ends as true.
                        foreach (var keyValue in dec.ReaderFilterFrames)
                        {
                            if (!configFilterFrame.ContainsKey(keyValue.Key))
                            {
                                configFilterFrame.Add(keyValue.Key, keyValue.Value);
                            }
                        }
                        foreach (var keyValue in dec.CardFilterFrames)
                        {
                            if (!configFilterFrame.ContainsKey(keyValue.Key))
                            {
                                configFilterFrame.Add(keyValue.Key, keyValue.Value);
                            }
                        }
                    }

                    decoder.DecoderOptions.FrameFilter = configFilterFrame;
                }

                

                if (activateTrigger)
                {
                    // Every decoder receives the same list instances built above, not separate
                    // copies.
                    decoder.DecoderOptions.TriggerCondition = triggerCondition;
                    decoder.DecoderOptions.ErrorTrigger = errorTrigger;
                    decoder.DecoderOptions.FieldTrigger = fieldTrigger;
                    decoder.DecoderOptions.DetectionFrameTrigger = detectionFrameTrigger;

                    if (MainViewModel.FilterAndTriggerViewModel != null)
                    {
                        decoder.DecoderOptions.ByteTrigger = MainViewModel.FilterAndTriggerViewModel.ByteTrigger;
                        decoder.DecoderOptions.MaskTrigger = MainViewModel.FilterAndTriggerViewModel.MaskTrigger;
                        decoder.DecoderOptions.ActivateAfterFrame = MainViewModel.FilterAndTriggerViewModel.ActivateAfterFrame;
                        decoder.DecoderOptions.SingleTrigger = MainViewModel.FilterAndTriggerViewModel.SingleTrigger;
                        decoder.DecoderOptions.AfterFrameTrigger = MainViewModel.FilterAndTriggerViewModel.NbAfterFrame;
                        decoder.DecoderOptions.BeforeFrameTrigger = MainViewModel.FilterAndTriggerViewModel.NbBeforeFrame;
                    }
                }
            }

        }



        /// <summary>
        /// Wraps the two paths in a message with ShowPopup set, so errors on this path are shown to
        /// the user.
        /// </summary>
        internal bool LoadMplogFiles(string[] filenames, string filename)
        {
            return LoadMplogFiles(new LoadInViewer2FilesMessage
            {
                FilesPath = filenames,
                ShowPopup = true
            },filename);
        }

        /// <summary>
        /// Decodes two traces into one view: the first file is decoded normally, then the decoders
        /// are reinitialised and the second file is decoded as the superimposed pass. Returns false
        /// without decoding unless exactly two paths are given.
        /// </summary>
        internal bool LoadMplogFiles(LoadInViewer2FilesMessage configuration, string filename)
        {
            Watchlog.Start("initLoadingMPlog");
            InitConfiguration(configuration);

            // InitConfiguration has already reset the load state, but these early returns happen
            // before the try, so no end-of-rendering notification is sent for them.
            if (configuration.FilesPath == null)
                return false;

            var list = configuration.FilesPath.ToList();
            if (list.Count != 2)
                return false;

            WriteableBitmapDrawer.OverrunFound = false;

            bool isFile0MP007 = false;
            bool isFile1MP007 = false;

            // The first six bytes of each file are decoded as UTF-8 and compared with "MPCSII" to
            // set the isFile0MP007 and isFile1MP007 flags.
            using (var file0 = File.Open(list[0], FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                var data = new byte[6];
                // Read from the file.
                file0.Read(data, 0, 6);
                string anotherread = Encoding.UTF8.GetString(data);
                if (anotherread == "MPCSII")
                {
                    isFile0MP007 = true;
                }
            }

            using (var file1 = File.Open(list[1], FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                var data = new byte[6];
                // Read from the file.
                file1.Read(data, 0, 6);
                string anotherread = Encoding.UTF8.GetString(data);
                if (anotherread == "MPCSII")
                {
                    isFile1MP007 = true;
                }
            }

            // Only when the first file carries the marker and the second does not are they
            // swapped, so the marked file is decoded second; when both or neither carry it, the
            // order is kept.
            if (isFile0MP007 && !isFile1MP007)
            {
                var tmp = list[0];
                list[0] = list[1];
                list[1] = tmp;
            }

            TrigStartEvent();
            // Low-level decoding is always requested here, so LoadLowLevel ends true for two-file
            // loads.
            SetLoadLowLevel(true);

            bool loadingOk = true;
            try
            {
                if (DecodersManager.InterpretersLoadedState == DecodersHandler.CDecodersManager.EInterpretersLoadedState.NOT_LOADED)
                {
                    LoadDecodersFromConfig();
                }
                SpySuperimpose = true;

                // The entry decoder's ContinuousFlow value read before InitDecoders is applied
                // again to the manager afterwards.
                var continuousFlow = EntryDecoder.ContinuousFlow;
                DecodersManager.InitDecoders();
                DecodersManager.SetContinuousFlow(continuousFlow);

                Watchlog.Stop("initLoadingMPlog");
                ClearSeries();
                AvailableSeries = new Dictionary<string, int>();
                FullDuplexSeries = new Dictionary<string, FullDuplexDirections>();

                // With no display name, the title joins both paths with " + " and doubles each
                // '&', so "a&b" shows as "a&&b".
                if (string.IsNullOrEmpty(filename))
                    Interface.InitGrid(list[0].Replace("&", "&&") + " + " + list[1].Replace("&", "&&"));
                else
                    Interface.InitGrid(filename);

                EntryDecoder.EntryFileName = list[0];
                // Attached here and detached in finally, so the plugin's state handler is not left
                // subscribed after any exit from the try.
                DecodersManager.StateChangeEvent += Plugin.Log_StateChange;

                //view decoded frames model
                Watchlog.Start("sendfiltertodecoder");
                SendFilterToDecoder();
                Watchlog.Stop("sendfiltertodecoder");

                //view disabled decoders
                var ndec = CountDisabledDecodersAndConfigure(configuration.Options, configuration.Receive, EntryDecoder, Decoders, false);
                EntryDecoder.IsSuperimposing = false;
                _isSuperimpose = true;
                // Number of decoders whose last block is awaited: every decoder except the entry
                // one, minus those counted as hidden. For example, 5 decoders with ndec 0 give 4;
                // when events are not shown, ndec is 4 and the count is 0.
                _listDecoderUsed = DecodersManager.DecodersCount - 1 - ndec;
                // First pass over list[0] with _isSuperimpose set, so its last blocks are not
                // displayed.
                DecodersManager.GetDecodedEvents();
                // The second pass reads list[1] with IsSuperimposing set on the entry decoder,
                // after ReinitDecoders and with the pending count restored.
                EntryDecoder.IsSuperimposing = true;
                EntryDecoder.EntryFileName = list[1];
                Plugin.Log_StateChange(LogDrawerState.Started);


                // Cleared before the second pass so its last blocks reach the interface and
                // produce the end-of-decoding marker.
                _isSuperimpose = false;
                DecodersManager.ReinitDecoders();
                _listDecoderUsed = DecodersManager.DecodersCount - 1 - ndec;
                DecodersManager.GetDecodedEvents();
                EntryDecoder.IsSuperimposing = false;

                // For a direct two-file open, the given paths are stored and copied to fresh
                // temporary files, which SaveLogFile later packs together.
                if (string.IsNullOrEmpty(filename))
                {
                    ViewerModel.SuperimposedMplogPath = list[1];
                    SetMplogFile(list[0]);

                    ViewerModel.TemporaryMplogPath = TempFileTools.GetTempFileName();
                    ViewerModel.TemporarySuperimposedMplogPath = TempFileTools.GetTempFileName();
                    File.Copy(ViewerModel.MplogPath, ViewerModel.TemporaryMplogPath, true);
                    File.Copy(ViewerModel.SuperimposedMplogPath, ViewerModel.TemporarySuperimposedMplogPath, true);
                }

                Interface.LowLevelLoaded = LoadLowLevel;

                IsFileLoaded = true;
                return true;
            }
            catch (Exception ex)
            {
                // Any failure shows an optional popup, clears all model paths and superimpose
                // state, resets the grid and aborts decoding.
                if (configuration.ShowPopup)
                    MessageBoxTools.ShowModal(ex.Message, CResources.OpenFileErrorMessage, EModalMessageBoxButton.Ok, MessageBoxImage.Exclamation);
                
                loadingOk = false;
                IsFileLoaded = false;
                SpySuperimpose = false;

                SetMplogFile(null);
                ViewerModel.TemporaryMplogPath = null;
                ViewerModel.SuperimposedMplogPath = null;
                ViewerModel.TemporarySuperimposedMplogPath = null;

                try
                {
                    Interface.InitGrid(string.Empty);
                }
                catch (Exception e)
                {
                    if (configuration.ShowPopup)
                        MessageBoxTools.ShowModal(e.Message, CResources.OpenFileErrorMessage, EModalMessageBoxButton.Ok, MessageBoxImage.Exclamation);

                    CFileTools.TraceError(e);
                }
                // A CDecoderException whose ErrorCode is 1 is not logged; any other exception is.
                var exception = ex as CDecoderException;

                if (exception == null || exception.ErrorCode != 1)
                {
                    CFileTools.TraceError(ex);
                }
                AbortDecoding();

                return false;
            }
            finally
            {
                if (DecodersManager != null)
                    DecodersManager.StateChangeEvent -= Plugin.Log_StateChange;

                // RunSynchronously runs NotifyEndOfRendering on the current scheduler, normally
                // the calling thread, so this method returns only after the rendering waits and
                // the finished notifications.
                Task task = new Task(() => NotifyEndOfRendering(true, loadingOk));
                task.RunSynchronously();
            }
        }


        /// <summary>
        ///     Invokes the decoder to start decoding using a file as input.
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="lowLevelOnly"></param>
        /// <returns>If it is loaded</returns>
        internal virtual bool LoadMplogFile(string filename, bool lowLevelOnly = false)
        {

            return LoadMplogFile(new LoadInViewerMessage()
            {
                FilePath = filename
            }, lowLevelOnly);
        }

        /// <summary>
        /// Single-trace load: resets state, reserves a temporary path, configures the decoders and
        /// decodes the file, then copies it to the temporary path used by SaveLogFile.
        /// </summary>
        internal bool LoadMplogFile(LoadInViewerMessage configuration, bool lowLevelOnly = false)
        {
            _findErrorLoadTrace = false;

            InitConfiguration(configuration);

            // With lowLevelOnly, only the per-load reset runs and true is returned, with no
            // decoding and no end-of-rendering notification.
            if (lowLevelOnly)
                return true;

            TrigStartEvent();

            Interface.IsLoading = true;
            WriteableBitmapDrawer.OverrunFound = false;

            bool ok = true;
            try
            {
                if (DecodersManager.InterpretersLoadedState == DecodersHandler.CDecodersManager.EInterpretersLoadedState.NOT_LOADED)
                {
                    LoadDecodersFromConfig();
                }
                // Clears every superimpose setting from a previous two-file load before the new
                // single trace is recorded.
                SpySuperimpose = false;
                SetMplogFile(configuration.FilePath);
                ViewerModel.SuperimposedMplogPath = null;
                ViewerModel.TemporaryMplogPath = TempFileTools.GetTempFileName();
                ViewerModel.TemporarySuperimposedMplogPath = null;

                DecodersManager.InitDecoders();
                ClearSeries();
                AvailableSeries = new Dictionary<string, int>();
                FullDuplexSeries = new Dictionary<string, FullDuplexDirections>();
                // The grid title is the file path with each '&' doubled.
                Interface.InitGrid(configuration.FilePath.Replace("&", "&&"));

                #region Subscribe events

                #region Decoders

                EntryDecoder.EntryFileName = configuration.FilePath;
                DecodersManager.StateChangeEvent += Plugin.Log_StateChange;
                // Also hooks the plugin to unlock-decoder changes for this load.
                DecodersManager.SetUnlockDecoderEventHandler();
                DecodersManager.UnlockDecoderChangeEvent += Plugin.License_UnlockDecoderChange;

                #endregion

                #endregion

                //view decoded frames model
                SendFilterToDecoder();

                //view disabled decoders
                var ndec = CountDisabledDecodersAndConfigure(configuration.Options, configuration.Receive, EntryDecoder, Decoders, false);
                // Applies the FromPercent to ToPercent cut to the entry decoder over the whole
                // date range, 0 to double.MaxValue.
                DecodersManager.SetCutValuesToDecoder(DecodersManager.EntryDecoderName, 0, double.MaxValue, FromPercent, ToPercent);

                _listDecoderUsed = DecodersManager.DecodersCount - 1 - ndec;
                DecodersManager.GetDecodedEvents();

                if (SpySuperimpose)
                {
                    EntryDecoder.IsSuperimposing = true;
                    EntryDecoder.EntryFileName = TemporarySuperimposedFileName;
                    Plugin.Log_StateChange(LogDrawerState.Started);
                    DecodersManager.GetDecodedEvents();
                    EntryDecoder.IsSuperimposing = false;
                }

                // Stored after decoding so the viewer can tell whether this trace may have another
                // superimposed on it.
                IsSuperimposable = DecodersManager.CurrentTraceIsSuperimposable();

                IsFileLoaded = true;
                // With no model path, the load ends as successful without making a temporary copy.
                if (ViewerModel.MplogPath == null)
                    return true;

                if (!File.Exists(ViewerModel.MplogPath))
                    return false;
                // The temporary copy is what SaveLogFile copies from, so saving does not read the
                // original path.
                File.Copy(ViewerModel.MplogPath, ViewerModel.TemporaryMplogPath, true);

                Interface.LowLevelLoaded = LoadLowLevel;

                return true;
            }
            catch (Exception ex)
            {
                if (configuration.ShowPopup)
                {
                    // In connect-server mode no dialog is shown; the error is only logged.
                    if (!CPersistentContext.IsConnectServerMode)
                        MessageBoxTools.ShowModal(ex.Message, CResources.OpenFileErrorMessage, EModalMessageBoxButton.Ok, MessageBoxImage.Exclamation);
                }
                
                IsFileLoaded = false;
                SetMplogFile(null);
                ViewerModel.TemporaryMplogPath = null;
                ok = false;
                // Reported as Error in the LoadTraceFinished arguments.
                _findErrorLoadTrace = true;
                try
                {
                    Interface.InitGrid(string.Empty);
                }
                catch (Exception e)
                {
                    if (configuration.ShowPopup)
                        if (!CPersistentContext.IsConnectServerMode)
                            MessageBoxTools.ShowModal(e.Message, CResources.OpenFileErrorMessage, EModalMessageBoxButton.Ok, MessageBoxImage.Exclamation);
                    CFileTools.TraceError(e);
                }
                var exception = ex as CDecoderException;

                if (exception == null || exception.ErrorCode != 1)
                {
                    CFileTools.TraceError(ex);
                }
                AbortDecoding();
                return false;
            }
            finally
            {
                if (DecodersManager != null)
                    DecodersManager.StateChangeEvent -= Plugin.Log_StateChange;
                // IsLoading is cleared on every exit from the try, successful or not.
                Interface.IsLoading = false;

                Task task = new Task(() => NotifyEndOfRendering(false, ok));
                task.RunSynchronously();
            }
        }

        /// <summary>
        /// Decodes a live capture: the decoders are set up in streaming mode, decoding may wait for
        /// the analyzer's signal, and a background task finishes the capture file once rendering
        /// completes. Returns true even when the catch ran; the ok flag carries the real outcome to
        /// the notifications.
        /// </summary>
        internal bool LoadStreaming(LoadInViewerMessage configuration, AutoResetEvent viewerResetEvent, bool shouldWaitForAnalyzer)
        {
            // The true argument sets SpyIsStreaming for this load.
            InitConfiguration(configuration, true);

            TrigStartEvent();
            Interface.IsLoading = true;
            bool ok = true;
            try
            {
                if (DecodersManager.InterpretersLoadedState == DecodersHandler.CDecodersManager.EInterpretersLoadedState.NOT_LOADED)
                {
                    LoadDecodersFromConfig();
                }
                SpySuperimpose = false;

                ClearSeries();
                AvailableSeries = new Dictionary<string, int>();
                FullDuplexSeries = new Dictionary<string, FullDuplexDirections>();

                //view disabled decoders

                var ndec = CountDisabledDecodersAndConfigure(configuration.Options, configuration.Receive, DecodersManager.EntryDecoder, DecodersManager.Decoders, true);

                SendFilterToDecoder();

                // Blocks this thread until the analyzer sets viewerResetEvent, so decoding does
                // not start before the capture is ready.
                if (shouldWaitForAnalyzer)
                {
                    viewerResetEvent.WaitOne();
                }
                DecodersManager.SetCutValuesToDecoder(DecodersManager.EntryDecoderName, 0, double.MaxValue, FromPercent, ToPercent);

                _listDecoderUsed = DecodersManager.DecodersCount - 1 - ndec;
                DecodersManager.GetDecodedEvents();

                // Stops the "Decoding" timer that StopStreaming starts.
                Watchlog.Stop("Decoding");
                IsFileLoaded = true;


                return true;
            }
            catch (Exception ex)
            {
                ok = false;
                if (configuration.ShowPopup)
                    MessageBoxTools.ShowModal(ex.Message, CResources.OpenFileErrorMessage, EModalMessageBoxButton.Ok, MessageBoxImage.Exclamation);

                IsFileLoaded = false;
                SetMplogFile(null);
                ViewerModel.TemporaryMplogPath = null;

                try
                {
                    Interface.InitGrid(string.Empty);
                }
                catch (Exception e)
                {
                    if (configuration.ShowPopup)
                        MessageBoxTools.ShowModal(e.Message, CResources.OpenFileErrorMessage, EModalMessageBoxButton.Ok, MessageBoxImage.Exclamation);

                    CFileTools.TraceError(e);
                }
                var exception = ex as CDecoderException;

                if (exception == null || exception.ErrorCode != 1)
                {
                    CFileTools.TraceError(ex);
                }
                AbortDecoding();
            }
            finally
            {
                // Runs on every exit, so the model path is set to the configured file even after
                // the catch cleared it.
                SetMplogFile(configuration.FilePath);


                Interface.IsLoading = false;
                // Set before NotifyEndOfRendering so its wait for decoders is skipped and only the
                // grid and low-level steps remain.
                _isFinishDecoding = true;

                Task task = new Task(() => NotifyEndOfRendering(false, ok));
                task.RunSynchronously();

                // Runs in the background after the load notifications: it reports completion,
                // stops the analyzer, releases the entry decoder's input stream, makes a temporary
                // copy and, if CancelTrace is set, clears the series and deletes the captured
                // file.
                task = new Task(() =>
                {
                    Messenger.Default.Send(new LoadCompleteMessage(false, ok));

                    ViewerPlugin.StopMp007Analyzer();

                    //The job dump file is open, freeing it
                    var decoderStream = DecodersManager.GetDecoder(DecodersManager.EntryDecoderName).InputStream;
                    // When the entry decoder has no input stream, the task ends here: no temporary
                    // copy is made and CancelTrace keeps its value.
                    if (decoderStream == null)
                        return;
                    decoderStream.Dispose();

                    ViewerModel.TemporaryMplogPath = TempFileTools.GetTempFileName();
                    if (File.Exists(ViewerModel.MplogPath))
                        File.Copy(ViewerModel.MplogPath, ViewerModel.TemporaryMplogPath, CopyOptions.None);

                    if (CancelTrace)
                    {
                        ClearSeries();

                        if (File.Exists(ViewerModel.MplogPath))
                        {
                            File.Delete(ViewerModel.MplogPath);
                        }
                        SetMplogFile(null);
                    }
                    CancelTrace = false;
                });
                task.Start();
            }


            return true;
        }

        /// <summary>
        /// Ends a streaming session: marks the trace loaded, aborts the entry decoder and
        /// reinitialises all decoders; on failure the model is cleared and the grid reset.
        /// </summary>
        public void StopStreaming()
        {
            Watchlog.Start("Decoding");
            try
            {
                IsFileLoaded = true;
                Interface.LowLevelLoaded = LoadLowLevel;
                EntryDecoder.Abort();
                DecodersManager.InitDecoders();
            }
            catch (Exception ex)
            {
                MessageBoxTools.ShowModal(ex.Message, CResources.OpenFileErrorMessage, EModalMessageBoxButton.Ok, MessageBoxImage.Exclamation);

                IsFileLoaded = false;
                SetMplogFile(null);
                ViewerModel.TemporaryMplogPath = null;

                try
                {
                    Interface.InitGrid(string.Empty);
                }
                catch (Exception e)
                {
                    MessageBoxTools.ShowModal(e.Message, CResources.OpenFileErrorMessage, EModalMessageBoxButton.Ok, MessageBoxImage.Exclamation);

                    CFileTools.TraceError(e);
                }
                var exception = ex as CDecoderException;

                if (exception == null || exception.ErrorCode != 1)
                {
                    CFileTools.TraceError(ex);
                }
            }
            finally
            {
                Interface.IsLoading = false;
            }
        }


        /// <summary>
        /// Sets up output routing for one load and returns how many non-entry decoders are hidden:
        /// each one when events are not shown in the viewer, none otherwise. Every non-entry
        /// decoder gets a new output strategy bound to the batch or streaming handler, plus any
        /// extra handler registered for its name in receive.
        /// </summary>
        private int CountDisabledDecodersAndConfigure(CSerializableDictionary<string, CDecoderOptions> options, CSerializableDictionary<string, CEventToOutputsStrategy.CEventDecodedHandler> receive, CDecoder entryDecoder, IEnumerable<CDecoder> decoders, bool isStreaming)
        {
            _isMp007Trace = isStreaming;

            int ndec = 0;
            // The entry decoder is allowed to send events to its outputs again before routing is
            // rebuilt.
            entryDecoder.PreventDecoderToSendEventsToOutput = false;
            DecodersManager.SetStateChangeEventHandler();

            if (LoadLowLevel)
            {
                Watchlog.Start("initLowLevel");
                InitLowLevelDecoding(_shouldShowInViewer);
                Watchlog.Stop("initLowLevel");
            }
            // Burst measures on the entry decoder follow the low-level setting.
            entryDecoder.AllowBurstMeasures = LoadLowLevel;


            // Options passed with the message replace the options of the decoders they name, after
            // SendFilterToDecoder has run.
            if (options != null && options.Count > 0)
            {
                foreach (var item in options)
                {
                    DecodersManager[item.Key].DecoderOptions = item.Value;
                }
            }

            Watchlog.Start("AddStrat");
            CEventToOutputsStrategy cEventToOutputsStrategy;

            foreach (var decoder in decoders.Where(d => d != DecodersManager.EntryDecoder))
            {
                // Counts every non-entry decoder when events are hidden; for example, 4 such
                // decoders give ndec 4, so the pending count becomes 0.
                if (!_shouldShowInViewer)
                    ndec++;

                cEventToOutputsStrategy = isStreaming
                  ? new CEventToOutputsStrategy(_shouldShowInViewer, false, DecoderHandlerStreamingMode)
                    : new CEventToOutputsStrategy(_shouldShowInViewer, false, DecoderHandler);

                if (receive != null && receive.ContainsKey(decoder.Name))
                    cEventToOutputsStrategy.AddDecodedEvent(receive[decoder.Name], true);

                decoder.EventToOutputStrategy = cEventToOutputsStrategy;
            }
            Watchlog.Stop("AddStrat");

            if (LoadLowLevel)
            {
                // An existing entry strategy gets LowLevelHandler added; otherwise a new strategy
                // is built around it.
                if (entryDecoder.EventToOutputStrategy == null)
                    entryDecoder.EventToOutputStrategy = new CEventToOutputsStrategy(_shouldShowInViewer, false, LowLevelHandler);

                else
                    entryDecoder.EventToOutputStrategy.AddDecodedEvent(LowLevelHandler, _shouldShowInViewer);
            }
            else
            {
                // Without low-level decoding, the entry decoder gets a new strategy with no
                // handler arguments, replacing any previous one.
                entryDecoder.EventToOutputStrategy = new CEventToOutputsStrategy();
            }

            if (receive != null && receive.ContainsKey(DecodersManager.EntryDecoderName))
                entryDecoder.EventToOutputStrategy.AddDecodedEvent(receive[DecodersManager.EntryDecoderName], true);

            return ndec;
        }

        private bool _statsFinish;

        private bool _detailFinish;
        private bool _isFinishDecoding;
        private bool _shouldShowInViewer;
        private bool _isMp007Trace;

        /// <summary>
        /// Waits until the viewer has finished taking the decoded data, then raises the stop event
        /// and LoadTraceFinished. The waits run only when events are shown in the viewer and the
        /// high-level display is on; otherwise the notifications follow at once.
        /// </summary>
        private void NotifyEndOfRendering(bool superImpose, bool loadingOk)
        {
            Watchlog.Start("OVERALL_WAIT_ALL_EVENT_SENT");

            if (_shouldShowInViewer && ViewerDisplayHL)
            {
                // Each round waits up to 1 s; the loop ends as soon as a wake-up finds no decoder
                // finished since the last round (_oneDecoderFinish false), or when decoding is
                // finished or aborted.
                while (!_isFinishDecoding && !IsAborted)
                {
                    _synchroEndViewer.WaitOne(1000);
                    if (! _oneDecoderFinish)
                    {
                        _isFinishDecoding = true;
                        break;
                    }
                    _oneDecoderFinish = false;
                }
                if (ViewerDisplayGrid)
                {
                    // _waitforGrid tells AbortDecoding that this loop is waiting, so an abort can
                    // release it by setting _endWaitGridByAbort and signalling.
                    _waitforGrid = false;
                    while (!_detailFinish && !_isAborted)
                    {
                        _waitforGrid = true;
                        _waitGridFinish.WaitOne(1000);

                        if (_endWaitGridByAbort)
                            break;
                    }

                    Interface.RefreshGrid();
                }

                if (LoadLowLevel)
                {
                    DisplayLowLevel();
                }

                if (ViewerDisplayStats)
                {
                    // Statistics are waited for in 10 s rounds until they finish or decoding is
                    // aborted; streaming loads skip this wait.
                    while (!_statsFinish && !IsAborted && !_isMp007Trace)
                        _waitStatFinish.WaitOne(10000); //10s
                }
            }

            TrigStopEvent(superImpose, loadingOk, true);
            OnLoadTraceFinished(new ViewerEventArgs.FinishedLoadTraceEventArgs { Error = _findErrorLoadTrace});
        }

        public void TrigStartEvent()
        {
            if (OnStateChanged != null)
                OnStateChanged(new PluginEventArgs("Decoding started"));
        }

        /// <summary>
        /// Raises "Decoding finished", clears the trace-loading flag, records the superimpose and
        /// success state, broadcasts spy completion and ends the spy; errors are only logged, and
        /// the timers are stopped in every case.
        /// </summary>
        public void TrigStopEvent(bool fromSuperimpose, bool loadingOk, bool lowLevelAlreadyDisplayed = false)
        {
            if (OnStateChanged != null)
                OnStateChanged(new PluginEventArgs("Decoding finished"));


            try
            {
                CPersistentContext.TraceLoading = false;
                FromSuperimpose = fromSuperimpose;
                LoadingOk = loadingOk;
                Messenger.Default.Send(new LoadSpyCompleteMessage("", true));
                SpyInProgress = false;
            }
            catch (Exception ex)
            {
                CErrorTools.TraceError(ex);
            }
            finally
            {
                Watchlog.Stop("OVERALL_WAIT_ALL_EVENT_SENT");
                Watchlog.Stop("OVERALL_LOADING_MPLOG");
            }
        }

        private string _tmpFileNameCuttedTrace;
        private bool _endWaitGridByAbort = false;
        public bool FromSuperimpose;
        public bool LoadingOk;
        private bool _waitforGrid;
        private bool _oneDecoderFinish;
        private bool _isAborted;
        private int _listDecoderUsed;
        private AutoResetEvent _synchroEndViewer;
        private AutoResetEvent _waitGridFinish;
        private AutoResetEvent _waitStatFinish;
        public bool SpyInProgress;
        public bool ShowSpyInViewer;

        /// <summary>
        /// Setting true also forces the decoding, grid and statistics finish flags, so every wait
        /// loop in NotifyEndOfRendering can exit; setting false changes only the flag itself.
        /// </summary>
        private bool IsAborted
        {
            get { return _isAborted; }
            set
            {
                _isAborted = value;
                if (!value)
                    return;

                _statsFinish = true;
                _detailFinish = true;
                _isFinishDecoding = true;
            }
        }

        /// <summary>
        /// Refuses the cut when the tool disallows it; otherwise it saves the filter configuration
        /// beside the file and performs the cut on a thread-pool thread, so this method returns
        /// before the file is written.
        /// </summary>
        public void SaveCutTrace(string filename, double beginDate, double endDate)
        {
            if (!SavePartOfTraceTool.Instance.IsEnableSaveCutTrace)
            {
                MessageBoxTools.ShowModal("Impossible to cut old MP007 format trace", "Error", EModalMessageBoxButton.Ok,
                    MessageBoxImage.Error);
                return;
            }

            _tmpFileNameCuttedTrace = filename;

            if (MainViewModel.FilterAndTriggerViewModel != null)
                MainViewModel.SaveFilterConfig(filename);
            
            ThreadPool.QueueUserWorkItem(w =>
            {
                SaveCutTraceTool.SaveCutTrace(filename, beginDate, endDate);
            });
        }

        /// <summary>
        /// Stops decoding: when decoders were never loaded it does nothing. Streaming sessions get
        /// a STOPPING capture message on a background task. Otherwise the grid wait is released,
        /// the entry and low-level decoding are aborted, and the final statistics block is sent. In
        /// both cases every decoder's output strategy is cleared; the next load assigns new ones.
        /// </summary>
        public void AbortDecoding()
        {
            if (DecodersManager.InterpretersLoadedState == DecodersHandler.CDecodersManager.EInterpretersLoadedState.NOT_LOADED)
                return;

            if (IsMp007)
            {
                Task.Factory.StartNew(() =>
                {
                    Messenger.Default.Send(new StreamingCaptureMessage(EStreamingCaptureState.STOPPING, new AutoResetEvent(false), true) { IsStreamingMp007 = true });
                });
                
            }
            else
            {
                if (_waitforGrid)
                {
                    // The flag is set before the event so the woken grid loop sees it and breaks
                    // instead of waiting another round.
                    _endWaitGridByAbort = true;
                    _waitGridFinish.Set();
                    _waitforGrid = false;
                }
                EntryDecoder.Abort();
                AbortLowLevelDecoding();
                IsAborted = true;
                // The event is null until the first load creates it.
                if (_synchroEndViewer != null)
                    _synchroEndViewer.Set();

                SendStatEventBlockFinish();
            }

            foreach (var decoder in Decoders)
            {
                decoder.EventToOutputStrategy = null;
            }
        }

        /// <summary>
        /// Marks the entry decoder closed and turns off its continuous flow.
        /// </summary>
        internal void EndDecoding()
        {
            EntryDecoder.ContinuousFlow = false;
            EntryDecoder.DecoderState = EDecoderState.DECODER_CLOSED;
        }

        internal void SetContinuousFlow(bool continuousFlow)
        {
            foreach (var decoder in Decoders)
            {
                decoder.ContinuousFlow = continuousFlow;
            }
        }

        /// <summary>
        /// Called by the entry decoder's output strategy with raw blocks when low-level decoding is
        /// enabled.
        /// </summary>
        protected virtual void LowLevelHandler(object sender, CEventBlock ceventblock)
        {
        }

        protected virtual void DisplayLowLevel()
        {

        }

        /// <summary>
        /// Every load, save and reset path sets the model's trace path through this, so derived
        /// classes can react to it.
        /// </summary>
        protected virtual void SetMplogFile(string path)
        {
            ViewerModel.MplogPath = path;
            
        }

        protected virtual void InitLowLevelDecoding(bool showInViewer)
        {
        }

        protected virtual void AbortLowLevelDecoding()
        {
        }

        /// <summary>
        /// The viewer keeps low-level loading on while it is displayed; for example, false with
        /// LowLevelDisplayed true still gives true.
        /// </summary>
        public void SetLoadLowLevel(bool loadLowLevel)
        {
            LoadLowLevel = loadLowLevel || Interface.LowLevelDisplayed;
        }

        public bool ShouldLoadLowLevel
        {
            get { return LoadLowLevel; }
        }

        public abstract string TimeUnity { get; }
        /// <summary>
        /// Creates the viewer series for a protocol at the given row; called only for
        /// non-full-duplex protocols.
        /// </summary>
        public abstract void AddSerieTemp(string serieName, int ordonnee, bool visible);

        /// <summary>
        /// Adds one decoded block to the viewer: a new protocol gets a series row, each displayable
        /// event goes to that row, full-duplex directions get labels, and an end block
        /// (NumberOfBlock -1) produces the end-of-decoding marker.
        /// </summary>
        private void AddEventsToInterface(CEventBlock cEventBlock, bool isLast)
        {
            var decoder = DecodersManager.GetDecoder(cEventBlock.DecoderName);

            bool isFullDuplex = decoder.IsFullDuplex;
            bool displayDecoder = decoder.DisplayDecoder;

            if (AvailableSeries == null)
                return;

            // Despite its name, this ends false as soon as one event is displayable and stays true
            // only when none is.
            bool eventCanBeDisplayed = true;
            foreach (var cEventBase in cEventBlock.EventList)
            {
                if (cEventBase != null)
                {
                    if (!cEventBase.EventShouldNotBeDisplayed && cEventBase.ShowInViewerFilter)
                    {
                        eventCanBeDisplayed = false;
                        break;
                    }
                }
            }

            // Blocks with no displayable event are dropped unless they are end blocks.
            if (eventCanBeDisplayed && cEventBlock.NumberOfBlock != -1)
                return;

            // Series are keyed by the block's line name, or by the decoder name when there is
            // none.
            var protocolName = string.IsNullOrEmpty(cEventBlock.LineName) ? cEventBlock.DecoderName : cEventBlock.LineName;
            if (!AvailableSeries.ContainsKey(protocolName))
            {
            
                // An end block for a protocol that has no series yet only adds the end-of-decoding
                // marker.
                if (cEventBlock.NumberOfBlock == -1)
                {
                    var cEventBase = new CEventBase() { ProtocolName = ViewerStringResources.EndOfDecoding, DecoderName = ViewerStringResources.EndOfDecoding };
                    AddEvent(cEventBase, isLast);
                
                    return;
                }

                // A full-duplex protocol is mapped to the current row without creating a series or
                // advancing MaxOrdonnee; a normal protocol creates its series there and advances.
                // For example, at MaxOrdonnee 2 the series takes row 2 and the next one gets 3.
                if(isFullDuplex)
                    AvailableSeries.Add(protocolName, MaxOrdonnee);
                else
                {
                    AvailableSeries.Add(protocolName, MaxOrdonnee);

                    AddSerieTemp(protocolName, MaxOrdonnee++, displayDecoder);
                }
                    
                UpdateDateUnit(cEventBlock);
            }
            try
            {
                foreach (var cEventBase in cEventBlock.EventList)
                {
                    if (cEventBase != null)
                    {
                        if (!cEventBase.EventShouldNotBeDisplayed && cEventBase.ShowInViewerFilter)
                        {
                            var sender = cEventBase.Direction.Name();

                            string senderIfFullDuplex = string.Empty;

                            int ordonnee;
                            
                            AvailableSeries.TryGetValue(protocolName, out ordonnee);

                            if (isFullDuplex)
                            {
                                //Tous les événements arrivant seront taggés
                                senderIfFullDuplex = sender;

                                FullDuplexDirections fullduplexdir;

                               // The decoder's first event records its direction and appends a
                               // label; later, any direction matching neither recorded one
                               // replaces secondDir and appends another label.
                               if (!FullDuplexSeries.TryGetValue(cEventBlock.DecoderName, out fullduplexdir))
                                {
                                    fullduplexdir = new FullDuplexDirections
                                    {
                                        firstDir = cEventBase.Direction,
                                        //artificial sender
                                        secondDir = ESender.INVALIDDIR
                                    };

                                    FullDuplexSeries.Add(cEventBlock.DecoderName, fullduplexdir);

                                    //Set the label of the newly tagged bolck
                                    AppendLabel(sender, protocolName);

                                }
                                else if(cEventBase.Direction != fullduplexdir.firstDir && cEventBase.Direction != fullduplexdir.secondDir)
                                {
                                    fullduplexdir.secondDir = cEventBase.Direction;

                                    FullDuplexSeries.Remove(cEventBlock.DecoderName);

                                    FullDuplexSeries.Add(cEventBlock.DecoderName, fullduplexdir);

                                    AppendLabel(sender, protocolName);

                                }
                            }

                            // senderIfFullDuplex is empty for normal protocols, so only
                            // full-duplex events carry a direction tag.
                            AddEvent(ordonnee, cEventBase, senderIfFullDuplex, isLast);
                        }
                    }
                }

                // A final end block with no events adds the marker and returns before the
                // protocols are refreshed.
                if (isLast && cEventBlock.NumberOfBlock == -1 && cEventBlock.EventList.Count == 0)
                {
                    var cEventBase = new CEventBase() { ProtocolName = ViewerStringResources.EndOfDecoding, DecoderName = ViewerStringResources.EndOfDecoding };
                    AddEvent(cEventBase, isLast);
                    return;
                }
            }
            catch (Exception ex)
            {
                MessageBoxTools.ShowModal(ex.Source + " - " + ex.Message, "AddEventsToInterface");
            }
            RefreshProtocols();
        }

        protected void RefreshProtocols()
        {
            Interface.RefreshProtocols();
        }



        private void AddEvent(int ordonnee, CEventBase myEvent, string senderIfFullDuplex, bool isLast = false)
        {
            Interface.AddEvent(senderIfFullDuplex, ordonnee, myEvent, isLast);
        }

        /// <summary>
        /// End-of-decoding markers go to row 0 with no sender.
        /// </summary>
        private void AddEvent(CEventBase myEvent, bool isLast = false)
        {
            Interface.AddEvent("", 0, myEvent, isLast);
        }

        protected virtual void AppendLabel(string sender, string decoderName)
        {

        }

        protected void UpdateDateUnit(CEventBlock cEventBlock)
        {
            var dateUnitIsNs = cEventBlock.DateUnitIsNs();
            Interface.UpdateDateUnit(dateUnitIsNs);
        }

        /// <summary>
        ///     Event handler used to display formatted data in the DetailGrid.
        /// </summary>
        /// <param name="sender">Sender of the event. Could be null.</param>
        /// <param name="cEventBlock">Event used to display formatted data in the DetailGrid.</param>
        public void DecoderHandler(object sender, CEventBlock cEventBlock)
        {
            // Entry point for decoded blocks on batch loads. Under LockObj it displays and records
            // the block and counts down _listDecoderUsed on each last block; once the count
            // reaches zero or below, it marks decoding finished and pushes the final statistics
            // block. For example, with 3 decoders pending, the third last block takes the count to
            // 0.
            bool lockTaken = false;
            try
            {
                Monitor.Enter(LockObj, ref lockTaken);


                // An aborted entry decoder ends the load: IsAborted forces the finish flags and
                // the signal wakes NotifyEndOfRendering.
                if (EntryDecoder.IsAborted)
                {
                    IsAborted = true;
                    _synchroEndViewer.Set();
                    return;
                }

                if (string.IsNullOrEmpty(cEventBlock.DecoderName))
                {
                    return;
                }

                // isLast is true only for a last block with at most one decoder pending; for
                // example, when _listDecoderUsed is 1 the final decoder's last block passes true.
                if (!_isSuperimpose || !cEventBlock.IsLastBlock)
                {
                    if (ViewerDisplayHL)
                        AddEventsToUi(sender, cEventBlock,
                        cEventBlock.IsLastBlock && !(_listDecoderUsed > 1));
                    if (ViewerDisplayStats)
                         AddEventToStatistiques(cEventBlock);
                }

                if (cEventBlock.IsLastBlock)
                {
                    _oneDecoderFinish = true;
                    _synchroEndViewer.Set();
                    _listDecoderUsed--;
                }

                // When no decoders are pending from the start (events hidden), every block falls
                // through to the finish steps below.
                if (_listDecoderUsed > 0)
                {
                    return;
                }
                _synchroEndViewer.Set();
                _isFinishDecoding = true;

                if (! ViewerDisplayStats)
                    return;

                SendStatEventBlockFinish();
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(LockObj);
            }
        }

        /// <summary>
        /// Forces signal to the statistic tab to allow the last raw event data to be processed
        /// </summary>
        /// <param name="isContinuousFlow"></param>
        private void SendStatEventBlockFinish(bool isContinuousFlow = false)
        {
            // A synthetic end block (NumberOfBlock -1, decoder name EndOfDecoding) tells the
            // statistics tab to process its remaining data.
            var cEventBlock = new CEventBlock()
            {
                DecoderName = ViewerStringResources.EndOfDecoding,
                BlockType = EDecoderType.UNKNOWN_DTYPE,
                NumberOfBlock = -1
            };

            Interface.AddEventToStatistiques(cEventBlock, isContinuousFlow);
        }

        /// <summary>
        /// Streaming counterpart of DecoderHandler: the same display and countdown steps, but
        /// without LockObj, and an aborted entry decoder makes it return without signalling.
        /// </summary>
        public void DecoderHandlerStreamingMode(object sender, CEventBlock eventBlock)
        {
            if (EntryDecoder.IsAborted)
            {
                return;
            }

            if (string.IsNullOrEmpty(eventBlock.DecoderName))
            {
                return;
            }

            if (!_isSuperimpose || !eventBlock.IsLastBlock)
            {
                if (ViewerDisplayHL)
                    AddEventsToUi(sender, eventBlock,
                    eventBlock.IsLastBlock && !(_listDecoderUsed > 1));

                if (ViewerDisplayStats)
                    AddEventToStatistiques(eventBlock);
            }

            if (eventBlock.IsLastBlock)
            {
                _oneDecoderFinish = true;
                _synchroEndViewer.Set();
                _listDecoderUsed--;
            }

            if (_listDecoderUsed > 0)
            {
                return;
            }
            _synchroEndViewer.Set();
            _isFinishDecoding = true;

            if (!ViewerDisplayStats)
                return;

            SendStatEventBlockFinish();
        }

        public void AddEventsToUi(object sender, CEventBlock cEventBlock, bool isLast = false)
        {
            AddEventsToInterface(cEventBlock, isLast);
        }

        /// <summary>
        /// Shows an already decoded event list without running decoders: it resets the decoding and
        /// statistics state, builds one series per ProtocolName in first-seen order, adds each
        /// event, then runs NotifyEndOfRendering synchronously as a successful load.
        /// </summary>
        public void AddEventHighLevel(List<CEventBase> datas)
        {
            _isFinishDecoding = false;
            _statsFinish = false;
            _synchroEndViewer = new AutoResetEvent(false);
            _waitStatFinish = new AutoResetEvent(false);

            TrigStartEvent();
            ClearSeries();
            AvailableSeries = new Dictionary<string, int>();
            foreach (var cEventBase in datas)
            {
                if (cEventBase == null)
                    continue;
                var protocolName = cEventBase.ProtocolName;

                if (!AvailableSeries.ContainsKey(protocolName))
                {
                    AvailableSeries.Add(protocolName, MaxOrdonnee);
                    AddSerieTemp(protocolName, MaxOrdonnee++, true);
                }
                Interface.AddEventHighLevelEvent(cEventBase);
            }
            SendStatEventBlockFinish();

            Task task = new Task(() => NotifyEndOfRendering(false, true)); task.RunSynchronously();
        }

        /// <summary>
        /// Forwards the block with the entry decoder's ContinuousFlow value.
        /// </summary>
        private void AddEventToStatistiques(CEventBlock cEventBlock)
        {
            Interface.AddEventToStatistiques(cEventBlock, EntryDecoder.ContinuousFlow);
        }

        [Obsolete]
        protected void CleanDecoders()
        {
        }


        #region Load decoders from configuration

        /// <summary>
        ///     Displays dialog to find config file to load.
        /// </summary>
        /// <returns>TRUE if dialog clease.</returns>
        private bool OpenConfigDialog()
        {
            // Lets the user pick an interpreter configuration file; on OK the path is split at its
            // last backslash into the directory (kept with the backslash) and the file name. For
            // example, C:\cfg\a.MPIcf gives "C:\cfg\" and "a.MPIcf"; with no backslash the
            // directory becomes empty.
            var trigger = false;
            var dialog = new Ookii.Dialogs.Wpf.VistaOpenFileDialog
            {
                Filter = "Interpreters Configuration File (*.MPIcf)|*.MPIcf",
                Title = "Load Interpreters Configuration",
                InitialDirectory = CPersistentContext.DefaultInterpretersConfigPath
            };

            var result = dialog.ShowDialog();
            if (result.HasValue && result.Value)
            {
                var index = dialog.FileName.LastIndexOf(@"\", StringComparison.Ordinal);
                CPersistentContext.DefaultInterpretersConfigPath = dialog.FileName.Substring(0, index + 1);
                CPersistentContext.CurrentInterpretersConfigFile = dialog.FileName.Substring(index + 1);
                trigger = true;
            }

            return trigger;
        }

        /// <summary>
        /// Loads the current interpreter configuration into the shared manager, falling back to the
        /// defaults when the file is missing. If a trace is already loaded, it is reloaded through
        /// the plugin so the new interpreters decode it. Returns false when the XML load fails or a
        /// trace file has gone.
        /// </summary>
        public bool LoadDecodersFromConfig()
        {
            if (!File.Exists(Path.Combine(CPersistentContext.DefaultInterpretersConfigPath, CPersistentContext.CurrentInterpretersConfigFile)))
            {
                // LoadDefaultDecodersConfiguration calls this method again after switching to the
                // default file, so on this path the XML load below runs twice.
                LoadDefaultDecodersConfiguration();
            }
            
            try
            {
                DecodersManager.LoadDecodersFromXml(Path.Combine(CPersistentContext.DefaultInterpretersConfigPath, CPersistentContext.CurrentInterpretersConfigFile));
            }
            catch (Exception ex)
            {
                if (!CPersistentContext.IsConnectServerMode)
                    MessageBoxTools.ShowModal(ex.Message, "Error loading interpreters", EModalMessageBoxButton.Ok, MessageBoxImage.Error);
                return false;
            }

            if(!IsFileLoaded)
                return true;

            if (!System.IO.File.Exists(ViewerModel.MplogPath))
            {
                return false;
            }
            else 
            {
                //superimpose loading
                if (!string.IsNullOrEmpty(ViewerModel.SuperimposedMplogPath) && (ViewerModel.MplogPath != ViewerModel.SuperimposedMplogPath))
                {
                    if (!System.IO.File.Exists(ViewerModel.SuperimposedMplogPath))
                    {
                        return false;
                    }
                    
                    
                    Plugin.LoadPluginFiles(new[] { ViewerModel.MplogPath, ViewerModel.SuperimposedMplogPath });
                }

                else if (ViewerModel.MplogPath.EndsWith(".mp007"))
                {
                    Plugin.LoadMp007LogFile(ViewerModel.MplogPath);
                }
                else
                {
                    Plugin.LoadPluginFile(ViewerModel.MplogPath);
                }

                
                return true;
            }
        }

        /// <summary>
        /// Makes sure the default configuration folder and file exist, writing the embedded
        /// configuration files when needed, then selects the default file and loads it. A
        /// FileNotFoundException raised while writing is rethrown with a message naming the missing
        /// default file.
        /// </summary>
        public void LoadDefaultDecodersConfiguration()
        {
            if (!Directory.Exists(CPersistentContext.DefaultInterpretersConfigPath))
            {
                Directory.CreateDirectory(CPersistentContext.DefaultInterpretersConfigPath);
                CreateInterpretersConfigurationFromResources();
            }

            if (!File.Exists(Path.Combine(CPersistentContext.DefaultInterpretersConfigPath, CPersistentContext.DefaultInterpretersConfigFile)))
            {
                try
                {
                    CreateInterpretersConfigurationFromResources();    
                }
                catch (FileNotFoundException ex)
                {
                    throw new FileNotFoundException("Default interpreters configuration file missing.", ex);
                }
            }
            CPersistentContext.CurrentInterpretersConfigFile = CPersistentContext.DefaultInterpretersConfigFile;
            LoadDecodersFromConfig();
        }

        /// <summary>
        /// Loads a configuration only when the user confirms a file in the dialog.
        /// </summary>
        public void LoadDecodersConfiguration()
        {
            if (OpenConfigDialog())
            {
                LoadDecodersFromConfig();
            }
        }

        /// <summary>
        /// Each embedded configuration is written only if no file with that name exists, so
        /// existing files in the folder are kept.
        /// </summary>
        private void CreateInterpretersConfigurationFromResources()
        {
            //To add your configuration file, you need to add the config file to the project resources and create an entry below in the same way.
            Dictionary<string, byte[]> fileNames_DecoderFiles = new Dictionary<string, byte[]>()
            {
                {Path.Combine(CPersistentContext.DefaultInterpretersConfigPath, "config14443.MPIcf"), Properties.Resources.config14443},
                {Path.Combine(CPersistentContext.DefaultInterpretersConfigPath, "config7816_3.MPIcf"), Properties.Resources.config7816_3},
                {Path.Combine(CPersistentContext.DefaultInterpretersConfigPath, "configBPrime.MPIcf"), Properties.Resources.configBPrime},
                {Path.Combine(CPersistentContext.DefaultInterpretersConfigPath, "configDCLB.MPIcf"), Properties.Resources.configDCLB},
                {Path.Combine(CPersistentContext.DefaultInterpretersConfigPath, "configEMVCo.MPIcf"), Properties.Resources.configEMVCo},
                {Path.Combine(CPersistentContext.DefaultInterpretersConfigPath, "configFelica.MPIcf"), Properties.Resources.configFelica},
                {Path.Combine(CPersistentContext.DefaultInterpretersConfigPath, "configICAO_ePassport.MPIcf"), Properties.Resources.configICAO_ePassport},
                {Path.Combine(CPersistentContext.DefaultInterpretersConfigPath, "configInterpreters.MPIcf"), Properties.Resources.configInterpreters},
                {Path.Combine(CPersistentContext.DefaultInterpretersConfigPath, "configLLCP.MPIcf"), Properties.Resources.configLLCP},
                {Path.Combine(CPersistentContext.DefaultInterpretersConfigPath, "configMastercard.MPIcf"), Properties.Resources.configMastercard},
                {Path.Combine(CPersistentContext.DefaultInterpretersConfigPath, "configMifareUL.MPIcf"), Properties.Resources.configMifareUL},
                {Path.Combine(CPersistentContext.DefaultInterpretersConfigPath, "configNFCForum.MPIcf"), Properties.Resources.configNFCForum},
                {Path.Combine(CPersistentContext.DefaultInterpretersConfigPath, "configNFCForumTags.MPIcf"), Properties.Resources.configNFCForumTags},
                {Path.Combine(CPersistentContext.DefaultInterpretersConfigPath, "configNFCIP1.MPIcf"), Properties.Resources.configNFCIP1},
                {Path.Combine(CPersistentContext.DefaultInterpretersConfigPath, "configNFCWI.MPIcf"), Properties.Resources.configNFCWI},
                {Path.Combine(CPersistentContext.DefaultInterpretersConfigPath, "configQi.MPIcf"), Properties.Resources.configQi},
                {Path.Combine(CPersistentContext.DefaultInterpretersConfigPath, "configSWP.MPIcf"),Properties.Resources.configSWP},
                {Path.Combine(CPersistentContext.DefaultInterpretersConfigPath, "configUSB.MPIcf"), Properties.Resources.configUSB},
                {Path.Combine(CPersistentContext.DefaultInterpretersConfigPath, "configVicinity.MPIcf"), Properties.Resources.configVicinity}
            };

            foreach (KeyValuePair<string, byte[]> config in fileNames_DecoderFiles)
            {
                if (!File.Exists(config.Key))
                {
                    File.WriteAllBytes(config.Key, config.Value);
                }
            }
        }

        #endregion
    }
}
