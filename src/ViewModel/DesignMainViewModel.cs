/*
 * Supplies design-time data by subclassing MainViewModel with a classic message box provider and
 * replacing LoadEventsCommand. When that command runs, three protocol configurations are
 * registered in Configuration, and then ReinitDatas is called.
 */
using System.Windows;
using System.Windows.Media;
using GalaSoft.MvvmLight.Command;
using SymeRex.Model;
using static SymeRex.Model.ProtocolConfiguration;

namespace SymeRex.ViewModel {
    /// <summary>
    /// The design-time data for your main view model.
    /// You can also use Blend to do all this with the tool's support.
    /// See http://www.galasoft.ch/mvvm
    /// </summary>
    internal class DesignMainViewModel : MainViewModel {
        public DesignMainViewModel() : base(new WPFControls.ClassicMessageBoxProvider()) {
            LoadEventsCommand = new RelayCommand<RoutedEventArgs>(OnLoaded);
        }
        private void OnLoaded(RoutedEventArgs args) {
            // Protocols are registered before ReinitDatas so that it runs with all three already
            // in Configuration.
            AddProtocols();
            ReinitDatas();
        }

        public void AddProtocols() {
            // Orders 0, 1 and 2 are passed in call order; the third protocol is the only
            // low-level, fully opaque one.
            AddProtocol(DataLevelDisplay.HighLevel, Visibility.Visible, Color.FromArgb(180, 83, 232, 230), TimelineEventType.TimelineEventType2, 0);
            AddProtocol(DataLevelDisplay.HighLevel, Visibility.Visible, Color.FromArgb(180, 220, 230, 0), TimelineEventType.TimelineEventType1, 1);
            AddProtocol(DataLevelDisplay.LowLevel, Visibility.Visible, Color.FromArgb(255, 255, 182, 0), TimelineEventType.TimelineEventType3, 2);
        }

        /// <summary>
        /// The event type is looked up by name through Configuration.GetType, and the last two
        /// constructor arguments are always null here.
        /// </summary>
        public void AddProtocol(DataLevelDisplay l_dataLevelDisplay, Visibility l_visibility, Color l_fromArgb, string name, int order) {
            var protocol = new ProtocolConfiguration(
                Configuration.GetType(name),
                l_visibility, l_fromArgb, order, l_dataLevelDisplay, null, null);
            Configuration.AddProtocol(protocol);
        }
    }
}
