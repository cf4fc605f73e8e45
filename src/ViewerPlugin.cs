/*
 * Hosts the trace viewer plugin. It builds the WPF view and the view-model locator, registers
 * messenger handlers for opening, superimposing, saving and cutting traces, and turns files or
 * live MP007 streaming captures into decoder input. Opening a trace tries each format in turn: an
 * "MPSY" SD file, decrypted block by block and published as spy data while a checksum is summed;
 * an Mp007FileHeader file whose licenses are decrypted with a header-derived key; a crop file of
 * serialized high-level events; and finally the plain plugin-file loader. Every license set passes
 * through UnlockDecoder, which rebuilds the main view model's list of unlocked decoder names. Live
 * and SD captures both go through StartSpy, which builds an Mp007Analyzer on one task and waits on
 * an AutoResetEvent before a second task streams into the decoders.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using DecodeUtils;
using DecodeUtils.Events;
using DecodersHandler.Messages;
using GalaSoft.MvvmLight.Messaging;
using CommonServiceLocator;
using MPCLogNET.Mp007;
using MPCLogNET.Mp007.Args;
using MPCLogNET.Mp007.Headers;
using MPCLogNET.Mp007.Streams;
using MPManager.Messages;
using MPModel.Conversions;
using MPModel.Enums;
using MPModel.Interfaces.Plugins;
using MPModel.Resources;
using MPModel.Tools;
using MPModel.Tools.Benchmark;
using MPModel.Tools.Ini;
using MPModel.Tools.Wpf;
using SymeRex.Business;
using SymeRex.ViewerEventArgs;
using SymeRex.ViewModel;
using Ookii.Dialogs.Wpf;
using WPFControls;
using MessageBox = System.Windows.MessageBox;

namespace SymeRex
{
    /// <summary>
    /// Interaction logic for ViewerPlugin.
    /// </summary>
    [Export(typeof(IWpfPlugin))]
    public class ViewerPlugin : CViewerPluginBase, IWpfPlugin
    {
        #region Cst

        /// <summary>
        /// Input_ReadHeaderMPSY compares this with the first four bytes of a file, decoded as
        /// UTF-8, to recognise the SD format.
        /// </summary>
        public const string IDENTIFIER_VALUE_FOR_SD_FILE = "MPSY";

        /// <summary>
        /// Input_Decrypt expects this text in the first 8 bytes of the first decrypted block. The
        /// key whose decryption yields it becomes the file key.
        /// </summary>
        public const string MAGIC_CODE_VALUE_FOR_SD_FILE = "MPMALITE";

        /// <summary>
        /// Input_Decrypt tries these keys in list order and stops at the first one that reveals the
        /// magic code. If none matches, the key it returns is an empty string.
        /// </summary>
        public static readonly List<string> LIST_KEY_LICENSE_FILE = new List<string>
                                                                         {
                                                                             "<LICENSE_FILE_KEY_1>",
                                                                             "<LICENSE_FILE_KEY_2>",
                                                                             "<LICENSE_FILE_KEY_3>",
                                                                             "<LICENSE_FILE_KEY_4>",
                                                                             "<LICENSE_FILE_KEY_5>",
                                                                             "<LICENSE_FILE_KEY_6>",
                                                                             "<LICENSE_FILE_KEY_7>",
                                                                             "<LICENSE_FILE_KEY_8>"
                                                                         };
        #endregion

        #region Attribut

        /// <summary>
        /// Created by InitPlugin and null before that. Lazy, so the view is only built on the first
        /// access through UserInterface, GetPluginView, ActivatePlugin or a layout method.
        /// </summary>
        private Lazy<ViewerPluginView> _viewerPluginView;

        /// <summary>
        /// A streaming start message replaces this with its own event. InitializeAnalyzer sets it
        /// once the analyser is ready or has been skipped, so the sender of that message can go on.
        /// </summary>
        private AutoResetEvent _synchroSpyStartEvent = new AutoResetEvent(false);
        
        /// <summary>
        /// The export routines reset this before loading a trace and wait on it afterwards.
        /// ControllerOnLoadTraceFinished sets it.
        /// </summary>
        private AutoResetEvent _synchroLoadTraceEvent = new AutoResetEvent(false);

        /// <summary>
        /// Fourteen digits running from year to second with no separators. Used to stamp the
        /// creation date of new Mp007 file args and as a suffix on mplog names built from SD files.
        /// </summary>
        internal const string DateFormat = "yyyyMMddHHmmss";

        /// <summary>
        /// Header read by the last OpenTrace. It is reset to null at the start of every open, so it
        /// is null for SD, crop and plain files.
        /// </summary>
        private MPCLogNET.Mp007.Mp007FileHeader fileHeader;

        /// <summary>
        /// UnlockDecoder resets this and then sets it when a "4395" license is present.
        /// StartLoadStreamingInViewer enables low-level display only when this and _lowLevelDisplay
        /// are both true.
        /// </summary>
        private bool _licenseModeExpertPresent = false;

        /// <summary>
        /// Written by ControllerOnLoadTraceFinished. The export routines read it only after their
        /// wait on _synchroLoadTraceEvent.
        /// </summary>
        private bool _errorLoadTrace = false;

        /// <summary>
        /// UserInterface and ActivatePlugin set this; GetPluginView clears it. While it is false,
        /// LoadPluginFile first forces the view to be built and loads the layout.
        /// </summary>
        private bool _designHasBeenInit = false;

        /// <summary>
        /// Set at the end of InitPlugin. Callbacks and LoadExternPluginFile check it so that the
        /// locator, resources and messenger handlers are registered only once.
        /// </summary>
        private bool _pluginHasBeenInit = false;

        /// <summary>
        /// Set after the first LoadLayout. Several loading paths call LoadLayout on the UI thread
        /// while it is still false.
        /// </summary>
        private bool _loadLayoutOk = false;

        /// <summary>
        /// Built in InitPlugin around the controller. The N_ANALYZE and N_EXPORT remote commands
        /// use it.
        /// </summary>
        private SymeRex.Controller.NapaAnalyzer _napaAnalyzer;

        #region Mp007

        /// <summary>
        /// Decrypted license strings for the current capture. LoadSDFile sets this to null when the
        /// checksum fails. InitMp007License and UnlockDecoder expect it to be non-null.
        /// </summary>
        private List<string> _licenses;

        /// <summary>
        /// Holds the raw serial read from an SD file until it is rewritten into the "MP 007 0 0
        /// ..." form that InitializeAnalyzer passes to Mp007FileArgs.
        /// </summary>
        private string _mp007MachineIdentifier;

        /// <summary>
        /// Board identifier passed to the analyser. For SD files it is the 12 hex characters of the
        /// board ID followed by "0000".
        /// </summary>
        private string _mp007BoardIdentifier;

        /// <summary>
        /// Module identifier passed to the analyser. It is "7 " followed by the FPGA version twice
        /// for streaming, and "7 0 0" for SD files.
        /// </summary>
        private string _mp007ModuleIdentifier;
        #endregion

        /// <summary>
        /// Written through Input_Decrypt's out parameter. When it is set, LoadSDFile appends it to
        /// the mplog name using DateFormat.
        /// </summary>
        private DateTime? _date;

        /// <summary>
        /// Counts how many times LoadLayout ran. The first call takes it to 1 and the second to 2.
        /// A third call sees _loadLayoutOk with a count above 1 and returns, so the layout is
        /// loaded at most twice.
        /// </summary>
        private int _countLoadingLayout = 0;

        #endregion

        #region Constructor & Destructor

        /// <summary>
        /// Initializes a new instance of the <see cref="ViewerPlugin" /> class.
        /// </summary>
        public ViewerPlugin()
        {
            // Failures during initialisation are traced instead of thrown, so the plugin object is
            // still created. _pluginHasBeenInit then stays false and later entry points retry
            // InitPlugin.
            try
            {
                InitPlugin();
                // Marks any analyser stop as requested. StopMp007Analyzer therefore shows no
                // "unexpected stop" error until a streaming start clears this.
                _askStopAnalyse = true;
            }
            catch (Exception exc)
            {
                CFileTools.TraceError(exc);
            }
        }

        #endregion

        #region WpfPlugin

        /// <summary>
        /// Loads the plugin file.
        /// </summary>
        /// <param name="filename">The filename.</param>
        /// <param name="byContactContinuousFlow">if set to <c>true</c> [by contact continuous flow].</param>
        /// <returns>
        /// Reading success status.
        /// </returns>
        public override bool LoadPluginFile(string filename, bool byContactContinuousFlow)
        {
            // Once the view has been built, the base loader runs directly without touching the
            // view or the layout.
            if (_designHasBeenInit)
            {
                return base.LoadPluginFile(filename, byContactContinuousFlow);
            }
            // Reading UserInterface on the UI thread creates the lazy view and sets
            // _designHasBeenInit. The base loader then has a view to fill.
            CrossThreadUtility.InvokeAction(() => {var t = UserInterface;});
            if (!_loadLayoutOk)
            {
                // The layout is loaded at most twice overall (see _countLoadingLayout), so this
                // only acts until the earlier loads have happened.
                CrossThreadUtility.InvokeAction(LoadLayout);
            }
            return base.LoadPluginFile(filename, byContactContinuousFlow);
        }

        /// <summary>
        /// Message-based overload. Unlike the string overload, it always reloads the layout when
        /// the view was not built yet, even if _loadLayoutOk is already true.
        /// </summary>
        public override void LoadPluginFile(LoadInViewerMessage config)
        {
            if (!_designHasBeenInit)
            {
                CrossThreadUtility.InvokeAction(() => {var t = UserInterface;});
                CrossThreadUtility.InvokeAction(LoadLayout);
            }

            base.LoadPluginFile(config);
        }

        /// <summary>
        /// A load may arrive before the host has initialised the plugin. The controller and locator
        /// are set up first, because the base loader needs them.
        /// </summary>
        public bool LoadExternPluginFile(string filename)
        {
            if (_pluginHasBeenInit)
            {
                return base.LoadExternPluginFile(filename);
            }
            InitPlugin();
            return base.LoadExternPluginFile(filename);
        }

        /// <summary>
        /// Mp007 Streaming data callback.
        /// </summary>
        /// <param name="message">The message.</param>
        public override void OnStreamingCaptureMessageReceived(StreamingCaptureMessage message)
        {
            // Streaming can begin before the view was ever shown, so the layout is loaded before
            // the message is examined, even when the message is null.
            if (!_loadLayoutOk ) 
            {
                CrossThreadUtility.InvokeAction(LoadLayout);
            }
            if (message == null)
            {
                return;
            }

            // MP007 streaming messages are handled entirely here and never reach the base handler.
            if (message.IsStreamingMp007)
            {
                if (message.CaptureState == EStreamingCaptureState.Start)
                {
                    // The sender's event is kept so that InitializeAnalyzer can release the sender
                    // once the analyser exists.
                    _synchroSpyStartEvent = message.SynchroEvent;
                    Model.MplogPath = message.CaptureFile;
                    _licenses = message.LicenseMp007;
                    // Needs a serial of at least three characters. The first three are dropped and
                    // the dots removed; for example "M07.12.345" becomes "MP 007 0 0 12345".
                    _mp007MachineIdentifier = "MP 007 0 0 " + message.SerialNumberMp007.Substring(3).Replace(".", "");
                    _mp007BoardIdentifier = message.BoardIdMp007;
                    _mp007ModuleIdentifier = "7 " + message.VersionFpga + " " + message.VersionFpga;
                    // Licenses are unlocked before StartSpy so the decoder list is complete before
                    // the decoders start. UnlockDecoder enumerates the list, so the message must
                    // carry one.
                    UnlockDecoder(_licenses);
                    // StartSpy blocks this thread until InitializeAnalyzer has signalled that the
                    // analyser exists, or that there is none.
                    StartSpy();
                    // From now on, an analyser stop that comes before a non-start message counts
                    // as unexpected in StopMp007Analyzer.
                    _askStopAnalyse = false;
                }
                else
                {
                    // Any capture state other than Start marks the coming analyser stop as
                    // requested.
                    _askStopAnalyse = true;
                }
                return;
            }
            base.OnStreamingCaptureMessageReceived(message);
        }       

        #endregion

        #region IPlugin

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            // The same name is broadcast in SwitchPluginMessage by ChangePlugin.
            get
            {
                return "Viewer";
            }
        }

        /// <summary>
        /// Inits this Plugin.
        /// </summary>
        private void InitPlugin()
        {
            // The locator is initialised with this plugin before it is published under both keys
            // and merged into the application resources, so lookups of "Locator" and
            // "ViewerLocator" resolve to it application-wide.
            var myResourceDictionary = new ResourceDictionary();
            ViewerViewModelLocator.Instance.Init(this);

            myResourceDictionary.Add("Locator", ViewerViewModelLocator.Instance);
            myResourceDictionary.Add("ViewerLocator", ViewerViewModelLocator.Instance);
            Application.Current.Resources.MergedDictionaries.Add(myResourceDictionary);

            // The view is built on first use. It receives the same dictionary and OnPluginLoaded
            // as its loaded callback, which loads the layout once the view is on screen.
            _viewerPluginView = new Lazy<ViewerPluginView>(() => new ViewerPluginView(myResourceDictionary, OnPluginLoaded)
            {
                DataContext = ViewerViewModelLocator.Instance.Main.MainViewModel,
            });

            // The controller's state and progress-bar events are routed back through the base
            // plugin's handlers. The controller and this plugin share one main view model.
            Controller = ViewerViewModelLocator.Instance.Controller;
            _mainViewModel = ViewerViewModelLocator.Instance.Main.MainViewModel;
            Controller.OnStateChanged += OnPluginStateChanged;
            Controller.ProgressBarStateChange += Controller_ProgressBarStateChange;
            Controller.MainViewModel = _mainViewModel;

            // These messenger registrations connect UI commands to this plugin's handlers. Every
            // caller checks _pluginHasBeenInit first, so they are added once for each successful
            // initialisation.
            Messenger.Default.Register<OpenTraceMessage>(this, OpenTrace);
            Messenger.Default.Register<SuperimposeMessage>(this, SuperImpose);
            Messenger.Default.Register<SaveTraceMessage>(this, SaveTrace);
            Messenger.Default.Register<SaveTraceBetweenCursorsMessage>(this, SaveTraceBetweenCursors);
            Messenger.Default.Register<LoadCutTraceMessage>(this, OnLoadCuttedTrace);
            _pluginHasBeenInit = true;
            // The NAPA analyser is created last and wraps the same controller that was assigned
            // above.
            _napaAnalyzer = new SymeRex.Controller.NapaAnalyzer(Controller);
        }

        /// <summary>
        /// Forwards the controller's progress changes to the base plugin's event unchanged.
        /// </summary>
        private void Controller_ProgressBarStateChange(object sender, MPModel.EventsArgs.ProgressBarEventArgs e)
        {
            OnProgressBarStateChange(e);
        }

        /// <summary>
        /// Clears _designHasBeenInit. The next LoadPluginFile then reads UserInterface again, which
        /// sets the flag and loads the layout before the trace.
        /// </summary>
        public object GetPluginView()
        {
            _designHasBeenInit = false;
            return _viewerPluginView.Value;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Runs when the view is loaded and loads its layout on the UI thread.
        /// </summary>
        private void OnPluginLoaded(object sender, RoutedEventArgs e)
        {
            CrossThreadUtility.InvokeAction(LoadLayout);
        }

        /// <summary>
        /// Cut traces go straight to the base loader without continuous flow and skip the view and
        /// layout steps above.
        /// </summary>
        private void OnLoadCuttedTrace(LoadCutTraceMessage loadCuttedTraceMessage)
        {
            base.LoadPluginFile(loadCuttedTraceMessage.Notification, false);
        }

        /// <summary>
        /// "mplog2" is checked before "mplog", because any name that contains "mplog2" also
        /// contains "mplog". A superimposed spy always saves as mplog2. For example, "a.mplog2"
        /// gets the mplog2 filter, "b.mplog" the mplog filter, and a null name the combined filter
        /// with ".mplog" as the extension to enforce.
        /// </summary>
        private void SaveTrace(SaveTraceMessage obj)
        {
            string filterFile;
            string extFilter;
            if (obj.Notification != null && obj.Notification.Contains("mplog2") || Controller.SpySuperimpose)
            {                
                filterFile = "MPManager Spy Log File (*.mplog2)|*.mplog2|All files (*.*)|*.*";
                extFilter = ".mplog2";
            }
            else if (obj.Notification != null && obj.Notification.Contains("mplog"))
            {
                filterFile = "MPManager Spy Log File (*.mplog)|*.mplog|All files (*.*)|*.*";
                extFilter = ".mplog";
            }
            else if (obj.Notification != null && obj.Notification.Contains("mp007"))
            {
                filterFile = "MPManager Spy Log File (*.mp007)|*.mp007|All files (*.*)|*.*";
                extFilter = ".mp007";
            }
            else
            {
                filterFile = "MPManager Spy Log File (*.mplog)|*.mplog|MPManager Spy Log File (*.mplog2)|*.mplog2|All files (*.*)|*.*";
                extFilter = ".mplog";
            }

            // A trace with no file name is offered as "trace".
            var fileName = !string.IsNullOrEmpty(obj.Notification) ? Path.GetFileNameWithoutExtension(obj.Notification) : "trace";
            var initDir = CPersistentContext.SaveViewerDirectory;
            // When the remembered save directory no longer exists, the dialog opens in the spy
            // trace directory instead.
            if (!Directory.Exists(initDir))
            {
                initDir = CPersistentContext.SpyTraceDirectory;
            }
            var dlg = new VistaSaveFileDialog
                          {
                              InitialDirectory = Path.GetFullPath(initDir),
                              FileName = fileName,
                              AddExtension = true,
                              Filter = filterFile
                          };

            // ShowDialog returns a nullable bool; the file is saved only when it is true.
            var result = dlg.ShowDialog();
            
            if (result == true && result != null)
            {
                var filename = dlg.FileName;
                // The extension is appended when the chosen name lacks it. For example "run1" with
                // ".mplog" becomes "run1.mplog".
                if (!filename.EndsWith(extFilter))
                {
                    filename = filename + extFilter;
                }

                // The chosen directory is remembered before saving, so the next dialog opens
                // there.
                CPersistentContext.SaveViewerDirectory = Path.GetDirectoryName(filename);
                SaveAsPluginFile(filename);

                // The filter configuration is saved under the same file name only when a filter
                // view model exists.
                if (MainViewModel.FilterAndTriggerViewModel != null)
                {
                    MainViewModel.SaveFilterConfig(filename);
                }
            }
        }

        /// <summary>
        /// The two dates are swapped in place so that FirstDate is never after SecondDate; for
        /// example 5.0 and 2.0 become 2.0 and 5.0. The message object itself is changed.
        /// </summary>
        private void SaveTraceBetweenCursors(SaveTraceBetweenCursorsMessage obj)
        {
            if (obj.FirstDate > obj.SecondDate)
            {
                double temp = obj.FirstDate;
                obj.FirstDate = obj.SecondDate;
                obj.SecondDate = temp;
            }

            // The cut is written to a fresh temporary file, and SaveCutTrace receives that file
            // and the ordered range.
            string tmpFile = TempFileTools.GetTempFileName();
            SaveCutTrace(tmpFile, obj.FirstDate, obj.SecondDate);             
        }

        /// <summary>
        /// Loads the filter configuration that belongs to the trace at the given path.
        /// </summary>
        private void LoadConfigFilter(string path)
        {
           MainViewModel.LoadFilterConfig(path);
        }

        private void OpenTrace(OpenTraceMessage obj)
        {         
            // Detaches the handlers attached for the previous trace before a new one is opened.
            if (Unsubscribe != null)
            {
                // Remove events
                Unsubscribe();
            }
            // The filter configuration for this path is loaded before any format probe runs.
            LoadConfigFilter(obj.Notification);

            // Starts the overall loading timer under this label.
            Watchlog.Start(@"OVERALL_LOADING_MPLOG");
            // Per-trace state is cleared so that nothing from the previous trace leaks into this
            // one, including the unlocked decoder list.
            fileHeader = null;
            _mainViewModel.UnLookConfiguration.Clear();
            string file = obj.Notification;
            Model.MplogPath = file;
            _date = null;
            bool isAMp007File = false;
            bool corruptedFile = false;
            bool isAnSD = false;
            try
            {
                // Default mplog path: the spy trace directory, the file's name and ".mplog". The
                // directory is joined without a separator, so it must end with one. LoadSDFile
                // replaces this path for SD files.
                Model.MplogPath = CPersistentContext.SpyTraceDirectory + Path.GetFileNameWithoutExtension(file) + ".mplog";
                // The SD probe runs first. It reads the first four bytes and, when they match,
                // streams the whole file itself.
                if (LoadSDFile(file))
                {
                    //SD File
                    if (_licenses == null)
                    {
                        // _licenses is null here only when LoadSDFile rejected the file's
                        // checksum. isAnSD then stays false.
                        return;
                    }
                    isAnSD = true;
                }
                else { 
                    // The Mp007 header probe. A non-null header marks an Mp007 file; an exception
                    // falls to the catch below, which treats the file as some other format.
                    using (var input = new Mp007OutputStream(file, FileMode.Open) { Position = 0 })
                    {
                        fileHeader = input.Deserialize<Mp007FileHeader>();
                        if (fileHeader != null)
                        {
                            isAMp007File = true;
                            // Only header versions above 1 carry licenses to decrypt. A version 1
                            // file loads without changing the unlocked decoders.
                            if (fileHeader != null && fileHeader.FileVersion > 1)
                            {
                                // A header with a missing serial number or creation date, or with
                                // licenses that do not start with its serial number, marks the
                                // file as corrupted and stops it from loading.
                                if (!GetDecryptedLicenses(fileHeader, out var licenses))
                                {
                                    corruptedFile = true;
                                }
                                else
                                {
                                    // GetDecryptedLicenses returns true with null when the header
                                    // has no licenses. An empty list then unlocks only the base
                                    // decoder set.
                                    if (licenses == null)
                                    {
                                        licenses = new List<string>();
                                    }
                                    UnlockDecoder(licenses);
                                }
                            }
                       }
                        input.Position = 0;

                    }
                }                
            }
            catch (Exception e)
            {
                // A failed probe is only written to the console; the crop and plain loaders are
                // tried next.
                Console.WriteLine(e);
                isAMp007File = false;
            }
            finally
            {
                // Picks the loader after all probes. A corrupted file only shows a message box and
                // nothing is loaded.
                if (corruptedFile)
                {
                    MessageBoxTools.ShowModal("Unable to open file: " + file, "Corrupted File !");
                }
                else
                {
                    // SD files were already streamed into the decoders by LoadSDFile, so no
                    // further loader runs for them.
                    if (!isAnSD)
                    {
                        if (isAMp007File)
                        {
                            LoadMp007LogFile(file);
                        }
                        else
                        {
                            // Files that are neither SD nor Mp007 are probed for a crop header.
                            // Only when that fails do they go to the plugin-file loader.
                            var isAMp007LogCropFile = false;
                            try
                            {
                                using (var input = new Mp007OutputStream(file, FileMode.Open) { Position = 0 })
                                {
                                    var logCropHeader = input.Deserialize<MpLogCropHeader>();
                                    input.Position = 0;
                                    if (logCropHeader != null)
                                    {
                                        isAMp007LogCropFile = true;
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                Console.WriteLine(e);
                                isAMp007LogCropFile = false;
                            }
                            finally
                            {
                                if (isAMp007LogCropFile)
                                {
                                    LoadMp007LogCropFile(file);
                                }
                                else
                                {
                                    LoadPluginFile(obj.Notification);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns false for a null header, or for one with licenses but no serial number or
        /// creation date. A header without licenses returns true with null. Otherwise every license
        /// must begin with the formatted serial number, ignoring case, or the result is false with
        /// null.
        /// </summary>
        internal bool GetDecryptedLicenses(Mp007FileHeader fileH, out IEnumerable<string> licenses)
        {
            licenses = null;
            if (fileH == null)
            {
                return false;
            }
            if (fileH.Licenses == null || !fileH.Licenses.Any())
            {
                return true;
            }
            if (string.IsNullOrWhiteSpace(fileH.SerialNumber))
            {
                return false;
            }
            if (string.IsNullOrWhiteSpace(fileH.CreationDate))
            {
                return false;
            }
            // licenses is a deferred LINQ query, so the check below and every later enumeration
            // (such as UnlockDecoder's) decrypt the strings again.
            licenses = DecryptLicenses(fileH.Licenses, GenerateKey(fileH));
            // For example, serial "M07.1234" gives "1234", and each decrypted license must start
            // with "1234".
            var goodLicenses = licenses.All(license => license.StartsWith(GetFormatedSerialNumber(fileH.SerialNumber), StringComparison.InvariantCultureIgnoreCase));
            if (!goodLicenses)
            {
                // A rejected set is cleared so that callers never unlock decoders from it.
                licenses = null;
            }
            return goodLicenses;
        }

        /// <summary>
        /// The key is the file version, the formatted serial number and the creation date joined
        /// together, then cut or padded with '0' to 32 characters. For example, "2" + "1234" + a
        /// 14-character date gives 19 characters, and 13 zeros are added.
        /// </summary>
        private string GenerateKey(Mp007FileHeader header)
        {
            var hash = header.FileVersion + GetFormatedSerialNumber(header.SerialNumber) + header.CreationDate;
            if (hash.Length >= 32)
            {
                return hash.Substring(0, 32);
            }
            return hash.PadRight(32, '0');
        }

        /// <summary>
        /// Deferred: each license is decrypted with the same key only when the sequence is
        /// enumerated.
        /// </summary>
        private IEnumerable<string> DecryptLicenses(IEnumerable<string> cryptedLicenses, string key)
        {
            return cryptedLicenses.Select(x => MpAes.Decrypt(x, key));
        }

        /// <summary>
        /// Removes every dot and every "M07"; for example "M07.12.345" becomes "12345".
        /// </summary>
        private string GetFormatedSerialNumber(string serialNumber)
        {
            var formatedSerialNumber = serialNumber.Replace(@".", string.Empty);
            formatedSerialNumber = formatedSerialNumber.Replace(@"M07", string.Empty);
            return formatedSerialNumber;
        }

        /// <summary>
        /// Every license must be at least 20 characters long. The 4 characters at offset 16 select
        /// the option: "4390", "4391", "4392" and "4395" set their flags, and any other code is
        /// ignored. The expert flag is reset first so that it never carries over from an earlier
        /// license set.
        /// </summary>
        private void UnlockDecoder(IEnumerable<string> licenses)
        {            
            var isoLicensed = false;
            var ecmaLicensed = false;
            var emvcoLicensed = false;
            _licenseModeExpertPresent = false;

            foreach (var license in licenses)
            {
                var optionLicense = license.Substring(16, 4);
                switch (optionLicense)
                {
                    case "4390":
                        isoLicensed = true;
                        break;
                    case "4391":
                        ecmaLicensed = true;
                        break;
                    case "4392":
                        emvcoLicensed = true;
                        break;
                    case "4395":
                        _licenseModeExpertPresent = true;
                        break;
                }
            }

            // The list is replaced, not extended, so decoders unlocked by earlier licenses
            // disappear. These names are always unlocked whatever the licenses, and several appear
            // in both spellings, with and without "ISO ".
            _mainViewModel.UnLookConfiguration = new List<string>
                                        {
                                            "Errors", "ISO14443 Char", "ISO 14443 Char", "FS Detect", "FC Detect",
                                            "FC Detect Ext", "14443", "ISO 14443", "7816-4(CL)", "ISO 7816-4(CL)",
                                            "FeliCa", "Vicinity", "Vicinity Char", "Sequence", 
                                        };
            _mainViewModel.UnLookConfiguration.Add("ISO 7816-4(C)");
            _mainViewModel.UnLookConfiguration.Add("7816-4(C)");
            _mainViewModel.UnLookConfiguration.Add("ISO 7816-3");
            _mainViewModel.UnLookConfiguration.Add("7816-3");
            _mainViewModel.UnLookConfiguration.Add("ISO7816 Char");
            _mainViewModel.UnLookConfiguration.Add("ISO 7816 Char");
            _mainViewModel.UnLookConfiguration.Add("SWP - UICC");
            _mainViewModel.UnLookConfiguration.Add("SWP - CLF");
            _mainViewModel.UnLookConfiguration.Add("LLC - UICC");
            _mainViewModel.UnLookConfiguration.Add("LLC - CLF");
            _mainViewModel.UnLookConfiguration.Add("HCI - UICC");
            _mainViewModel.UnLookConfiguration.Add("HCI - CLF");
            _mainViewModel.UnLookConfiguration.Add("CLF Char");
            _mainViewModel.UnLookConfiguration.Add("UICC Char");
            _mainViewModel.UnLookConfiguration.Add("Flow Control");
            // Each licensed option adds its own decoder names on top of the base set.
            if (emvcoLicensed)
            {
                _mainViewModel.UnLookConfiguration.Add("EMVCo");
            }
            if (ecmaLicensed)
            {
                _mainViewModel.UnLookConfiguration.Add("NFC Forum");
                _mainViewModel.UnLookConfiguration.Add("NFC IP-1");
                _mainViewModel.UnLookConfiguration.Add("LLCP");
            }
            if (isoLicensed)
            {
                _mainViewModel.UnLookConfiguration.Add("HCI");
            }
            //Optional licenses
            if (_licenseModeExpertPresent)
            {
                _mainViewModel.UnLookConfiguration.Add("Logic S2");
                _mainViewModel.UnLookConfiguration.Add("Logic S1");
                _mainViewModel.UnLookConfiguration.Add("C7");
                _mainViewModel.UnLookConfiguration.Add("Clock");
                _mainViewModel.UnLookConfiguration.Add("C2");
                _mainViewModel.UnLookConfiguration.Add("C1");
                _mainViewModel.UnLookConfiguration.Add("Etu Changes");
                _mainViewModel.UnLookConfiguration.Add("Vcc Class");
                _mainViewModel.UnLookConfiguration.Add("Phase");
                _mainViewModel.UnLookConfiguration.Add("Modulation State");
                _mainViewModel.UnLookConfiguration.Add("Other");
                _mainViewModel.UnLookConfiguration.Add("Trigger 1");
            }
        }

        /// <summary>
        /// The stream holds a crop header followed directly by a binary-serialized list of
        /// high-level data. Without a header, nothing is loaded.
        /// </summary>
        private void LoadMp007LogCropFile(string filepath)
        {
            using (var input = new Mp007OutputStream(filepath, FileMode.Open) { Position = 0 })
            {
                var logCropHeader = input.Deserialize<MpLogCropHeader>();
                if (logCropHeader == null)
                {
                    return;
                }

                // Restore dummy trace (list of high level events)
                try
                {
                    // The binder only lets whitelisted types through, so the payload must consist
                    // of the types allowed by HighLevelDataDeserializationBinder.
                    var binFormat = new BinaryFormatter() { Binder = new HighLevelDataDeserializationBinder() };
                    var highLevelDatas = (List<Model.HighLevelData>)binFormat.Deserialize(input);

                    // Converts HighLevelDatas to their corresponding CEventBases
                    var events = ConvertHighLevelDataToCEventBases(highLevelDatas);

                    // Fill-in view with the restored high-level events
                    Controller.AddEventHighLevel(events);
                }
                catch (Exception e)
                {
                    // A failed restore is written to the console and the trace log; the view keeps
                    // whatever it already showed.
                    Console.WriteLine(e);
                    CFileTools.TraceError(e);
                }
            }
        }

        /// <summary>
        /// Returns an empty list for null or empty input, so the controller always receives a list.
        /// </summary>
        private List<CEventBase> ConvertHighLevelDataToCEventBases(List<Model.HighLevelData> highlevelDatas)
        {
            if (highlevelDatas == null || highlevelDatas.Count == 0)
            {
                return new List<CEventBase>();
            }

            var events = new List<CEventBase>();
            foreach (var highLevelData in highlevelDatas)
            {
                // Spaces are removed before the hex is converted; for example "0A 1B" becomes
                // "0A1B", which gives the bytes 0x0A and 0x1B.
                var flags = CHexTools.ConvertHexStringToBytes(highLevelData.RawBytes.Replace(" ", ""));
                // ShortTitle is used both as the node's short value and as the event type.
                // Protocol must not be null, because its Name is read here.
                var eventBase = new CEventBase
                                    {
                                        ValueNode = new CEventNode { Value = highLevelData.Title, ShortValue = highLevelData.ShortTitle },
                                        Direction = highLevelData.Sender,
                                        EventDate = highLevelData.Start,
                                        EventDateEnd = highLevelData.End,
                                        ValueBytes = flags,
                                        NBBytes = highLevelData.NbBytes,
                                        EventType = new CEventType { EventType = highLevelData.ShortTitle },
                                        ProtocolName = highLevelData.Protocol.Name
                                    };

                events.Add(eventBase);
            }
            return events;
        }

        /// <summary>
        /// Layout of an SD file: a 4-byte "MPSY" header, 12 bytes, a 16-byte key block, a serial
        /// block, a board block, five license blocks, then the data blocks. After the key block,
        /// each block is AES-decrypted and XORed with the previous ciphertext block. The plaintext
        /// bytes of all blocks are summed for the final checksum. Returns true whenever the header
        /// matches, even if the checksum then fails.
        /// </summary>
        private bool LoadSDFile(string file)
        {
            uint checksumSd = 0;
            // The file is opened read-only but shares write and delete with other processes, so a
            // capture that is still being written can be read.
            using (FileStream fs = File.Open(file, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete))
            {
                var isFileSd = Input_ReadHeaderMPSY(fs, 4, 0, ref checksumSd);

                if (isFileSd)
                {
                    // byteCBC receives the raw key block, which starts the XOR chain for the next
                    // block.
                    string key = Input_Decrypt(fs, out _date, out byte[]byteCBC, ref checksumSd);

                    Input_GetSerialnumberBoardId(fs, key, out _mp007MachineIdentifier,
                        out var boardId, ref byteCBC, ref checksumSd);

                    Input_GetLicenses(fs, key, out var tab, ref byteCBC, ref checksumSd);

                    // The license key is built from the board ID and the serial number, not from
                    // the file key.
                    var realKey = CreateKey(boardId, _mp007MachineIdentifier);
                    _licenses = new List<string>();
                    foreach (var license in tab)
                    {
                        // License slots that contain 32 zero hex digits are treated as empty and
                        // skipped.
                        if (!license.Contains("00000000000000000000000000000000"))
                        {
                            _licenses.Add(MpAes.Decrypt(license, realKey));
                        }
                    }
                    // A license that does not match the serial number is only traced. The licenses
                    // are still unlocked and the data is still streamed.
                    var goodLicenses = _licenses.All(license => license.StartsWith(GetFormatedSerialNumber(_mp007MachineIdentifier), StringComparison.InvariantCultureIgnoreCase));
                    if (!goodLicenses)
                    {
                        CFileTools.TraceError("Corrupted License in " + file);
                    }

                    UnlockDecoder(_licenses);

                    // create mplog name
                    if (_date != null)
                    {
                        // The mplog file is placed next to the SD file, with the date appended
                        // when one was read.
                        Model.MplogPath = Path.GetDirectoryName(file) + "\\" + Path.GetFileNameWithoutExtension(file) +
                                  ((DateTime)_date).ToString(DateFormat) + ".mplog";
                    }
                    else
                    {
                        Model.MplogPath = Path.GetDirectoryName(file) + "\\" +
                                  Path.GetFileNameWithoutExtension(file) + ".mplog";
                    }

                    // Drops the first three characters of the serial before adding the "MP 007 0 0
                    // " prefix, as for streaming messages.
                    var shortSerialNumber = _mp007MachineIdentifier.Remove(0, 3);
                    _mp007MachineIdentifier = "MP 007 0 0 " + shortSerialNumber;
                    _mp007BoardIdentifier = boardId + "0000";
                    _mp007ModuleIdentifier = "7 " + "0 " + "0";
                    // StartSpy blocks until the analyser exists, so the data published below
                    // reaches a running analyser.
                    StartSpy();

                    // Each 16-byte ciphertext block is decrypted, XORed with the previous
                    // ciphertext, added to the checksum over the bytes actually read, and
                    // published. A short final read is cut to its real length before it is
                    // published.
                    byte[] buffer = new byte[16];
                    int bytesRead = fs.Read(buffer, 0, buffer.Length);
                    while (bytesRead != 0)
                    {
                        string cryptFlash = BitConverter.ToString(buffer).Replace("-", "");

                        string ss = MpAes.Decrypt(cryptFlash, key);

                        byte[] resBytes = DecryptXOR(CHexTools.ConvertHexStringToBytes(ss), byteCBC);

                        // copy byteCBC
                        byteCBC = buffer;
                        // buffer now points at the plaintext array, so the next read fills that
                        // array and leaves the ciphertext just saved in byteCBC intact.
                        buffer = resBytes;
                        checksumSd = checksumSd + DoChecksum(buffer, bytesRead);
                        if (bytesRead < buffer.Length)
                        {
                            byte[] tmp = new byte[bytesRead];
                            Buffer.BlockCopy(buffer, 0, tmp, 0, bytesRead);
                            buffer = tmp;
                        }
                        // A copy of the block is published as spy data from MPManager.
                        MPSDK4.Tools.MpEventAggregator.Publish(new MPSDK4.DataObjects.MpSpyData
                        {
                            Sender = MPSDK4.Enums.EmpDevice.MPManager,
                            Data = new List<byte>(buffer).ToArray()
                        });
                        bytesRead = fs.Read(buffer, 0, buffer.Length);
                    }

                    // After the loop, buffer holds the last plaintext block, and its bytes 12 to
                    // 15 are the stored checksum. They were added to the sum above, so they are
                    // subtracted again. For example, a sum of 1000 with stored bytes 1, 2, 3 and 4
                    // gives 990, which is compared with the UInt32 read from those four bytes.
                    byte[] checkSum = { buffer[12], buffer[13], buffer[14], buffer[15] };
                    checksumSd = checksumSd - buffer[12] - buffer[13] - buffer[14] - buffer[15];
                    if (checksumSd != BitConverter.ToUInt32(checkSum, 0))
                    {
                        // On a mismatch the trace is closed, the user is told, the stop is marked
                        // as requested and the analyser is stopped. Clearing _licenses tells
                        // OpenTrace that the file was rejected.
                        Messenger.Default.Send(new CloseTraceMessage(true));
                        MessageBoxTools.ShowModal("Unable to open file: " + file, "Corrupted File !");
                        _askStopAnalyse = true;
                        // Stop Spy Operation
                        StopMp007Analyzer();
                        _licenses = null;
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Sums the first bytesRead bytes into a uint, which wraps on overflow in the default
        /// unchecked context. For example, {1, 2, 255} with a count of 3 gives 258.
        /// </summary>
        private uint DoChecksum (byte[] buffer, int bytesRead)
        {
            uint res = 0;
            for (int i = 0; i < bytesRead; ++i)
            {
                res += buffer[i];
            }
            return res;
        }

        /// <summary>
        /// CreateKey
        /// Create the Key used for the SD File corresponding
        /// to serial number + Board ID(backwards)
        /// </summary>
        /// <param name="boardId"></param>
        /// <param name="serialNumber"></param>
        /// <returns></returns>
        private string CreateKey(string boardId, string serialNumber)
        {
            // The serial's ASCII bytes are written as "XX-XX-..." hex. Substring(8) drops the
            // first three bytes and the dashes are then removed. For example "ABC12" becomes
            // "41-42-43-31-32", then "-31-32", then "3132". The serial must be at least three
            // characters long.
            var snAscii = BitConverter.ToString(Encoding.ASCII.GetBytes(serialNumber)).Substring(8).Replace("-", "");
            if (string.IsNullOrEmpty(boardId) || string.IsNullOrEmpty(snAscii))
            {
                return string.Empty;
            }

            // The board ID must have at least 12 characters. For example, board "112233445566"
            // with "3132" gives "00" + "11223344" + "00" + "5566" + "3132".
            return "00" + boardId.Substring(0, 8) + "00" + boardId.Substring(8, 4) + snAscii;
        }

        /// <summary>
        /// Input_ReadHeaderMPSY
        /// Check if first File Bytes equal "MPSY"
        /// </summary>
        /// <param name="input">Stream</param>
        /// <param name="headerSize">Length of the header to read</param>
        /// <param name="offset">Offset in the buffer where the header is stored</param>
        /// <param name="checksumSD"></param>
        /// <returns>True or false</returns>
        private bool Input_ReadHeaderMPSY(Stream input, int headerSize, int offset, ref uint checksumSD)
        {
            // Reads headerSize bytes into the buffer at offset and adds them to the running
            // checksum. A short read or an exception means the file is not in SD format.
            byte[] value = new byte[headerSize + offset];
            int length = 0;

            try
            {
                var read = input.Read(value, offset, headerSize);
                checksumSD = checksumSD + this.DoChecksum(value, read);

                if (read < headerSize)
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }

            // This loop only leaves length equal to value.Length, so the decoded text covers
            // exactly the headerSize bytes after offset.
            for (; value.Length > length; length++)
            {
            }

            string identifier = Encoding.UTF8.GetString(value, offset, length - offset);
            if (string.Equals(identifier, IDENTIFIER_VALUE_FOR_SD_FILE))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Input_Decrypt
        /// Decrypt by searching the key in the Key list in stream
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="dateTime"></param>
        /// <param name="byteNoDecrypt"></param>
        /// <param name="checksumSD"></param>
        /// <returns></returns>
        private string Input_Decrypt(Stream stream, out DateTime? dateTime, out byte[] byteNoDecrypt, ref uint checksumSD)
        {            
            string decryptKey = string.Empty;

            // These 12 bytes are read but neither decoded nor added to the checksum.
            byte[] bufferDateTime = new byte[12];
            stream.Read(bufferDateTime, 0, 12);

            byte[] buffer = new byte[16];
            stream.Read(buffer, 0, buffer.Length);

            // The key block is turned into hex with dashes, which are removed for each key that is
            // tried.
            string cryptFlash = BitConverter.ToString(buffer);
            try
            {
                foreach (var key in LIST_KEY_LICENSE_FILE)
                {
                    var flash = MpAes.Decrypt(cryptFlash.Replace("-", ""), key);   

                    // check the magic word
                    var cmp = CHexTools.ConvertHexStringToBytes(flash.Substring(0, 16));
                    var ins = Encoding.UTF8.GetString(cmp);
                    if (ins.Equals(MAGIC_CODE_VALUE_FOR_SD_FILE))
                    {
                        decryptKey = key;
                        var resBytes = CHexTools.ConvertHexStringToBytes(flash);
                        // Only the block decrypted with the matching key is added to the checksum.
                        checksumSD = checksumSD + this.DoChecksum(resBytes, resBytes.Length);
                        break;
                    }
                }
            }
            catch
            {
                // When decryption throws, all outputs are null, including the returned key.
                byteNoDecrypt = null;
                dateTime = null;
                return null;
            }
            // The raw ciphertext, not the plaintext, is returned. The next block is XORed with it.
            byteNoDecrypt = buffer;
            dateTime = null;

            return decryptKey;
        }

        /// <summary>
        /// Input_GetSerialnumberBoardId
        /// Extract Serial number and boardId contained in stream
        /// </summary>
        /// <param name="input"></param>
        /// <param name="key"></param>
        /// <param name="serialNumber"></param>
        /// <param name="boardId"></param>
        /// <param name="byteCBC"></param>
        /// <param name="checksumSD"></param>
        private void Input_GetSerialnumberBoardId(Stream input, string key, out string serialNumber, out string boardId, ref byte[] byteCBC, ref uint checksumSD)
        {
            /* DECRYPT SERIAL NUMBER */
            try
            {
                // The first block after the key block holds the serial number: its first 11
                // plaintext bytes, read as UTF-8.
                byte[] buffer = new byte[16];
                input.Read(buffer, 0, buffer.Length);

                string cryptFlash = BitConverter.ToString(buffer).Replace("-", "");
                string str = MpAes.Decrypt(cryptFlash, key);

                byte[] resBytes = DecryptXOR(CHexTools.ConvertHexStringToBytes(str), byteCBC);

                // Each ciphertext block becomes the XOR partner of the next block, so blocks must
                // be read in file order.
                byteCBC = buffer;
                //Get serial number
                serialNumber = Encoding.UTF8.GetString(resBytes, 0, 11);
                checksumSD = checksumSD + this.DoChecksum(resBytes, resBytes.Length);

                /* DECRYPT BOARD ID */
                buffer = new byte[16];
                input.Read(buffer, 0, buffer.Length);

                cryptFlash = BitConverter.ToString(buffer).Replace("-", "");
                str = MpAes.Decrypt(cryptFlash, key);

                resBytes = DecryptXOR(CHexTools.ConvertHexStringToBytes(str), byteCBC);

                byteCBC = buffer;

                // The board ID is the first 6 plaintext bytes of the second block, written as 12
                // hex characters without dashes.
                var hex = BitConverter.ToString(resBytes).Replace("-", "");

                // get Board ID
                boardId = hex.Substring(0, 12);
                checksumSD = checksumSD + this.DoChecksum(resBytes, resBytes.Length);
            }
            catch
            {
                // When a block fails to decrypt, both outputs are null.
                serialNumber = null;
                boardId = null;
                return;
            }
        }

        /// <summary>
        /// Input_GetLicenses
        /// Extract Decrypted licenses contained in stream
        /// </summary>
        /// <param name="input"></param>
        /// <param name="key"></param>
        /// <param name="licenses"></param>
        /// <param name="byteCBC"></param>
        /// <param name="checksumSD"></param>
        private void Input_GetLicenses(Stream input, string key, out List<string> licenses, ref byte[] byteCBC, ref uint checksumSD)
        {
            try
            {
                licenses = new List<string>();
                // Exactly five license blocks follow the board ID. Each becomes a 32-character hex
                // string, zero slots included, and LoadSDFile filters out the zero slots.
                for (int i = 0; i < 5; i++)
                {
                    byte[] buffer = new byte[16];
                    input.Read(buffer, 0, buffer.Length);

                    string cryptFlash = BitConverter.ToString(buffer).Replace("-", "");
                    string str = MpAes.Decrypt(cryptFlash, key);

                    byte[] resBytes = DecryptXOR(CHexTools.ConvertHexStringToBytes(str), byteCBC);

                    byteCBC = buffer;
                    //Get license
                    var lic = BitConverter.ToString(resBytes).Replace("-", "");
                    licenses.Add(lic);
                    checksumSD = checksumSD + this.DoChecksum(resBytes, resBytes.Length);
                }
            }
            catch
            {
                // When any block fails, the whole license list is null.
                licenses = null;
                return;
            }
        }

        /// <summary>
        /// DecryptXOR
        /// </summary>
        /// <param name="data"></param>
        /// <param name="olddata"></param>
        /// <returns></returns>
        private byte[] DecryptXOR(byte[] data, byte[] olddata)
        {
            // XORs the first 16 bytes of both arrays, and both must hold at least 16. For example,
            // 0x0F with 0xF0 gives 0xFF.
            byte[] res = new byte[16];
            for (int i = 0; i < 16; i++)
            {
                res[i] = (byte) (data[i] ^ olddata[i]);
            }
            return res;
        }

        #region Streaming Methods
        /// <summary>
        /// Starts the spy.
        /// </summary>
        protected void StartSpy()
        {
            // When the viewer is hidden during capture, the trace is marked to be opened once the
            // analyser stops.
            if (!CPersistentContext.SpyMp007ShowInViewer)
            {
                _openTraceNoContinousMP007 = true;
            }
            var viewerResetEvent = new AutoResetEvent(false);

            // The analyser is built on a task that signals viewerResetEvent. Until then this
            // thread waits, and callers such as LoadSDFile or the streaming handler wait with it.
            Task.Factory.StartNew(() => InitializeAnalyzer(Model.MplogPath, viewerResetEvent));

            viewerResetEvent.WaitOne();
            // With one decoder or none there is no analyser, so nothing is streamed into the
            // viewer.
            if (Analyser == null)
            {
                return;
            }

            // The same event goes to the streaming task, which waits for the analyser because
            // shouldWaitForAnalyser is true.
            Task.Factory.StartNew(() => StartLoadStreamingInViewer(Model.MplogPath, Analyser.StreamInput, viewerResetEvent, true, true));
        }

        private string[] InitMp007License()
        {           
            // Six fixed slots, chosen by the 4-character code at offset 16 of each license. Codes
            // without a slot are dropped, slots without a license stay null, and a later license
            // with the same code replaces an earlier one.
            var licenses = new string[6];
            foreach (var license in _licenses)
            {
                var optionLicense = license.Substring(16, 4);
                switch (optionLicense)
                {
                    case "4390":
                        licenses[0] = license;
                        break;
                    case "4391":
                        licenses[1] = license;
                        break;
                    case "4392":
                        licenses[2] = license;
                        break;
                    case "4407":
                        licenses[3] = license;
                        break;
                    case "4416":
                        licenses[4] = license;
                        break;
                    case "4395":
                        licenses[5] = license;
                        break;
                }
            }
            return licenses;
        }

        protected void InitializeAnalyzer(string mplogFile, AutoResetEvent viewerResetEvent)
        {
            if (Controller.DecodersManager.DecodersCount <= 1)
            {
                // Nothing to decode with: no analyser, but StartSpy and the host are released.
                Analyser = null;
                viewerResetEvent.Set();
                _synchroSpyStartEvent.Set();
                return;
            }

            // Creation date is now, the file version is always 2 and the raw file name is fixed.
            // The identifiers come from the last SD file or streaming message.
            var args = new Mp007FileArgs
                           {
                               CreationDate = DateTime.Now.ToString(DateFormat),
                               FileVersion = 2,
                               MpLogFileName = mplogFile,
                               RawFileName = "streamingCapture.log",
                               MachineIdentifier = _mp007MachineIdentifier,
                               BoardIdentifier = _mp007BoardIdentifier,
                               ModuleIdentifier = _mp007ModuleIdentifier,
                               Licenses = InitMp007License().ToList(),
                           };
            Analyser = new Mp007Analyzer(args);
            // After StartAnalyze returns, both StartSpy and the host that sent the streaming start
            // are released.
            Analyser.StartAnalyze(viewerResetEvent);
            viewerResetEvent.Set();
            _synchroSpyStartEvent.Set();
        }

        /// <summary>
        /// The stream opened here belongs to StartLoadStreamingInViewer, which disposes it. No
        /// analyser exists for files on disk, so the load does not wait for one.
        /// </summary>
        public override void LoadMp007LogFile(string filepath)
        {
            var viewerResetEvent = new AutoResetEvent(false);
            Task.Factory.StartNew(() => StartLoadStreamingInViewer(filepath, new Mp007OutputStream(filepath, FileMode.Open), viewerResetEvent, false));
        }

        protected void StartLoadStreamingInViewer(string mplogFile, Stream outputStream, AutoResetEvent viewerResetEvent, bool shouldWaitForAnalyser, bool isStartspy = false)
        {
            // Decoders are aborted and re-created in continuous MP007 mode before the new input
            // stream is attached. Low-level output is on only with the expert license and
            // _lowLevelDisplay.
            CPersistentContext.TraceLoading = true;
            Controller.IsDecoderRunning = true;
            Model.MplogPath = mplogFile;
            Controller.DecodersManager.EntryDecoder.Abort();
            Controller.DecodersManager.InitDecoders();
            Controller.DecodersManager.SetContinuousFlow(true);
            Controller.DecodersManager.SetIsMp007(true);
            Controller.DecodersManager.SetShowLowLevel(_licenseModeExpertPresent && _lowLevelDisplay);
            Controller.DecodersManager.EntryDecoder.EntryFileName = mplogFile;
            Controller.DecodersManager.EntryDecoder.IsContinousFlowActive = true;
            Controller.DecodersManager.EntryDecoder.InputStream = outputStream;
            if (!_loadLayoutOk)
            {
                CrossThreadUtility.InvokeAction(LoadLayout);
            }
            var fileInfo = new FileInfo(mplogFile);
            var fileLength = fileInfo.Length;
            // ViewerMaxTraceSize is in KiB; for example 2048 allows 2,097,152 bytes. A larger file
            // asks for a cut range, and cancelling disposes the stream and loads nothing.
            if (fileLength > CPersistentContext.ViewerMaxTraceSize * 1024L)
            {
                if (!SetCutValue())
                {
                    outputStream.Dispose();
                    return;
                }
            }

            // Files loaded from disk are always shown. A spy capture is shown only when
            // SpyMp007ShowInViewer is set, and an explicit ini setting overrides both.
            var showInViewer = !isStartspy || CPersistentContext.SpyMp007ShowInViewer;
            Controller.IsMp007 = true;
            var loadConfig = new LoadInViewerMessage
            {
                FilePath = mplogFile,
                ShowInViewer = showInViewer  
            };
            if (MPManagerIniFile.Instance.ViewerDisplayDecoding != null)
            {
                loadConfig.ShowInViewer = (bool)MPManagerIniFile.Instance.ViewerDisplayDecoding;
            }
            // The stream is disposed and the file added to the recent list only after
            // LoadStreaming returns.
            Controller.LoadStreaming(loadConfig, viewerResetEvent, shouldWaitForAnalyser);
            outputStream.Dispose();
            ViewerSettingFiles.RecentFiles.AddRecentItem(mplogFile);
        }


        public override void StopMp007Analyzer()
        {
            // Stops reading whenever an analyser exists. A stop that was not marked as requested
            // shows an error and asks the host to mark the spy as stopped.
            Analyser?.Cmd_StopRead();
            Controller.IsDecoderRunning = false;
            if (!_askStopAnalyse)
            {
                MessageBoxTools.ShowModal("Unexpected Stop Spy : receive End of file from MP007", "Error Stop Spy", EModalMessageBoxButton.Ok, MessageBoxImage.Error);
                Messenger.Default.Send(new StartStopSpyMessage(false, true));
            }
            Controller.IsMp007 = false;

            // A capture that was hidden during streaming is reopened here from its mplog path. The
            // flag is then cleared so that it happens once.
            if (!CPersistentContext.SpyMp007ShowInViewer && _openTraceNoContinousMP007)
            {
                OpenTrace(new OpenTraceMessage(Model.MplogPath));
                _openTraceNoContinousMP007 = false;
            }
        }        
        #endregion

        /// <summary>
        /// Null messages and empty file lists are ignored; otherwise all files are loaded together
        /// for superimposing.
        /// </summary>
        private void SuperImpose(SuperimposeMessage obj)
        {
            if (obj == null)
            {
                return;
            }
            if (!obj.Files.Any())
            {
                return;
            }

            LoadPluginFiles(obj.Files);
        }

        protected override void ChangeToolBarCoupler(MPSDK.ICoupler coupler)
        {
        }


        #region Callback

        /// <summary>
        /// A connected coupler initialises the plugin if that has not happened yet, then the base
        /// handler runs.
        /// </summary>
        public void ConnectionChangedCallback(object sender, MPModel.EventsArgs.CouplerEventArgs args)
        {
            if (args.Coupler != null && !_pluginHasBeenInit)
            {
                InitPlugin();
            }
            base.ConnectionChangedCallback(sender, args);
        }

        /// <summary>
        /// Loads nothing from the project and always reports success.
        /// </summary>
        public bool LoadProject(XmlReader reader, IProjectSettings settings)
        {
            return true;
        }

        /// <summary>
        /// Never blocks closing.
        /// </summary>
        public bool AskForCanClose()
        {
            return true;
        }

        /// <summary>
        /// Prefixes are checked in this order. "COMMAND_EXPORT_STAT_" must come before
        /// "COMMAND_EXPORT_", which is a prefix of it; for example "COMMAND_EXPORT_STAT_X" goes to
        /// ExportStatRemote. Unmatched labels return "NO_RESPONSE".
        /// </summary>
        public override object MPManagerServerModeCallback(object sender, MPModel.EventsArgs.Plugins.PluginEventArgs args)
        {
            if (!_pluginHasBeenInit)
            {
                InitPlugin();
            }
            if (args.StatusLabel.StartsWith("COMMAND_DECODER_"))
            {
                return LoadInterpreterRemote(args.ObjectParameter);
            }
            if (args.StatusLabel.StartsWith("COMMAND_ANALYZE_"))
            {
                return AnalyzeTraceRemote(args.ObjectParameter);
            }
            if (args.StatusLabel.StartsWith("COMMAND_EXPORT_STAT_"))
            {
                return ExportStatRemote(args.ObjectParameter);
            }
            if (args.StatusLabel.StartsWith("COMMAND_EXPORT_"))
            {
                return ExportRemote(args.ObjectParameter);
            }
            if (args.StatusLabel.StartsWith("COMMAND_N_EXPORT_"))
            {
                return ExportNapaRemote(args.ObjectParameter);
            }
            return "NO_RESPONSE";
        }

        private string LoadInterpreterRemote(object param)
        {
            var syntax = "Error invalid parameters for this command - Expected : VIEWER DECODER /p:\"[path of the interpreters config file]\"";
            // A non-empty dictionary must contain "PATH". Responses are "DECODERS DONE" or
            // "DECODERS FAIL" followed by a code and a message.
            if (((Dictionary<string, string>)param).Count >= 1)
            {
                var mpcfFilePath = ((Dictionary<string, string>)param)["PATH"];
                if (!File.Exists(mpcfFilePath))
                {
                    return "DECODERS" + ' ' + "FAIL" + ' ' + "VWR3000" + ' ' + string.Format("Error {0} file not found", "MPIcf");
                }
                try
                {
                    Controller.DecodersManager.LoadDecodersFromXml(mpcfFilePath);
                }
                catch (Exception)
                {
                    return "DECODERS" + ' ' + "FAIL" + ' ' + "VWR3100" + ' ' + string.Format("Error while loading the {0} file ", "MPIcf");
                }
                return "DECODERS" + ' ' + "DONE";
            }
            return "DECODERS" + ' ' + "FAIL" + ' ' + "VWR1100" + ' ' + syntax;
        }

        private object AnalyzeTraceRemote(object param)
        {
            // "PATH" is required whenever any entry is present. A "DISPLAY" key only has to exist,
            // and "ORIGINAL" and "COMPARE" default to empty strings.
            var syntax = "Error invalid parameters for this command - Expected : VIEWER N_ANALYZE /p:\"[path of the mplog file]\" or VIEWER N_ANALYZE /p:\"[path of the mplog file]\" /d";
            if (((Dictionary<string, string>)param).Count >= 1)
            {
                //We load mplog file
                var mplogFilePath = ((Dictionary<string, string>)param)["PATH"];
                var display = ((Dictionary<string, string>)param).ContainsKey("DISPLAY");
                var original = ((Dictionary<string, string>)param).ContainsKey("ORIGINAL") ? ((Dictionary<string, string>)param)["ORIGINAL"] : string.Empty;
                var compare = ((Dictionary<string, string>)param).ContainsKey("COMPARE") ? ((Dictionary<string, string>)param)["COMPARE"] : string.Empty;
                if (!File.Exists(mplogFilePath))
                {
                    return "N_ANALYZE" + ' ' + "FAIL" + ' ' + "VWR2000" + ' ' + string.Format("Error {0} file not found", "mplog");
                }
                return _napaAnalyzer.NapaTraceErrorAnalyze(mplogFilePath, display, original, compare);
            }
            return "N_ANALYZE" + ' ' + "FAIL" + ' ' + "VWR1100" + ' ' + syntax;
        }

        private object ExportNapaRemote(object param)
        {
            var syntax = "Error invalid parameters for this command - Expected : VIEWER EXPORT /p:\"[path of the mplog file]\" or VIEWER EXPORT /p:\"[path of the mplog file]\" /r:\"[path of the cvs file]\"";
            // Unlike the other commands, PATH is optional here. An empty path skips the existence
            // check and is passed to the analyser as it is.
            var viewerParamList = (Dictionary<string, string>)param;
            if (viewerParamList.Count >= 1)
            {
                //We load mplog file
                var mplogFilePath = viewerParamList.ContainsKey("PATH") ? viewerParamList["PATH"] : string.Empty;
                var fileExportPath = viewerParamList.ContainsKey("EXPORT_PATH") ? viewerParamList["EXPORT_PATH"] : string.Empty;
                var overrideExport = viewerParamList.ContainsKey("OVERIDE");
                var display = viewerParamList.ContainsKey("DISPLAY");
                if (!string.IsNullOrEmpty(mplogFilePath) && !File.Exists(mplogFilePath))
                {
                    return "N_EXPORT" + ' ' + "FAIL" + ' ' + "VWR2000" + ' ' + string.Format("Error {0} file not found", "mplog");
                }
                // An existing export file is refused unless an "OVERIDE" key is present.
                // File.Exists is false for an empty path, so the default export path is never
                // refused here.
                if (File.Exists(fileExportPath) && !overrideExport)
                {
                    return "N_EXPORT" + ' ' + "FAIL" + ' ' + "VWR4000" + ' ' + "Error export file already exist";
                }
                return _napaAnalyzer.NapaTraceTimingAnalyze(mplogFilePath, fileExportPath, display);
            }
            return "N_EXPORT" + ' ' + "FAIL" + ' ' + "VWR1100" + ' ' + syntax;
        }

        private object ExportRemote(object param)
        {
            var syntax = "Error invalid parameters for this command - Expected : VIEWER EXPORT /p:\"[path of the mplog file]\" or VIEWER EXPORT /p:\"[path of the mplog file]\" /r:\"[path of the cvs file]\"";
            if (((Dictionary<string, string>)param).Count >= 1)
            {
                //We load mplog file
                var mplogFilePath = ((Dictionary<string, string>)param)["PATH"];
                var fileExportPath = ((Dictionary<string, string>)param).ContainsKey("EXPORT_PATH") ? ((Dictionary<string, string>)param)["EXPORT_PATH"] : string.Empty;
                var overrideExport = ((Dictionary<string, string>)param).ContainsKey("OVERIDE");

                if (!File.Exists(mplogFilePath))
                {
                    return "EXPORT" + ' ' + "FAIL" + ' ' + "VWR2000" + ' ' + string.Format("Error {0} file not found", "mplog");
                }
                if (File.Exists(fileExportPath) && !overrideExport)
                {
                    return "EXPORT" + ' ' + "FAIL" + ' ' + "VWR4000" + ' ' + "Error export file already exist";
                }

                // The handler is attached and the event reset before loading, so that only this
                // load's completion is counted. The wait gives up after 100 seconds and the
                // handler is always detached.
                Controller.LoadTraceFinished += ControllerOnLoadTraceFinished;
                _synchroLoadTraceEvent.Reset();
                LoadPluginFile(new LoadInViewerMessage{FilePath = mplogFilePath, ShowInViewer = true});
                var loadFinished = _synchroLoadTraceEvent.WaitOne(100 * 1000);
                Controller.LoadTraceFinished -= ControllerOnLoadTraceFinished;

                if (!loadFinished || _errorLoadTrace)
                {
                    return "EXPORT" + ' ' + "FAIL" + ' ' + "VWR2100" + ' ' + string.Format("Error while loading the {0} file ", "mplog");
                }
                try
                {
                    // export csv
                    if (string.IsNullOrEmpty(fileExportPath))
                    {
                        // With no export path, the file goes next to the loaded trace, under the
                        // same name with ".csv".
                        fileExportPath = Path.GetDirectoryName(Controller.GetTraceName()) + "//" + Path.GetFileNameWithoutExtension(Controller.GetTraceName()) + ".csv";
                    }
                    // Column and filter restrictions are switched off so the export covers the
                    // whole grid.
                    CPersistentContext.ExportColumnsCsvViewer = false;
                    CPersistentContext.ExportFilterCsvViewer = false;

                    // Only the first format that is switched on, in the order CSV, Excel, XML, is
                    // written. When none is on, "DONE" is returned and nothing is written.
                    if (CPersistentContext.ExportViewerCsvActivate)
                    {
                        Controller.MainViewModel.GridData.GenerateCsvData(fileExportPath);
                    }
                    else if (CPersistentContext.ExportViewerExcelActivate)
                    {
                        Controller.MainViewModel.GridData.GenerateExcelData(fileExportPath);
                    }                    
                    else if (CPersistentContext.ExportViewerXmlActivate)
                    {
                        Controller.MainViewModel.GridData.GenerateXmlData(fileExportPath);
                    }
                    return "EXPORT" + ' ' + "DONE";
                }
                catch (Exception)
                {
                    return "EXPORT" + ' ' + "FAIL" + ' ' + "VWR4100" + ' ' + "Error while generating export file";
                }
            }
            return "EXPORT" + ' ' + "FAIL" + ' ' + "VWR1100" + ' ' + syntax;
        }

        /// <summary>
        /// Records whether the load failed before releasing the export routine that is waiting.
        /// </summary>
        private void ControllerOnLoadTraceFinished(object sender, FinishedLoadTraceEventArgs finishedLoadTraceEventArgs)
        {
            _errorLoadTrace = finishedLoadTraceEventArgs.Error;
            _synchroLoadTraceEvent.Set();
        }

        private object ExportStatRemote(object param)
        {
            var syntax = "Error invalid parameters for this command - Expected : VIEWER EXPORT_STAT /p:\"[path of the mplog file]\" or VIEWER EXPORT_STAT /p:\"[path of the mplog file]\" /r:\"[path of the cvs file]\"";
            if (((Dictionary<string, string>)param).Count >= 1)
            {
                //We load mplog file
                var mplogFilePath = ((Dictionary<string, string>)param)["PATH"];
                var fileExportPath = ((Dictionary<string, string>)param).ContainsKey("EXPORT_PATH") ? ((Dictionary<string, string>)param)["EXPORT_PATH"] : string.Empty;
                var overrideExport = ((Dictionary<string, string>)param).ContainsKey("OVERIDE");

                if (!File.Exists(mplogFilePath))
                {
                    return "EXPORT_STAT" + ' ' + "FAIL" + ' ' + "VWR2000" + ' ' + string.Format("Error {0} file not found", "mplog");
                }
                if (File.Exists(fileExportPath) && !overrideExport)
                {
                    return "EXPORT_STAT" + ' ' + "FAIL" + ' ' + "VWR4000" + ' ' + "Error file already exist";
                }

                // Same load-and-wait sequence as ExportRemote: at most 100 seconds, with the
                // handler detached afterwards.
                Controller.LoadTraceFinished += ControllerOnLoadTraceFinished;
                _synchroLoadTraceEvent.Reset();
                LoadPluginFile(new LoadInViewerMessage { FilePath = mplogFilePath, ShowInViewer = true });
                var loadFinished = _synchroLoadTraceEvent.WaitOne(100 * 1000);
                Controller.LoadTraceFinished -= ControllerOnLoadTraceFinished;

                if (!loadFinished || _errorLoadTrace)
                {
                    return "EXPORT_STAT" + ' ' + "FAIL" + ' ' + "VWR2100" + ' ' + string.Format("Error while loading the {0} file ", "mplog");
                }
                try
                {                   
                    // export csv
                    if (string.IsNullOrEmpty(fileExportPath))
                    {
                        fileExportPath = Path.GetDirectoryName(Controller.GetTraceName()) + "//" + Path.GetFileNameWithoutExtension(Controller.GetTraceName()) + ".csv";
                    }
                    // Statistics are always exported as CSV, whatever the viewer export settings.
                    Controller.MainViewModel.StatisticData.GenerateCsvData(fileExportPath);
                    return "EXPORT_STAT" + ' ' + "DONE";
                }
                catch (Exception)
                {
                    return "EXPORT_STAT" + ' ' + "FAIL" + ' ' + "VWR4100" + ' ' + "Error while generating export file";
                }
            }
            return "EXPORT_STAT" + ' ' + "FAIL" + ' ' + "VWR1100" + ' ' + syntax;
        }       

        #endregion

        #region UI Methods

        /// <summary>
        /// Activates the plugin.
        /// </summary>
        public override void ActivatePlugin()
        {
            // Activation initialises the plugin when needed and builds the view through Value,
            // then refreshes the docks and takes focus.
            if (!_pluginHasBeenInit)
            {
                InitPlugin();
            }
            _designHasBeenInit = true;
            _viewerPluginView.Value.RefreshDocks();
            _viewerPluginView.Value.ForceFocus();            
        }

        /// <summary>
        /// Binds the dock panels to the current view model again.
        /// </summary>
        public override void ReinitDockPanels()
        {
            // Accessing Value builds the view if it does not exist yet.
            _viewerPluginView.Value.RefreshDocks();
        }

        protected override void ChangePlugin()
        {
            Messenger.Default.Send(new SwitchPluginMessage(Name));
        }

        protected override bool SetCutValue()
        {
            // The dialog is created on the UI thread and shown modally, and its result is read on
            // the UI thread.
            var dialog = CrossThreadUtility.InvokeAction(() => new Controls.CutTraceDialog());
            ModalDialogTools.ShowModal(dialog);
            bool result = false;
            CrossThreadUtility.InvokeAction(() =>
                                                {
                                                    if (dialog.Result == ResultType.Ok)
                                                    {
                                                        // The percentages are swapped when needed so that
                                                        // From is below To; for example 80 and 20 become 20
                                                        // and 80. Equal values are stored unchanged. Any
                                                        // result other than Ok returns false and leaves the
                                                        // controller untouched.
                                                        if (dialog.FromValue < dialog.ToValue)
                                                        {
                                                            Controller.FromPercent = dialog.FromValue;
                                                            Controller.ToPercent = dialog.ToValue;
                                                        }
                                                        else
                                                        {
                                                            Controller.FromPercent = dialog.ToValue;
                                                            Controller.ToPercent = dialog.FromValue;
                                                        }
                                                        result = true;
                                                    }
                                                });
            return result;
        }

        protected override void bgwLoadLog_LoadMpLogFileCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            // After the base completion, the load result and whether it came from superimposing
            // are broadcast.
            LoadMpLogCompleted();
            Messenger.Default.Send(new LoadCompleteMessage(Controller.FromSuperimpose, Controller.LoadingOk));
        }

        protected override void UpdateChartTool()
        {
        }

        protected override void ExitUi()
        {
            // Releases the locator's view models when the UI exits.
            ViewerViewModelLocator.Instance.CleanUp();
        }

        public FrameworkElement UserInterface 
        {
            get 
            {
                // Any read of the interface marks the design as initialised and builds the view if
                // needed.
                _designHasBeenInit = true;
                return _viewerPluginView.Value;
            }
        }

        #endregion

        #region Layout
        public void SaveLayout()
        {
            // Saves only when the view has been built and shown, so saving never creates the view.
            if (_viewerPluginView != null && _designHasBeenInit)
                _viewerPluginView.Value.SaveLayout("");
        }

        public void LoadLayout()
        {
            // Returns early when the view is not initialised, or when the layout is loaded and the
            // count has reached 2.
            if (_viewerPluginView == null || (_loadLayoutOk && _countLoadingLayout > 1))
            {
                return;
            }

            _countLoadingLayout++;
            _viewerPluginView.Value.LoadLayout(null,false);
            _loadLayoutOk = true;
        }

        public void ResetLayout()
        {
            _viewerPluginView.Value.ResetLayout();
        }
        #endregion

        #region Units

        protected override int GetMeanDate()
        {
            return 0;
        }
        #endregion

        #endregion

        /// <summary>
        /// Resolves the type names found in crop-file payloads and only lets a whitelisted set of
        /// types be created.
        /// </summary>
        sealed class HighLevelDataDeserializationBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                // Try whatever follows
                var resultType = Type.GetType(String.Format("{0}, {1}", typeName, assemblyName));
                if (resultType != null)
                {
                    return EnsureAllowedType(resultType, typeName);
                }

                // Else, try to use a "common" binding strategy
                typeName = typeName.Replace("DecodeUtils.Events.SymeRex.", "SymeRex.Model.").Replace("DecodeUtils", "SymeRex");
                // Types outside "System." are resolved against the executing assembly, whatever
                // assembly the payload names.
                if (!typeName.StartsWith("System."))
                {
                    assemblyName = System.Reflection.Assembly.GetExecutingAssembly().FullName;
                }
                return EnsureAllowedType(Type.GetType(String.Format("{0}, {1}", typeName, assemblyName)), typeName);
            }

            private static Type EnsureAllowedType(Type type, string typeName)
            {
                // An unresolved type and a type that is not allowed both stop deserialization with
                // the type name in the message.
                if (type == null || !IsAllowedType(type))
                {
                    throw new SerializationException(String.Format("Unexpected type {0} in high level data", typeName));
                }
                return type;
            }

            private static bool IsAllowedType(Type type)
            {
                // Arrays are judged by their element type and generic types by their definition
                // plus every argument, recursively. For example List<string> is allowed, but
                // Dictionary<string, int> is rejected because its definition is neither List<>,
                // Nullable<> nor from the application.
                if (type.IsArray)
                {
                    return IsAllowedType(type.GetElementType());
                }
                if (type.IsGenericType)
                {
                    var definition = type.GetGenericTypeDefinition();
                    if (definition != typeof(List<>) && definition != typeof(Nullable<>) && !IsApplicationAssembly(definition.Assembly))
                    {
                        return false;
                    }
                    return type.GetGenericArguments().All(IsAllowedType);
                }
                // Besides generics and arrays, only primitives, enums, a few value types, string,
                // and types from the application assemblies are allowed.
                return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(DateTime)
                       || type == typeof(TimeSpan) || type == typeof(decimal) || type == typeof(Guid)
                       || IsApplicationAssembly(type.Assembly);
            }

            private static bool IsApplicationAssembly(System.Reflection.Assembly assembly)
            {
                // The application assemblies are the ones that contain this binder, HighLevelData
                // and CEventBase.
                return assembly == typeof(HighLevelDataDeserializationBinder).Assembly
                       || assembly == typeof(Model.HighLevelData).Assembly
                       || assembly == typeof(CEventBase).Assembly;
            }
        }
    }
}
