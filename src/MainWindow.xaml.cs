using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using GalaSoft.MvvmLight.Messaging;
using MPManager.Messages;
using MPModel.EventsArgs;
using MPModel.EventsArgs.Plugins;
using MPModel.Interfaces.Plugins;
using MPModel.Resources;
using MPSDK;
using Ookii.Dialogs.Wpf;
using SymeRex.ViewModel;

namespace SymeRex
{
    /// <summary>
    /// Does the host's part: creates the viewer plug-in, shows its view and calls it in the host's
    /// order. It offers what the host or no view offers: the viewer commands, the layout reset, a
    /// capture from the stand-in coupler or the stand-in MP007 device and the server-mode commands.
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// A switch of a server-mode command: /name, /name:"value" or /name:value.
        /// </summary>
        private static readonly Regex CommandSwitch = new Regex("/(\\w+)(?::\"([^\"]*)\"|:(\\S+))?");

        /// <summary>
        /// The switches of the syntax the plug-in answers with; any other switch is keyed by its
        /// name in upper case, e.g. /original:"a.mplog" gives ORIGINAL.
        /// </summary>
        private static readonly Dictionary<string, string> SwitchKeys =
            new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                { "p", "PATH" }, { "r", "EXPORT_PATH" }, { "d", "DISPLAY" }, { "o", "OVERIDE" }
            };

        private readonly IWpfPlugin _plugin;

        private ICoupler _coupler;

        private CPlainTraceMp007Device _mp007Device;

        public MainWindow()
        {
            InitializeComponent();
            _plugin = new ViewerPlugin();
            _plugin.ProgressBarStateChange += Plugin_ProgressBarStateChange;
            _plugin.PluginStateChanged += Plugin_PluginStateChanged;
            DataContext = ViewerViewModelLocator.Instance.Main.MainViewModel;
            PluginHost.Content = _plugin.UserInterface;
            _plugin.ActivatePlugin();
            Messenger.Default.Register<StreamingCaptureMessage>(this, OnStreamingCaptureMessage);
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            _plugin.SaveLayout();
            _plugin.OnExit();
            // The host keeps its settings (recent files, folders, units) for the next start.
            CPersistentContext.Save();
        }

        private void ResetLayout_Click(object sender, RoutedEventArgs e)
        {
            _plugin.ResetLayout();
        }

        #region Capture

        /// <summary>
        /// The stand-in devices stream the trace file named by their environment variable; it is
        /// asked for when unset. False when none is chosen.
        /// </summary>
        private static bool SpyTraceChosen()
        {
            if (string.IsNullOrWhiteSpace(Environment.GetEnvironmentVariable(CPlainTraceSpyCoupler.SPY_TRACE_VARIABLE)))
            {
                var dialog = new VistaOpenFileDialog { Title = "Trace the capture device streams" };
                if (dialog.ShowDialog() != true)
                {
                    return false;
                }
                Environment.SetEnvironmentVariable(CPlainTraceSpyCoupler.SPY_TRACE_VARIABLE, dialog.FileName);
            }
            return true;
        }

        private static string NewCaptureFile()
        {
            return Path.Combine(CPersistentContext.SpyTraceDirectory, DateTime.Now.ToString("yyyyMMddHHmmss") + ".mplog");
        }

        /// <summary>
        /// Connects the stand-in coupler and starts the capture into a new file of the spy folder.
        /// </summary>
        private void StartCapture_Click(object sender, RoutedEventArgs e)
        {
            if (!SpyTraceChosen())
            {
                return;
            }
            _coupler = new CPlainTraceSpyCoupler();
            Messenger.Default.Send(new CouplerChangedMessage { Coupler = _coupler });

            var captureFile = NewCaptureFile();
            Messenger.Default.Send(new StreamingCaptureMessage(EStreamingCaptureState.Start, new AutoResetEvent(false), true)
                                   {
                                       CaptureFile = captureFile,
                                       RawFile = Path.ChangeExtension(captureFile, ".raw")
                                   });
        }

        /// <summary>
        /// Starts an MP007 capture as the host does: the viewer gets the device's identity and
        /// licences (the stand-in device holds none) and sets the synchro event once it is ready for
        /// the device's data, which the device waits for before it sends.
        /// </summary>
        private void StartMp007Capture_Click(object sender, RoutedEventArgs e)
        {
            if (!SpyTraceChosen())
            {
                return;
            }
            var synchro = new AutoResetEvent(false);
            _mp007Device = new CPlainTraceMp007Device();
            _mp007Device.Start(synchro);
            Messenger.Default.Send(new StreamingCaptureMessage(EStreamingCaptureState.Start, synchro, true)
                                   {
                                       IsStreamingMp007 = true,
                                       CaptureFile = NewCaptureFile(),
                                       SerialNumberMp007 = CPlainTraceMp007Device.SERIAL_NUMBER,
                                       BoardIdMp007 = CPlainTraceMp007Device.BOARD_ID,
                                       VersionFpga = CPlainTraceMp007Device.FPGA_VERSION,
                                       LicenseMp007 = new List<string>()
                                   });
        }

        /// <summary>
        /// The stop of an MP007 capture, asked by the menu or by the viewer, ends the device's
        /// stream, whose end lets the viewer finish.
        /// </summary>
        private void OnStreamingCaptureMessage(StreamingCaptureMessage message)
        {
            if (!message.IsStreamingMp007 || message.CaptureState != EStreamingCaptureState.STOPPING)
            {
                return;
            }
            var device = Interlocked.Exchange(ref _mp007Device, null);
            if (device != null)
            {
                device.Stop();
            }
        }

        /// <summary>
        /// Tells the viewer the capture stops, then stops the device, whose stream end lets the
        /// viewer finish.
        /// </summary>
        private void StopCapture_Click(object sender, RoutedEventArgs e)
        {
            if (_mp007Device != null)
            {
                Messenger.Default.Send(new StreamingCaptureMessage(EStreamingCaptureState.STOPPING, new AutoResetEvent(false), true) { IsStreamingMp007 = true });
                return;
            }
            if (_coupler == null)
            {
                return;
            }
            Messenger.Default.Send(new StreamingCaptureMessage(EStreamingCaptureState.STOPPING, new AutoResetEvent(false), true));
            _coupler.StopSpyStream();
            _coupler = null;
        }

        #endregion

        #region Server mode

        /// <summary>
        /// Runs off the UI thread, as the host's server does: the export commands wait for the load
        /// they start, which needs the UI thread.
        /// </summary>
        private async void RunCommand_Click(object sender, RoutedEventArgs e)
        {
            var args = ParseServerCommand(CommandText.Text);
            CommandReply.Text = "...";
            // As the host in server mode: failures are answered, not shown in a box.
            CPersistentContext.IsConnectServerMode = true;
            try
            {
                var reply = await Task.Run(() => _plugin.MPManagerServerModeCallback(this, args));
                CommandReply.Text = Convert.ToString(reply);
            }
            finally
            {
                CPersistentContext.IsConnectServerMode = false;
            }
        }

        /// <summary>
        /// VIEWER EXPORT /p:"a.mplog" /r:"a.csv" gives StatusLabel "COMMAND_EXPORT_" and the
        /// parameters {PATH: a.mplog, EXPORT_PATH: a.csv}. The leading plug-in name is optional.
        /// </summary>
        private PluginEventArgs ParseServerCommand(string command)
        {
            var words = (command ?? string.Empty).Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            var first = words.Length > 0 && string.Equals(words[0], _plugin.Name, StringComparison.OrdinalIgnoreCase) ? 1 : 0;
            var verb = words.Length > first ? words[first].ToUpperInvariant() : string.Empty;
            // The plug-in's syntax text names the error analysis N_ANALYZE; its callback reads
            // COMMAND_ANALYZE_.
            if (verb == "N_ANALYZE")
            {
                verb = "ANALYZE";
            }

            var parameters = new Dictionary<string, string>();
            foreach (Match match in CommandSwitch.Matches(command ?? string.Empty))
            {
                var name = match.Groups[1].Value;
                var key = SwitchKeys.ContainsKey(name) ? SwitchKeys[name] : name.ToUpperInvariant();
                parameters[key] = match.Groups[2].Success ? match.Groups[2].Value : match.Groups[3].Value;
            }
            return new PluginEventArgs("COMMAND_" + verb + "_") { Type = EPluginType.MPManager, ObjectParameter = parameters };
        }

        #endregion

        #region Progress

        private void Plugin_ProgressBarStateChange(object sender, ProgressBarEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
                                              {
                                                  Progress.Visibility = e.State == ProgressBarEventArgs.EState.Display ? Visibility.Visible : Visibility.Hidden;
                                                  Progress.Value = e.NewValue;
                                                  ProgressText.Text = e.Text;
                                              }));
        }

        private void Plugin_PluginStateChanged(object sender, PluginEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() => StateText.Text = e.StatusLabel));
        }

        #endregion
    }
}
