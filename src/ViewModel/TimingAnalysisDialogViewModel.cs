namespace SymeRex.ViewModel
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using GalaSoft.MvvmLight;
    using GalaSoft.MvvmLight.Command;
    using SymeRex.Business.TimingsAnalyse;
    using SymeRex.Controller;
    using SymeRex.Model;

    /// <summary>
    /// Dialog VM for timing analysis
    /// </summary>
    public class TimingAnalysisDialogViewModel : ViewModelBase
    {
        #region Fields

        /// <summary>
        /// The <see cref="WpfTimingAnalysisController" />.
        /// </summary>
        private readonly WpfTimingAnalysisController _controller;

        /// <summary>
        /// Backs IsCustomConfigVisible. The setter raises a notification on every assignment, even
        /// when the value does not change.
        /// </summary>
        private bool _isCustomConfigVisible;

        private CTimingsAnalyseWrapper.EProtocol _protocolType;

        private List<TimingAnalysisConfigurationTab> _timingAnalysisConfigurationTabs;

        /// <summary>
        /// A set, so a given error type appears only once, as decided by the element type's
        /// equality.
        /// </summary>
        private HashSet<TimingAnalysisErrorType> _timingAnalysisErrorTypes;

        private List<TimingAnalysisTab> _timingAnalysisTabs;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="TimingAnalysisDialogViewModel" /> class.
        /// </summary>
        /// <param name="controller">
        /// The controller.
        /// </param>
        public TimingAnalysisDialogViewModel(WpfTimingAnalysisController controller)
        {
            _controller = controller;

            // All commands are RelayCommands with no can-execute test, so they stay enabled; each
            // one only forwards to the controller.
            this.DoAnalysisCommand = new RelayCommand(this.DoAnalysis);
            this.ExportCommand = new RelayCommand(this.Export);
            this.LoadConfigurationCommand = new RelayCommand(this.LoadConfiguration);
            this.SaveConfigurationCommand = new RelayCommand(this.SaveConfiguration);
            this.SaveConfigurationAsCommand = new RelayCommand(this.SaveConfigurationAs);
        }


        #endregion

        #region Public Properties
        /// <summary>
        /// Gets or sets the do analysis command.
        /// </summary>
        public RelayCommand DoAnalysisCommand { get; protected set; }

        /// <summary>
        /// Gets or sets the export command.
        /// </summary>
        public RelayCommand ExportCommand { get; protected set; }

        /// <summary>
        /// Gets or sets the load configuration command.
        /// </summary>
        public RelayCommand LoadConfigurationCommand { get; protected set; }

        /// <summary>
        /// Gets or sets the save configuration command.
        /// </summary>
        public RelayCommand SaveConfigurationCommand { get; protected set; }

        /// <summary>
        /// Gets or sets the save configuration as command.
        /// </summary>
        public RelayCommand SaveConfigurationAsCommand { get; protected set; }

        /// <summary>
        /// Gets the timing formats.
        /// </summary>
        public IEnumerable<CTimingsAnalyseWrapper.EProtocol> TimingFormats
        {
            get
            {
                // Custom is left out because it is not offered as a choice in the list; the list
                // is built again on each read.
                return Enum.GetValues(typeof(CTimingsAnalyseWrapper.EProtocol)).Cast<CTimingsAnalyseWrapper.EProtocol>().Where(p => p != CTimingsAnalyseWrapper.EProtocol.Custom).ToArray();
            }
        }

        /// <summary>
        /// No change notification is raised here, so when TimingAnalysisConfigurationTabs is
        /// replaced the bound view learns of the new selection only from that property's
        /// notification.
        /// </summary>
        public TimingAnalysisConfigurationTab SelectedConfigurationTab { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether is custom config visible.
        /// </summary>
        public bool IsCustomConfigVisible
        {
            get
            {
                return _isCustomConfigVisible;
            }

            set
            {
                _isCustomConfigVisible = value;
                this.RaisePropertyChanged("IsCustomConfigVisible");
            }
        }

        /// <summary>
        /// Gets or sets the protocol type.
        /// </summary>
        public CTimingsAnalyseWrapper.EProtocol ProtocolType
        {
            get
            {
                return _protocolType;
            }

            set
            {
                // Every assignment runs the reload, including one that repeats the current
                // protocol.
                _protocolType = value;
                // The controller reloads the protocol's values before ProtocolType is announced,
                // so any handler of the change notification already sees the values for the new
                // protocol.
                _controller.LoadProtocolValues();
                this.RaisePropertyChanged("ProtocolType");
            }
        }

        /// <summary>
        /// Gets or sets the timing analysis tabs.
        /// </summary>
        public List<TimingAnalysisTab> TimingAnalysisTabs
        {
            get
            {
                return _timingAnalysisTabs;
            }

            set
            {
                _timingAnalysisTabs = value;
                this.RaisePropertyChanged("TimingAnalysisTabs");
            }
        }

        /// <summary>
        /// Gets or sets the timing analysis error types.
        /// </summary>
        public HashSet<TimingAnalysisErrorType> TimingAnalysisErrorTypes
        {
            get
            {
                return _timingAnalysisErrorTypes;
            }

            set
            {
                _timingAnalysisErrorTypes = value;
                this.RaisePropertyChanged("TimingAnalysisErrorTypes");
            }
        }

        /// <summary>
        /// Gets or sets the timing analysis configuration tabs.
        /// </summary>
        public List<TimingAnalysisConfigurationTab> TimingAnalysisConfigurationTabs
        {
            get
            {
                return _timingAnalysisConfigurationTabs;
            }

            set
            {
                _timingAnalysisConfigurationTabs = value;
                // Selects the first tab, so the assigned list must hold at least one item: an
                // empty list throws here and a null list throws a NullReferenceException, both
                // before any change notification is raised.
                this.SelectedConfigurationTab = _timingAnalysisConfigurationTabs[0];
                this.RaisePropertyChanged("TimingAnalysisConfigurationTabs");
            }
        }


        #endregion

        #region Methods

        private void SaveConfigurationAs()
        {
            // True asks the controller for Save As behaviour, as opposed to the plain save below.
            _controller.SaveCustomValuesToFile(true);
        }

        private void SaveConfiguration()
        {
            // False is the plain save; what the controller does when no file has been chosen yet
            // is up to the controller.
            _controller.SaveCustomValuesToFile(false);
        }

        private void LoadConfiguration()
        {
            _controller.LoadCustomValuesFromFile();
        }


        private void Export()
        {
            _controller.ExportToFile();
        }

        private void DoAnalysis()
        {
            _controller.LaunchTimingsAnalyse();
        }

        /// <summary>
        /// Sets Enabled on every row of the selected tab to the same value.
        /// SelectedConfigurationTab must be set first, which happens when
        /// TimingAnalysisConfigurationTabs is assigned.
        /// </summary>
        public void UpdateTabCheckBoxes(bool value)
        {
            foreach (var item in this.SelectedConfigurationTab.TimingAnalysisConfigurationRows)
            {
                item.Enabled = value;
            }
        }

        #endregion
    }
}
