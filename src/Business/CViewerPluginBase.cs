/*
 * Loads trace log files into a viewer plugin's controller and model, either from disk on a
 * BackgroundWorker or from a live spy capture stream piped through an analyser into the decoders.
 * Loads arrive through direct calls, Messenger messages registered in the constructor, or
 * callbacks from other plugins, and all of them reach a LoadPluginFile overload that picks the
 * superimpose, .mplog2 or regular path. BckGndSync starts signalled and each launch waits on it,
 * so a new worker starts only after the previous worker's completion handler has unsubscribed its
 * handlers and set it again. Decoder progress enters through Log_StateChange, is routed to
 * whichever worker exists, is mapped to ProgressBarEventArgs and is raised through
 * ProgressBarStateChange. Subclasses supply the UI side: toolbar changes, chart updates, cut
 * selection, exit and the completion handler.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using Alphaleonis.Win32.Filesystem;
using DecodersHandler.Messages;
using GalaSoft.MvvmLight.Messaging;
using MPCLogNET;
using MPCLogNET.Mp007;
using MPManager.Messages;
using MPModel.Enums;
using MPModel.EventsArgs;
using MPModel.EventsArgs.Plugins;
using MPModel.Interfaces.Plugins;
using MPModel.Resources;
using MPModel.Tools;
using MPModel.Tools.Benchmark;
using MPModel.Tools.ExtensionMethods;
using MPModel.Tools.Ini;
using MPModel.Tools.Wpf;
using MPSDK;
using MPSDK.Scope;
using SymeRex.ViewModel;
using FileInfo = Alphaleonis.Win32.Filesystem.FileInfo;

namespace SymeRex.Business
{
    /// <summary>
    /// Common pattern for plugin
    /// </summary>
    public abstract class CViewerPluginBase
    {
        /// <summary>
        /// Starts signalled so the first launch passes at once. A successful wait in WaitBckGndSync
        /// resets it, and the unsubscribe branch of each Subscribe method sets it again, so a
        /// second load blocks until the first worker has completed.
        /// </summary>
        protected readonly AutoResetEvent BckGndSync = new AutoResetEvent(true);
        /// <summary>
        /// The current loading worker. Each launch replaces it with a new instance. Log_StateChange
        /// reports progress to it before trying BgwLoadLogLowLevel.
        /// </summary>
        private System.ComponentModel.BackgroundWorker _bgwLoadLogHl;

        /// <summary>
        /// Low Level BackgroundWorker
        /// </summary>
        protected BackgroundWorker BgwLoadLogLowLevel;

        /// <summary>
        /// Controller of the plugin
        /// </summary>
        protected CViewerControllerBase Controller;

        /// <summary>
        /// True if the plugin is active
        /// </summary>
        private bool _isActive = true;

        /// <summary>
        /// Viewer ViewModel
        /// </summary>
        protected ViewModel.MainViewModel _mainViewModel;

        /// <summary>
        /// Display mode of the Low Level view
        /// </summary>
        protected bool _lowLevelDisplay = true;

        /// <summary>
        /// Used to cancel the MPManager Server Mode
        /// </summary>
        protected bool _askStopAnalyse;

        /// <summary>
        /// Launch again the Mp007 Server Mode if contact flow
        /// </summary>
        protected bool _openTraceNoContinousMP007;

        /// <summary>
        /// Built over Model in InitPluginBase. Each loaded path is added to its RecentFiles before
        /// the load and removed again when the load fails. OnExit copies the list back into
        /// CPersistentContext.
        /// </summary>
        protected CFileViewerSettings ViewerSettingFiles;

        /// <summary>
        /// Synchronization launching Spy Thread
        /// </summary>
        private AutoResetEvent _synchroStart;

        /// <summary>
        /// Captured in InitPluginBase from the thread that constructs the plugin; it is null if
        /// that thread has no synchronization context.
        /// </summary>
        protected SynchronizationContext SynchronizationContext;

        /// <summary>
        /// Capacity of the recent files list
        /// </summary>
        public const int RecentFilesCapacity = 5;

        /// <summary>
        /// MPManager Server Mode
        /// </summary>
        private MP300ACL1_Analyser _analyser;

        /// <summary>
        /// MP007 Server Mode
        /// </summary>
        protected Mp007Analyzer Analyser;

        /// <summary>
        /// Flag to stop Capture Thread
        /// </summary>
        private bool _askStopStreaming;

        /// <summary>
        /// Set by OtherPluginCallback from a "(superimpose)" path and read by LoadPluginFile when a
        /// load path carries that prefix. For example, "(superimpose)a.mplog|b.mplog" stores
        /// ["a.mplog", "b.mplog"]. A path with a single entry leaves the previous array in place.
        /// </summary>
        public string[] SuperimposedFiles;

        #region Public methods

        #region common

        /// <summary>
        /// Event when the State of the plugin changed
        /// </summary>
        public event EventHandler<PluginEventArgs> PluginStateChanged;

        /// <summary>
        /// Raise the PluginStateChanged event
        /// </summary>
        /// <param name="e">the new state</param>
        public virtual void OnPluginStateChanged(PluginEventArgs e)
        {
            // The handler is copied to a local first, so an unsubscribe between the null check and
            // the call cannot leave a null delegate to invoke.
            var handler = PluginStateChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }
               

        /// <summary>
        /// Action to unsubscribe to the BackGround Worker Event
        /// </summary>
        protected Action Unsubscribe { get; private set; }
        
        /// <summary>
        /// Stop the MP007 Server Mode Thread
        /// </summary>
        public abstract void StopMp007Analyzer();

        /// <summary>
        /// Change the Spy State
        /// </summary>
        public virtual event EventHandler<PluginEventArgs> PluginStateSpyChanged;

        /// <summary>
        /// Raise the PluginStateSpyChanged event
        /// </summary>
        /// <param name="e">the new state (usually from the MPManager)</param>
        protected virtual void OnPluginStateSpyChanged(PluginEventArgs e)
        {
            var handler = PluginStateSpyChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Change the state of the toolbar
        /// </summary>
        /// <param name="coupler"></param>
        protected abstract void ChangeToolBarCoupler(ICoupler coupler);

        /// <summary>
        /// The toolbar is updated even when no controller exists yet; only then is the new coupler
        /// forwarded to the controller.
        /// </summary>
        public void ConnectionChangedCallback(object sender, CouplerEventArgs args)
        {
            ChangeToolBarCoupler(args.Coupler);

            if (Controller != null)
            {
                Controller.ChangeCoupler(args.Coupler);
            }
        }

        /// <summary>
        /// Three kinds of arguments are handled. A superimpose path only stores files. An MPManager
        /// or MPScope argument loads its path. A connection-loss label stops the analysis. The
        /// connection-loss check does not depend on the first two branches, so it also runs for
        /// superimpose arguments.
        /// </summary>
        public void OtherPluginCallback(object sender, PluginEventArgs args)
        {
            if (args == null)
            {
                return;
            }

            if (args.Path != null && args.Path.StartsWith("(superimpose)"))
            {
                // Replace removes every occurrence of the prefix, not only the leading one, before
                // splitting on '|'.
                string[] filePaths = args.Path.Replace("(superimpose)", "").Split('|');
                if (filePaths.Length >= 2)
                {
                    SuperimposedFiles = filePaths;
                }                
            }
            else if (args.Type == EPluginType.MPManager || args.Type == EPluginType.MPScope)
            {
                /// Change Plugin
                if (args.StatusLabel != null)
                {
                    // With the label "Open trace in viewer" the plugin is switched and then the
                    // file is loaded. "Load trace from test suite" loads without switching. Any
                    // other label, including null, also only loads.
                    if (args.StatusLabel =="Load trace from test suite" || args.StatusLabel ==("Open trace in viewer"))
                    {
                        if (args.StatusLabel != "Load trace from test suite")
                        {
                            ChangePlugin();
                        }
                    }
                }

                LoadPluginFile(args.Path);             
            }

            // The labels are compared exactly, so case matters. The flag tells the capture side to
            // stop, and the MP007 analyser, if any, is told that communication is lost.
            if (args.StatusLabel == "Connection closed" || args.StatusLabel == "Connection lost" || args.StatusLabel == "Retry connection")
            {
                _askStopAnalyse = true;
                if (Analyser != null)
                {                     
                    Analyser.Cmd_CommunicationLost();
                }
            }
          }

        /// <summary>
        /// Change the toolbar state when the Coupler changed
        /// </summary>
        protected abstract void ChangePlugin();

        public List<KeyValuePair<string, string>> ExportProject(XmlReader reader, string newProjectPath)
        {
            return null;
        }

        /// <summary>
        /// Load a Mp007 log file
        /// </summary>
        /// <param name="filepath">Path of the log file</param>
        public abstract void LoadMp007LogFile(string filepath);

        /// <summary>
        /// Proceed the call to the MPManager Server Mode
        /// </summary>
        /// <param name="sender">MpManager</param>
        /// <param name="args">parameter </param>
        /// <returns></returns>
        public virtual object MPManagerServerModeCallback(object sender, PluginEventArgs args)
        {
            // The default answer is the marker string "NO_RESPONSE"; subclasses override this to
            // answer server-mode requests.
            return "NO_RESPONSE";
        }

        private void TerminatedRemoteMode()
        {
          }

        #endregion

        #region Project

        public bool LoadProject(XmlReader reader, CProjectSettings settings)
        {
            return true;
        }

        public bool SaveProject(XmlWriter writer, string projectFilename)
        {
            return true;
        }

        public bool SaveAsPluginFile(string filename)
        {
            // Returns true when there is no controller; otherwise it returns the controller's save
            // result.
            return Controller == null || Controller.SaveLogFile(filename);
        }

        public void SaveCutTrace(string filename, double beginDate, double endDate)
        {
            Controller.SaveCutTrace(filename, beginDate, endDate);
        }

        /// <summary>
        /// Handler registered for SaveInViewerMessage in the constructor; the bool result of the
        /// save is dropped.
        /// </summary>
        private void SaveAsFileMessageReceive(SaveInViewerMessage config)
        {
            SaveAsPluginFile(config.FilePath);
        }

        #endregion

        #region Load & Save files

        /// <summary>
        /// ".mpspy" is removed wherever it appears, so "trace.mplog.mpspy" is sent as
        /// "trace.mplog". The method returns true whatever the receiver of the OpenTraceMessage
        /// does.
        /// </summary>
        public bool LoadExternPluginFile(string filename)
        {
            
            // Load trace file
            Messenger.Default.Send<OpenTraceMessage>(new OpenTraceMessage(filename.Replace(".mpspy", string.Empty)));

            return true;            
        }

        /// <summary>
        /// Load a file in another thread
        /// </summary>
        /// <param name="filename"></param>
        public void LoadPluginFileForThread(object filename)
        {
            // Thread entry used by StateSpyChanged for continuous-flow loads. It passes true, so
            // it skips the UnLookConfiguration clear done by the string-only overload.
            Thread.Sleep(500);
            LoadPluginFile((string) filename, true);
        }

        public bool LoadPluginFile(string filename)
        {
            // Only this overload clears the unlock list; the other LoadPluginFile overloads keep
            // it.
            _mainViewModel.UnLookConfiguration.Clear();
            return LoadPluginFile(filename, false);
        }

        public virtual bool LoadPluginFile(string filename, bool byContactContinuousFlow)
        {
            // The path is wrapped in a message with ShowPopup set, so a large file can trigger the
            // SetCutValue prompt.
            return LoadPluginFile(new LoadInViewerMessage {FilePath = filename, ShowPopup = true}, byContactContinuousFlow);
        }

        /// <summary>
        /// Handler registered for LoadInViewerMessage. It always passes false for continuous flow
        /// and drops the result.
        /// </summary>
        public virtual void LoadPluginFile(LoadInViewerMessage config)
        {            
            LoadPluginFile(config, false);            
        }

        /// <summary>
        /// Returns false only when the user declines the cut for an oversized file. A missing
        /// model, controller, message or path, and a missing file, all return true.
        /// </summary>
        private bool LoadPluginFile(LoadInViewerMessage config, bool byContactContinuousFlow)
        {
            if (Model == null || config == null || Controller == null || config.FilePath == null)
            {
                return true;
            }

            // Any running decode is aborted and the range is reset to the full 0–100 before the
            // new load, so a previous cut does not carry over.
            Controller.AbortDecoding();
            Controller.FromPercent = 0;
            Controller.ToPercent = 100;

            // Load LowLevel as synchrone mode in continuous flow since background worker doesn't work fine in this mode
            Controller.SetContinuousFlow(byContactContinuousFlow);

            try
            {
                // The superimpose load uses the array last stored by OtherPluginCallback, not the
                // text of this path.
                if (config.FilePath.StartsWith("(superimpose)"))
                {
                    Controller.LoadMplogFiles(SuperimposedFiles, null);
                    return true;
                }

                
                FileInfo info = new FileInfo(config.FilePath);
                // A missing file throws FileNotFoundException here and lands in the catch, except
                // a continuous-flow file, whose length is read once the wait below has seen it.
                long length = byContactContinuousFlow && !info.Exists ? 0 : info.Length;

                // Low-level loading is enabled for both branches. Paths ending in ".mplog2"
                // (case-sensitive) go to their own worker, which skips the size check and the wait
                // for the file to exist.
                Controller.SetLoadLowLevel(true);
                // Launch Low Level display 
                if (config.FilePath.EndsWith(".mplog2"))
                {
                    // BackGround for speed   

                    InitializeAndLaunchBgWorker2(config.FilePath);
                }
                else
                {
                    // In continuous flow the capture file may not exist yet. A separate thread
                    // polls for it, and Join blocks this caller until it appears; the length is
                    // then read from the FileInfo that thread refreshed.
                    if (byContactContinuousFlow && !info.Exists)
                    {
                        ParameterizedThreadStart param = th_WaitFileExist;
                        Thread thread = new Thread(param);
                        thread.Start(info);
                        thread.Join();
                        length = info.Length;
                    }

                    // The setting is multiplied by 1024 before comparing with the byte length.
                    // With a setting of 2048 the threshold is 2,097,152 bytes; a larger file with
                    // ShowPopup set asks SetCutValue, and a refusal aborts the load.
                    if (config.ShowPopup && length > CPersistentContext.ViewerMaxTraceSize*1024)
                    {
                        // If log file is too big, user must accept to lose performance but gain in accurancy                        
                        if (!SetCutValue())
                        {
                            return false;
                        }

                        
                    }
                    InitializeAndLaunchBgWorker(config);  
                }                
                
            }
            catch (FileNotFoundException)
            {
                // A modal message reports the path, and the method still returns true.
                MessageBoxTools.ShowModal("File missing " + config.FilePath);
                return true;
            }

            return true;
        }

        /// <summary>
        /// Refresh is needed because FileInfo keeps the existence state it read earlier. The loop
        /// re-reads it every 100 ms and returns only once the file exists.
        /// </summary>
        private void th_WaitFileExist(object fileinfo)
        {
            do
            {
                ((FileInfo)fileinfo).Refresh();
                Thread.Sleep(100);
            } while (!((FileInfo)fileinfo).Exists);
        }

        /// <summary>
        /// Handler registered for LoadInViewer2FilesMessage. It resets the range to 0–100 and
        /// launches the multi-file worker, with no size prompt and no wait for files.
        /// </summary>
        private void LoadPluginFiles(LoadInViewer2FilesMessage config)
        {
            if (Model == null || config == null)
            {
                return;
            }

            Controller.FromPercent = 0;
            Controller.ToPercent = 100;

            try
            {
                InitializeAndLaunchBgWorker(config);
            }
            catch (FileNotFoundException)
            {
                MessageBoxTools.ShowModal("File missing ");
            }            
        }

        /// <summary>
        /// Wraps the names in a message with ShowPopup set and takes the same path as a Messenger
        /// request.
        /// </summary>
        public void LoadPluginFiles(IEnumerable<string> filenames)
        {
            LoadPluginFiles(new LoadInViewer2FilesMessage { FilesPath = filenames, ShowPopup = true });
        }

        #endregion

        /// <summary>
        /// The subscribe branch aborts any running decode and clears IsDecoderRunning, because
        /// AsyncLoadMpLog2File returns at once while that flag is set. It stores an Unsubscribe
        /// action bound to this variant, so the completion handler removes exactly these handlers.
        /// The unsubscribe branch then sets BckGndSync to release the next waiting launch.
        /// </summary>
        private void SubscribeUnsubscribeInitializeAndLaunchBgWorker2(bool subscribe = true)
        {
            if (subscribe)
            {
                if (Controller.IsDecoderRunning)
                {
                    Controller.AbortDecoding();
                    Controller.IsDecoderRunning = false;
                }

                _bgwLoadLogHl.DoWork += AsyncLoadMpLog2File;
                _bgwLoadLogHl.ProgressChanged += bgwLoadLog_ProgressChanged;
                _bgwLoadLogHl.RunWorkerCompleted += CompleteLaunchBgWorker2;

                Unsubscribe = () => SubscribeUnsubscribeInitializeAndLaunchBgWorker2(false);
            }
            else
            {
                _bgwLoadLogHl.DoWork -= AsyncLoadMpLog2File;
                _bgwLoadLogHl.ProgressChanged -= bgwLoadLog_ProgressChanged;
                _bgwLoadLogHl.RunWorkerCompleted -= CompleteLaunchBgWorker2;
                
                Unsubscribe = null;
                BckGndSync.Set();
            }
        }

        /// <summary>
        /// The subclass completion handler runs first; only then does Unsubscribe set BckGndSync.
        /// This means a waiting load cannot start before the previous completion has been handled.
        /// </summary>
        private void CompleteLaunchBgWorker2(object s, RunWorkerCompletedEventArgs e)
        {
            bgwLoadLog_LoadMpLogFileCompleted(s, e);
            if (Unsubscribe != null)
            {
                Unsubscribe();
            }
        }

        private void InitializeAndLaunchBgWorker2(string filename)
        {
            // The path is added to the recent list before waiting, so it appears there even while
            // an earlier load is still running.
            ViewerSettingFiles.RecentFiles.AddRecentItem(filename);

            // Waits until the previous worker has completed and unsubscribed.
            WaitBckGndSync();

            // Each load gets a fresh worker with progress and cancellation enabled. The previous
            // instance's handlers were already removed by its Unsubscribe.
            _bgwLoadLogHl = new BackgroundWorker {WorkerReportsProgress = true, WorkerSupportsCancellation = true};                        
            SubscribeUnsubscribeInitializeAndLaunchBgWorker2();
            Log_StateChange(0);

            // The path string is the worker argument; AsyncLoadMpLog2File reads it back through
            // ToString.
            _bgwLoadLogHl.RunWorkerAsync(filename);            
        }

        #region Spy

        public virtual void OnStreamingCaptureMessageReceived(StreamingCaptureMessage message)
        {
            if (message == null)
            {
                return;
            }
            
            // Null messages are dropped; the capture work is handed to TaskFactoryHelper.StartNew.
            TaskFactoryHelper.StartNew(() => LaunchStreamingTask(message));
        }

        /// <summary>
        /// Any state other than Start, including StartCrypted, takes the stop branch and clears
        /// CancelTrace. StartCrypted then sets CancelTrace to true, so it ends with streaming
        /// stopped and CancelTrace true.
        /// </summary>
        private void LaunchStreamingTask(StreamingCaptureMessage mess)
        {            
            // Start watching
            if (mess.CaptureState == EStreamingCaptureState.Start)
            {
                _synchroStart = mess.SynchroEvent;
                AsyncLoadStreaming(mess);
            }
            else
            {
                AsyncStopStreaming();   
                Controller.CancelTrace = false;             
            }

            if (mess.CaptureState == EStreamingCaptureState.StartCrypted)
            {
                Controller.CancelTrace = true;
            }
        }

        #endregion

        #region BackGroundWorker
        /// <summary>
        /// Unlike the other two variants, this one does not call AbortDecoding; LoadPluginFile has
        /// already aborted decoding on this path. It shares CompleteLaunchBgWorker with the
        /// multi-file variant, and the stored Unsubscribe action decides which DoWork handler is
        /// removed.
        /// </summary>
        private void SubscribeUnsubscribeInitializeAndLaunchBgWorker(bool subscribe = true)
        {
            if (subscribe)
            {
                if (Controller.IsDecoderRunning)
                {
                    Controller.IsDecoderRunning = false;
                }

                _bgwLoadLogHl.DoWork += AsyncLoadMpLogFile;
                _bgwLoadLogHl.ProgressChanged += bgwLoadLog_ProgressChanged;
                _bgwLoadLogHl.RunWorkerCompleted += CompleteLaunchBgWorker;

                Unsubscribe = () => SubscribeUnsubscribeInitializeAndLaunchBgWorker(false);

                
            }
            else
            {
                _bgwLoadLogHl.DoWork -= AsyncLoadMpLogFile;
                _bgwLoadLogHl.ProgressChanged -= bgwLoadLog_ProgressChanged;
                _bgwLoadLogHl.RunWorkerCompleted -= CompleteLaunchBgWorker;
                
                Unsubscribe = null;

                BckGndSync.Set();
            }
        }

        /// <summary>
        /// Same pattern for several files. Any running decode is aborted and the flag cleared, so
        /// AsyncLoadMpLogFiles does not return at its guard.
        /// </summary>
        private void SubscribeUnsubscribeInitializeAndLaunchBgWorkerFiles(bool subscribe = true)
        {
            if (subscribe)
            {
                if (Controller.IsDecoderRunning)
                {
                    Controller.AbortDecoding();
                    Controller.IsDecoderRunning = false;
                }

                _bgwLoadLogHl.DoWork += AsyncLoadMpLogFiles;
                _bgwLoadLogHl.ProgressChanged += bgwLoadLog_ProgressChanged;
                _bgwLoadLogHl.RunWorkerCompleted += CompleteLaunchBgWorker;

                Unsubscribe = () => SubscribeUnsubscribeInitializeAndLaunchBgWorkerFiles(false);
            }
            else
            {
                _bgwLoadLogHl.DoWork -= AsyncLoadMpLogFiles;
                _bgwLoadLogHl.ProgressChanged -= bgwLoadLog_ProgressChanged;
                _bgwLoadLogHl.RunWorkerCompleted -= CompleteLaunchBgWorker;
                
                Unsubscribe = null;
                BckGndSync.Set();
            }
        }

        private void CompleteLaunchBgWorker(object s, RunWorkerCompletedEventArgs e)
        {
            bgwLoadLog_LoadMpLogFileCompleted(s, e);
            if (Unsubscribe != null)
            {
                Unsubscribe();
            }
        }

        /// <summary>
        /// The completion handler that releases BckGndSync is queued on the UI thread, so a wait
        /// on that thread keeps the dispatcher running until the previous worker has completed.
        /// </summary>
        private void WaitBckGndSync()
        {
            var dispatcher = System.Windows.Application.Current != null ? System.Windows.Application.Current.Dispatcher : null;
            // Polls every 50 ms. On the dispatcher thread, each miss runs an empty
            // Background-priority Invoke so queued work of that priority or higher gets processed.
            // On any other thread it just keeps waiting.
            while (!BckGndSync.WaitOne(50))
            {
                if (dispatcher != null && dispatcher.CheckAccess())
                {
                    dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() => { }));
                }
            }
        }

        private void InitializeAndLaunchBgWorker(LoadInViewerMessage config)
        {
            // A null message or path returns before the recent list, the wait or a new worker is
            // touched.
            if (config == null || config.FilePath == null)
            {
                return;
            }

            ViewerSettingFiles.RecentFiles.AddRecentItem(config.FilePath);
            
            WaitBckGndSync();

            _bgwLoadLogHl = new BackgroundWorker {WorkerReportsProgress = true, WorkerSupportsCancellation = true};            
            SubscribeUnsubscribeInitializeAndLaunchBgWorker();            
            Log_StateChange(0);

            // The whole message is the worker argument; AsyncLoadMpLogFile casts it back, falling
            // back to the argument's text.
            _bgwLoadLogHl.RunWorkerAsync(config);            
        }

        private void InitializeAndLaunchBgWorker(LoadInViewer2FilesMessage config)
        {
            if (config == null)
            {
                return;
            }

            // Every path is added to the recent list before loading; AsyncLoadMpLogFiles removes
            // all of them if the combined load fails.
            foreach (string file in config.FilesPath)
            {
                ViewerSettingFiles.RecentFiles.AddRecentItem(file);
            }

            WaitBckGndSync();

            _bgwLoadLogHl = new BackgroundWorker {WorkerReportsProgress = true, WorkerSupportsCancellation = true};            
            SubscribeUnsubscribeInitializeAndLaunchBgWorkerFiles();
            Log_StateChange(0);
                      
            _bgwLoadLogHl.RunWorkerAsync(config);                            
        }
        #endregion

        #region BackGroundWorker Actions

        #region Spy

        private void AsyncLoadStreaming(StreamingCaptureMessage mess)
        {
            // The unlock list is replaced before the running check, so it is reset even when a
            // decode is already running and the method returns early.
            _mainViewModel.UnLookConfiguration = new List<string>();

            if (Controller.IsDecoderRunning)
            {
                return;
            }

            // Setting IsDecoderRunning here makes the DoWork handlers of file loads started
            // meanwhile return at their guard.
            CPersistentContext.TraceLoading = true;
            Controller.IsDecoderRunning = true;
            
            ViewerSettingFiles.RecentFiles.AddRecentItem(mess.CaptureFile);
            Model.TemporaryMplogPath = TempFileTools.GetTempFileName();
            
            AutoResetEvent flowCaptureStarted = new AutoResetEvent(false);

            Stream captureStream = Controller.Coupler.GetSpyStream();
            Thread.Sleep(500);

            // Init MpManager Server Mode
            _analyser = new MP300ACL1_Analyser(captureStream, mess.CaptureFile, mess.RawFile);
            // Data flows from the coupler's spy stream through the analyser, whose output becomes
            // the entry decoder's input in continuous-flow mode, tagged with the capture file
            // name.
            Controller.DecodersManager.InitDecoders();

            // input pipe
            Controller.DecodersManager.SetContinuousFlow(true);
            Controller.DecodersManager.EntryDecoder.EntryFileName = mess.CaptureFile;
            Controller.DecodersManager.EntryDecoder.InputStream = _analyser.Output;
            Controller.SetLoadLowLevel(true);

            _analyser.StartAnalyzeAsync();
            _analyser.Evt_AnalyzeEnded += _analyser_Evt_AnalyzeEnded;            

            // Start watching
            _synchroStart.Set();
            // _synchroStart is the event carried by the start message, set once the pipeline is
            // wired. flowCaptureStarted is handed to LoadStreaming already signalled.
            flowCaptureStarted.Set();

            Controller.LoadStreaming(new LoadInViewerMessage { FilePath = mess.CaptureFile, ShowPopup = true }, flowCaptureStarted, true);
        }

        /// <summary>
        /// The analyser's end tears down streaming only after AsyncStopStreaming has asked for it;
        /// otherwise the event is ignored. The request flag is cleared at the end, so a later
        /// capture needs its own stop request.
        /// </summary>
        void _analyser_Evt_AnalyzeEnded(object sender, System.EventArgs e)
        {
            if (!_askStopStreaming)
            {
                return;
            }
           
            // Stop watching
            _askStopAnalyse = true;
            Controller.Coupler.StopSpyStream();
            Controller.StopStreaming();
            _askStopStreaming = false;
            
        }


        /// <summary>
        /// Only flags are set here; the spy stream and the controller's streaming are stopped in
        /// _analyser_Evt_AnalyzeEnded once the analyser ends.
        /// </summary>
        private void AsyncStopStreaming()
        {
            Watchlog.Start("Decoding");
            
            _askStopStreaming = true;
            _askStopAnalyse = true;
        }

        #endregion

        #region File

        private void AsyncLoadMpLogFile(object sender, DoWorkEventArgs e)
        {
            // When a decode is already running, the handler returns at once. The worker still
            // completes, so the completion handler and Unsubscribe still run.
            if (Controller.IsDecoderRunning)
            {
                return;
            }

            // A file is loaded when no spy is in progress or when the spy is meant to be shown.
            // Otherwise a LoadSpyCompleteMessage is sent instead. Either way, both flags are reset
            // below.
            if (!Controller.SpyInProgress || Controller.ShowSpyInViewer)
            {
                CPersistentContext.TraceLoading = true;
                Controller.IsDecoderRunning = true;

                // When Cast yields null, a message is built from the argument's text, for example
                // a bare path string.
                LoadInViewerMessage config = e.Argument.Cast<LoadInViewerMessage>();
                if(config == null)
                {
                    config = new LoadInViewerMessage { FilePath = e.Argument.ToString()};
                }

                {
                    // The INI setting, when present, overrides the message's ShowInViewer value.
                    var inidisplayDecoding = MPManagerIniFile.Instance.ViewerDisplayDecoding;
                    if (inidisplayDecoding != null)
                    {
                        config.ShowInViewer = MPManagerIniFile.Instance.ViewerDisplayDecoding.Value;
                    }
                }

                // A failed load removes the path again, undoing the add made in
                // InitializeAndLaunchBgWorker.
                if (!Controller.LoadMplogFile(config, false))
                {
                    ((Collection<string>)ViewerSettingFiles.RecentFiles).Remove(config.FilePath);
                }
            }
            else
            {
                Messenger.Default.Send(new LoadSpyCompleteMessage(string.Empty, true));
            }

            // Resets the running and spy flags and detaches Log_StateChange from the decoders
            // manager.
            Controller.IsDecoderRunning = false;
            Controller.SpyInProgress = false;
            Controller.DecodersManager.StateChangeEvent -= Log_StateChange;
        }


        private void AsyncLoadMpLogFiles(object sender, DoWorkEventArgs e)
        {
            // With one decoder or none, the multi-file load does nothing, and so does a load that
            // starts while a decode runs.
            if (Controller.IsDecoderRunning || Controller.DecodersManager.DecodersCount <= 1)
            {
                return;
            }

            CPersistentContext.TraceLoading = true;
            Controller.IsDecoderRunning = true;

            bool isLoaded;

            // Accepts either the message or a bare sequence of paths; any other argument ends the
            // handler.
            LoadInViewer2FilesMessage config = e.Argument as LoadInViewer2FilesMessage;
            if (config == null)
            {
                IEnumerable<string> filenames = e.Argument as IEnumerable<string>;
                if (filenames == null)
                {
                    return;
                }

                config = new LoadInViewer2FilesMessage {FilesPath = filenames};
            }

            // finally clears the running flag even if LoadMplogFiles throws.
            try
            {
                isLoaded = Controller.LoadMplogFiles(config, null);
            }
            finally
            {
                Controller.IsDecoderRunning = false;
            }

            if (!isLoaded)
            {
                foreach (string file in config.FilesPath)
                {
                    ((Collection<string>)ViewerSettingFiles.RecentFiles).Remove(file);
                }
            }

            Controller.IsDecoderRunning = false;
            Controller.DecodersManager.StateChangeEvent -= Log_StateChange;
        }

        #endregion

        #region File2
        private void AsyncLoadMpLog2File(object sender, DoWorkEventArgs e)
        {
            if (Controller.IsDecoderRunning)
            {
                return;
            }

            CPersistentContext.TraceLoading = true;
            Controller.IsDecoderRunning = true;                            
            
            bool isLoaded;            

            try
            {                
                // The argument is the path string passed by InitializeAndLaunchBgWorker2; finally
                // clears the running flag even if the load throws.
                isLoaded = Controller.LoadMplog2File(e.Argument.ToString());
            }
            finally
            {
                Controller.IsDecoderRunning = false;
            }

            // A failed load removes the path from the recent list, undoing
            // InitializeAndLaunchBgWorker2.
            if (!isLoaded)
            {
                ((Collection<string>)ViewerSettingFiles.RecentFiles).Remove(e.Argument.ToString());
            }

            Controller.DecodersManager.StateChangeEvent -= Log_StateChange;
        }
        #endregion

        #region Events Display

        /// <summary>
        /// Low-level mapping. Values of 0 or less hide the bar at 0. Exactly 100 hides it with the
        /// text "Computing LODs..." and value 0. Anything else, including 150, is displayed as
        /// given.
        /// </summary>
        protected void bgwLoadLog_ProgressChangedLL(object sender, ProgressChangedEventArgs e)
        {
            ProgressBarEventArgs progress = new ProgressBarEventArgs {NewValue = e.ProgressPercentage, Text = "Loading low level..."};         

            if (e.ProgressPercentage <= 0)
            {
                progress.NewValue = 0;
                progress.State = ProgressBarEventArgs.EState.Hide;
            }
            else if (e.ProgressPercentage == 100)
            {
                progress.Text = "Computing LODs...";
                progress.State = ProgressBarEventArgs.EState.Hide;
                progress.NewValue = 0;
            }
            else
            {
                progress.State = ProgressBarEventArgs.EState.Display;
            }
                        

            OnProgressBarStateChange(progress);
        }

        /// <summary>
        /// Mapping for file loading. -5 becomes Hide at 0, 40 becomes Display at 40, and 120
        /// becomes IsDone clamped to 100. The text is always "Loading file...".
        /// </summary>
        private void bgwLoadLog_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Notify user on trace filling
            ProgressBarEventArgs progress = new ProgressBarEventArgs {NewValue = e.ProgressPercentage};
            if (e.ProgressPercentage <= 0)
            {
                progress.NewValue = 0;
                progress.State = ProgressBarEventArgs.EState.Hide;
            }
            else if (e.ProgressPercentage >= 100)
            {
                progress.NewValue = 100;
                progress.State = ProgressBarEventArgs.EState.IsDone;
            }
            else
            {
                progress.State = ProgressBarEventArgs.EState.Display;
            }

            progress.Text = "Loading file...";
            OnProgressBarStateChange(progress);
        }

        /// <summary>
        /// Called when the background loading of a log file is completed
        /// </summary>
        protected abstract void bgwLoadLog_LoadMpLogFileCompleted(object sender, RunWorkerCompletedEventArgs e);

        #endregion

        /// <summary>
        /// When a mpLog file is loaded, Update charts
        /// </summary>
        protected void LoadMpLogCompleted()
        {
            // The bar is hidden with "Loading charts..." while UpdateChartTool runs, then marked
            // IsDone. After that, Log_StateChange is detached and BgwLoadLogLowLevel is dropped
            // when no high-level worker exists.
            ProgressBarEventArgs progress;

            progress = new ProgressBarEventArgs {NewValue = 0, State = ProgressBarEventArgs.EState.Hide};
            progress.Text = "Loading charts...";
            OnProgressBarStateChange(progress);

            UpdateChartTool();

            progress = new ProgressBarEventArgs {NewValue = 0, State = ProgressBarEventArgs.EState.IsDone};

            OnProgressBarStateChange(progress);

            Controller.DecodersManager.StateChangeEvent -= Log_StateChange;
            if (_bgwLoadLogHl == null)
            {
                BgwLoadLogLowLevel = null;
            }

            TerminatedRemoteMode();
        }

        #endregion

        #region Exit

        /// <summary>
        /// Replaces the persisted recent-files collection with the current list, creating the
        /// collection if none exists. It then clears the model's temporary paths before the
        /// subclass exits its UI.
        /// </summary>
        public void OnExit()
        {
            if (CPersistentContext.ViewerRecentFiles == null)
            {
                CPersistentContext.ViewerRecentFiles = new StringCollection();
            }

            CPersistentContext.ViewerRecentFiles.Clear();
            CPersistentContext.ViewerRecentFiles.AddRange(ViewerSettingFiles.RecentFiles.ToArray());

            Model.TemporaryMplogPath = null;
            Model.TemporarySuperimposedMplogPath = null;
            ExitUi();
        }

        protected abstract void ExitUi();

        #endregion

        #region IPlugin implementation
        /// <summary>
        /// Does nothing
        /// </summary>
        public void CreateFile()
        {
        }

        /// <summary>
        /// Does nothing
        /// </summary>
        public void Print()
        {
        }

        public abstract void ReinitDockPanels();

        /// <summary>
        /// Activate the plugin
        /// </summary>
        public abstract void ActivatePlugin();

        /// <summary>
        /// Does nothing
        /// </summary>
        public void ReloadPanels()
        {
        }
        #endregion

        #region Services

        /// <summary>
        /// Update the ToolControlSpy
        /// </summary>
        protected abstract void UpdateChartTool();

        /// <summary>
        /// Set limit size of the lists in pixels.
        /// </summary>
        /// <returns>Selection of Log is the Y size of the log > 5000000 points</returns>
        protected abstract bool SetCutValue();

        /// <summary>
        /// Calculate the middle date of the log
        /// </summary>
        /// <returns></returns>
        protected abstract int GetMeanDate();
        #endregion

        #endregion
        #region Members

        #region properties
        public ViewModel.MainViewModel MainViewModel
        {
            get
            {
                return _mainViewModel;
            }
        }

        /// <summary>
        /// Model of the plugin
        /// </summary>
        protected internal CViewerModel Model { get; private set; }

        /// <summary>
        /// Name of the plugin
        /// </summary>
        public string Name
        {
            get { return CResources.PluginName; }
        }

        public bool ProjectSettingsSaved
        {
            get { return true; }
        }


        /// <summary>
        /// Settings of the plugin
        /// </summary>
        public PluginState PluginState { get; private set; }

        /// <summary>
        /// Settings caontaining paths of last files opened
        /// </summary>
        public IFileSettings FileSettings
        {
            get { return ViewerSettingFiles; }
        }

        /// <summary>
        /// Is visivle
        /// </summary>
        public bool IsVisible
        {
            get { return true; }
        }

        /// <summary>
        /// Can open        
        /// </summary>
        public bool CanOpen
        {
            get { return true; }
        }

        /// <summary>
        /// Can create
        /// </summary>
        public bool CanNew
        {
            get { return false; }
        }

        /// <summary>
        /// Can save if the log is coming from a file
        /// </summary>
        public bool CanSave
        {
            get
            {
                // Saving and printing need a log that came from a file path; an empty or null
                // MplogPath disables both.
                return !string.IsNullOrEmpty(Model.MplogPath);
            }
        }

        /// <summary>
        /// Can print if the log is coming from a file
        /// </summary>
        public bool CanPrint
        {
            get { return !string.IsNullOrEmpty(Model.MplogPath); }
        }

        public bool CanReloadPanels
        {
            get { return false; }
        }

        public bool IsActive
        {
            get { return _isActive; }
            set { _isActive = value; }
        }
        #endregion
        
        /// <summary>
        /// Immutable holder for a date range and a file name; its values are fixed by the
        /// constructor.
        /// </summary>
        protected class BackGroundWorkerParameters
        {
            private readonly double m_endDate;
            private readonly string m_fileName;
            private readonly double m_startDate;

            public BackGroundWorkerParameters(double startDate, double endDate, string fileName)
            {
                m_startDate = startDate;
                m_endDate = endDate;
                m_fileName = fileName;
            }

            public double StartDate
            {
                get { return m_startDate; }
            }

            public double EndDate
            {
                get { return m_endDate; }
            }

            public string FileName
            {
                get { return m_fileName; }
            }
        }

        /// <summary>
        /// InitPluginBase runs before the Messenger registrations, so Model and ViewerSettingFiles
        /// exist before any handler can run. Each message type is registered with this instance as
        /// recipient, and PluginState is created last.
        /// </summary>
        protected CViewerPluginBase()
        {
            // Code page 1252 (statistics CSV export) is served on .NET only through this provider.
            System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
            InitPluginBase();
            
            // Subscribe to LoadInViewer messages
            Messenger.Default.Register<LoadInViewerMessage>(this, LoadPluginFile);
            Messenger.Default.Register<LoadInViewer2FilesMessage>(this, LoadPluginFiles);           
            Messenger.Default.Register<StreamingCaptureMessage>(this, OnStreamingCaptureMessageReceived);
            Messenger.Default.Register<SaveInViewerMessage>(this, SaveAsFileMessageReceive);

            // State of the plugin
            PluginState = new ViewerState();
        }
        #endregion

        #region Implementation
        /// <summary>
        /// Persisted recent files are restored into a list capped at RecentFilesCapacity (5); with
        /// nothing persisted, an empty list of that capacity is used.
        /// </summary>
        private void InitPluginBase()
        {
            HistoricalList<string> recentFiles;
            if (CPersistentContext.ViewerRecentFiles != null)
            {
                recentFiles = HistoricalList<string>.CreateHistoricalList(CPersistentContext.ViewerRecentFiles,
                    RecentFilesCapacity);
            }
            else
            {
                recentFiles = new HistoricalList<string>(RecentFilesCapacity);
            }

            Model = new CViewerModel(recentFiles);
            SynchronizationContext = SynchronizationContext.Current;
            ViewerSettingFiles = new CFileViewerSettings(Model);
                            
        }
        #endregion

        #region Progress

        /// <summary>
        /// Does nothing unless a decode is running. Progress goes to the high-level worker if one
        /// exists, otherwise to the low-level worker. Without either, ReportProgress raises the bar
        /// event directly on the calling thread.
        /// </summary>
        public void Log_StateChange(int e)
        {
            try
            {
                if (!Controller.IsDecoderRunning)
                {
                    return;
                }

                if (_bgwLoadLogHl != null)
                {
                    _bgwLoadLogHl.ReportProgress(e);
                }
                else if (BgwLoadLogLowLevel != null)
                {
                    BgwLoadLogLowLevel.ReportProgress(e);
                }
                else
                {
                    ReportProgress(e);
                }
            }
            // ReSharper disable once EmptyGeneralCatchClause
            catch (Exception)
            {
            }
        }



        public void License_UnlockDecoderChange(List<string> decoder)
        {
            // The list reference is replaced, not merged with the previous one.
            _mainViewModel.UnLookConfiguration = decoder;
        }

        /// <summary>
        /// Same mapping as bgwLoadLog_ProgressChanged, but without a worker. For example, 250
        /// becomes IsDone at 100.
        /// </summary>
        internal void ReportProgress(int e)
        {
            var progress = new ProgressBarEventArgs {NewValue = e};

            if (e <= 0)
            {
                progress.NewValue = 0;
                progress.State = ProgressBarEventArgs.EState.Hide;
            }
            else if (e >= 100)
            {
                progress.NewValue = 100;
                progress.State = ProgressBarEventArgs.EState.IsDone;
            }
            else
            {
                progress.State = ProgressBarEventArgs.EState.Display;
            }

            progress.Text = "Loading file...";
            OnProgressBarStateChange(progress);
        }
        #endregion
        #region Unused
        public bool CloseProject()
        {
            return true;
        }

        #region IObservable<EnablePluginEventArgs> Membres
        public event EventHandler<EnablePluginEventArgs> PluginEnableChanged;
        public void OnPluginEnableChanged(EnablePluginEventArgs enable)
        {
            EventHandler<EnablePluginEventArgs> handle = PluginEnableChanged;
            if (handle != null)
            {
                handle(this, enable);
            }
        }


        #endregion

        #region IProgressBarObservable Members

        public virtual event EventHandler<ProgressBarEventArgs> ProgressBarStateChange;

        public virtual void OnProgressBarStateChange(ProgressBarEventArgs e)
        {
            var handle = ProgressBarStateChange;

            if (handle != null)
            {
                handle(this, e);
            }
        }

        #endregion

        /// <summary>
        /// Acts only on Spy-type events with a label and a parameter whose type is exactly CSpy; a
        /// subclass of CSpy fails the GetType test.
        /// </summary>
        public void StateSpyChanged(PluginEventArgs e)
        {
            // we must reload the file and set appropriate indexes to have a fluid transit            
            if (EPluginType.Spy == e.Type && e.StatusLabel != null)
            {
                if (e.ObjectParameter != null && e.ObjectParameter.GetType() == typeof(CSpy))
                {
                    Model.IsContact = !((CSpy)e.ObjectParameter).IsContactLess;

                    // Without a SpyConfig, superimpose stays true, which keeps the continuous-flow
                    // branch from running.
                    bool superimpose = true;
                    if (((CSpy) e.ObjectParameter).SpyConfig != null)
                    {
                        superimpose = ((CSpy) e.ObjectParameter).SpyConfig.Superimpose;
                    }
                    
                    // For example: continuous flow on, a contact spy, Superimpose false. With
                    // IsPending set, the file at e.Path is loaded on a new thread; otherwise
                    // decoding is ended.
                    if (CPersistentContext.SpyContactContinuousFlow && Model.IsContact && !superimpose)
                    {
                        bool isPending = e.IsPending;
                        if (isPending)
                        {
                            ParameterizedThreadStart ts = LoadPluginFileForThread;
                            Thread th = new Thread(ts);
                            // A separate thread is used because the continuous-flow load can block
                            // in the Join on th_WaitFileExist until the capture file appears.
                            th.Start(e.Path);
                        }
                        else
                        {
                            Controller.EndDecoding();
                        }
                    }
                }
            }
        }
        #endregion
    }
}
