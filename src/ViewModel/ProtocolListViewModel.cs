/*
 * Backs the protocol list panel: it shows the shared trace collection through a sorted, filtered
 * ListCollectionView and keeps the high-level and low-level display toggles in step with each
 * trace's configuration. The constructor subscribes to every trace configuration's PropertyChanged
 * and to collection changes. After that, visibility or color edits recompute the toggles and call
 * Configuration.WriteXmlLastConfig. Setting a toggle pushes one visibility to all matching
 * configurations and announces each change on the messenger. Commands save, load or reset the
 * whole ViewerConfiguration, and Cleanup undoes the subscriptions and empties the shared
 * collection.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using Ookii.Dialogs.Wpf;
using System.Windows.Controls;
using MPModel.Resources;
using SymeRex.Messages;
using SymeRex.Model;
using WPFControls;
using WPFControls.Collection;
using Alphaleonis.Win32.Filesystem;
using FileInfo = Alphaleonis.Win32.Filesystem.FileInfo;
using SymeRex.ViewModel.TraceViewModels;

namespace SymeRex.ViewModel
{
    public class ProtocolListViewModel : ViewModelBase
    {
        private readonly IMessageBoxProvider _messageBoxProvider;
        private bool _allMagnetic;   
        private ViewerConfiguration _configuration;
        private bool _highLevelDisplayed;
        private bool _lowLevelDisplayed;
        private ListCollectionView _timelinesData;
        /// <summary>
        /// Raised from the LowLevelDisplayed setter when low-level display is switched on while the
        /// stored flag was off; it is a public field, so any number of handlers may attach.
        /// </summary>
        public EventHandler DisplayLowLevel;
        /// <summary>
        /// Seeded from CPersistentContext at the end of the constructor and written back by the
        /// IsColorVisible setter, so the choice outlives this instance.
        /// </summary>
        private bool _isColorVisible;


        public ProtocolListViewModel(ObservableCollectionExtended<TraceViewModel> timelinesData, ViewerConfiguration configuration, IMessageBoxProvider messageBoxProvider)
        {
            TraceList = timelinesData;
            // Existing traces are subscribed here; traces added later are subscribed in
            // TraceList_CollectionChanged.
            foreach (var d in TraceList)
            {
                d.Configuration.PropertyChanged += Configuration_PropertyChanged;
            }
            TraceList.CollectionChanged += TraceList_CollectionChanged;

            // Rows are sorted by each trace's Configuration.Order, lowest first, and traces whose
            // configuration reports ShouldBeDisplayed as false are hidden by the filter.
            var viewSort = new SortDescription("Configuration.Order", ListSortDirection.Ascending);

            TimelinesData = new ListCollectionView(TraceList);
            TimelinesData.SortDescriptions.Add(viewSort);
            TimelinesData.Filter = ShouldBeDisplayed;

            // Computes the toggles from TraceList alone, which is why it can run before
            // Configuration is assigned.
            CheckProtocolsVisibility();
            _messageBoxProvider = messageBoxProvider;
            Configuration = configuration;
            SaveConfigCommand = new RelayCommand(SaveConfig);
            LoadConfigCommand = new RelayCommand(LoadConfig);
            ResetConfigCommand = new RelayCommand(ResetConfig);
            // Goes through the IsColorVisible setter so the new value is persisted and notified,
            // not just flipped.
            ChangeVisibilityColorCommand = new RelayCommand(() => IsColorVisible = !_isColorVisible);
            // Both fields start true; the getters overwrite them from Configuration on every read,
            // while the LowLevelDisplayed setter consults the stored field.
            _lowLevelDisplayed = true;
            _highLevelDisplayed = true;

            _isColorVisible = CPersistentContext.IsColorProtocolVisible;
        }

        public RelayCommand SaveConfigCommand { get; private set; }
        public RelayCommand LoadConfigCommand { get; private set; }
        public RelayCommand ResetConfigCommand { get; private set; }
        public RelayCommand ChangeVisibilityColorCommand { get; private set; }

        public ObservableCollectionExtended<TraceViewModel> TraceList { get; private set; }

        public bool IsColorVisible
        {
            get
            {
                return _isColorVisible;
            }
            set
            {
                // Skipping equal values avoids a redundant write to CPersistentContext and a
                // redundant notification.
                if (_isColorVisible == value)
                {
                    return;
                }
                _isColorVisible = value;
                CPersistentContext.IsColorProtocolVisible = value;
                RaisePropertyChanged("IsColorVisible");
            }
        }

        public bool AllMagnetic
        {
            get
            {
                return _allMagnetic;
            }
            set
            {
                // No equality check: every assignment rewrites Magnetic on all configurations. The
                // getter returns only the last value assigned here, not the configurations'
                // current state.
                _allMagnetic = value;
                foreach (var configuration in Configuration.Values)
                {
                    configuration.Magnetic = _allMagnetic;
                }
                RaisePropertyChanged("AllMagnetic");
            }
        }

        public ListCollectionView TimelinesData
        {
            get
            {
                return _timelinesData;
            }
            set
            {
                _timelinesData = value;
                RaisePropertyChanged("TimelinesData");
            }
        }

        public ViewerConfiguration Configuration
        {
            get
            {
                return _configuration;
            }
            set
            {
                _configuration = value;
                RaisePropertyChanged("Configuration");
            }
        }

        public bool LowLevelDisplayed
        {
            get
            {
                if (Configuration == null)
                {
                    return false;
                }
                // Recomputed from the configuration entries on each read, so the cached field
                // follows the configurations rather than the last value set.
                _lowLevelDisplayed = Configuration.Any(p => p.Value.IsLowLevelAndVisible);
                return _lowLevelDisplayed;
            }
            set
            {
                // DisplayLowLevel fires only on an off-to-on change as recorded in the field, for
                // example field false and value true; setting true again while already on does not
                // raise it.
                if (value && !_lowLevelDisplayed && DisplayLowLevel != null)
                {
                    DisplayLowLevel(this, EventArgs.Empty);
                }
                // Shows the wait cursor while every low-level configuration is updated, then sets
                // the arrow cursor rather than whatever cursor was in use before.
                Mouse.OverrideCursor = Cursors.Wait;
                _lowLevelDisplayed = value;
                SwitchVisibility(value, false);
                RaisePropertyChanged("LowLevelDisplayed");
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        public bool HighLevelDisplayed
        {
            get
            {
                if (Configuration == null)
                {
                    return false;
                }
                _highLevelDisplayed = Configuration.Any(p => p.Value.IsHighLevel && p.Value.Visibility == Visibility.Visible);
                return _highLevelDisplayed;
            }
            set
            {
                // Same pattern as LowLevelDisplayed, applied to high-level configurations and
                // without the DisplayLowLevel event.
                Mouse.OverrideCursor = Cursors.Wait;
                _highLevelDisplayed = value;

                SwitchVisibility(value, true);
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Gives one visibility to every configuration whose IsHighLevel matches. A
        /// ProtocolVisibilityChangedMessage is sent for each one. Configuration must not be null.
        /// </summary>
        private void SwitchVisibility(bool isVisible, bool isHighLevel)
        {
            var visibility = isVisible ? Visibility.Visible : Visibility.Collapsed;
            foreach (var configuration in Configuration.Values.Where(configuration => configuration.IsHighLevel == isHighLevel))
            {
                configuration.SilentlyChangeVisibility(visibility);
                Messenger.Default.Send(new ProtocolVisibilityChangedMessage(configuration, ProtocolVisibilityChangedMessage.ProtocolVisibilityChanged));
            }
        }

        private void Configuration_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Edits to any other property are ignored. Each Visibility or Color change recomputes
            // both toggles and calls WriteXmlLastConfig at once, so a burst of edits writes once
            // per edit.
            if (e.PropertyName.Equals("Visibility") || e.PropertyName.Equals("Color"))
            {
                CheckProtocolsVisibility();
                Configuration.WriteXmlLastConfig();
            }
        }

        private void TraceList_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            // Runs for every kind of change, including removals and resets. Removed traces are
            // unsubscribed; those changes carry no NewItems, so the method then returns.
            CheckProtocolsVisibility();
            // Old items are unsubscribed before new ones are subscribed, so a Replace that puts
            // the same trace back still leaves exactly one handler attached.
            if (notifyCollectionChangedEventArgs != null && notifyCollectionChangedEventArgs.OldItems != null)
            {
                foreach (var oldProtocol in notifyCollectionChangedEventArgs.OldItems.OfType<TraceViewModel>())
                {
                    oldProtocol.Configuration.PropertyChanged -= Configuration_PropertyChanged;
                }
            }
            if (notifyCollectionChangedEventArgs == null || notifyCollectionChangedEventArgs.NewItems == null)
            {
                return;
            }
            foreach (var traceViewModel in notifyCollectionChangedEventArgs.NewItems)
            {
                // Items that are not TraceViewModel instances are skipped without error.
                var newProtocol = traceViewModel as TraceViewModel;
                if (newProtocol != null)
                {
                    newProtocol.Configuration.PropertyChanged += Configuration_PropertyChanged;
                }
            }
        }

        private void CheckProtocolsVisibility()
        {
            // Unlike the getters, this reads TraceList rather than Configuration and tests
            // IsLowLevel instead of IsLowLevelAndVisible. It refreshes the fields and raises both
            // notifications unconditionally, after which bound getters recompute from
            // Configuration.
            var anyHighLevelVisible = TraceList.Any(d => d.Configuration.IsHighLevel && d.Configuration.Visibility == Visibility.Visible);
            if (anyHighLevelVisible)
            {
                _highLevelDisplayed = true;
            }
            else
            {
                _highLevelDisplayed = false;
            }
            RaisePropertyChanged("HighLevelDisplayed");

            var anyLowLevelVisible = TraceList.Any(d => d.Configuration.IsLowLevel && d.Configuration.Visibility == Visibility.Visible);
            if (anyLowLevelVisible)
            {
                _lowLevelDisplayed = true;
            }
            else
            {
                _lowLevelDisplayed = false;
            }
            RaisePropertyChanged("LowLevelDisplayed");
        }

        private void SaveConfig()
        {
            var currentDirectory = CPersistentContext.ConfigDirectory;
            var dlg = new VistaSaveFileDialog
            {
                AddExtension = true,
                DefaultExt = "xml",
                Filter = "Viewer Configuration file|*.xml",
                InitialDirectory = currentDirectory
            };
            
            var result = dlg.ShowDialog();
            if (result==true)
            {
                var newName = dlg.FileName;
                // The check is case-sensitive, so a chosen name such as trace.XML gets a second
                // extension and becomes trace.XML.xml.
                if (!newName.EndsWith(".xml"))
                {
                    newName += ".xml";
                }
                // The folder is remembered before writing, so the next dialog opens there even if
                // WriteXml then throws; exceptions from the write are not caught here.
                CPersistentContext.ConfigDirectory = new FileInfo(newName).Directory.FullName;
                
                Configuration.WriteXml(newName, Configuration.ToStore);
            }
        }

        private void LoadConfig()
        {
            var currentDirectory = CPersistentContext.ConfigDirectory;
            var dlg = new VistaOpenFileDialog
            {
                DefaultExt = "xml",
                AddExtension = true,
                Filter = "Viewer Confifiguration file|*.xml",
                InitialDirectory = currentDirectory
            };
            var result = dlg.ShowDialog();
            if (result != true)
            {
                return;
            }
            
            try
            {
                // Remembering the folder comes first, so it is kept even when the load fails.
                CPersistentContext.ConfigDirectory = new FileInfo(dlg.FileName).Directory.FullName;
                Mouse.OverrideCursor = Cursors.Wait;
                Configuration.Load(dlg.FileName);

                // Configuration is not reassigned, so this notification makes bindings re-read the
                // same instance after Load.
                RaisePropertyChanged("Configuration");
            }
            catch (Exception e)
            {
                // Every exception, not only a missing file, is reported with this text plus the
                // exception message; the finally block restores the arrow cursor in both outcomes.
                _messageBoxProvider.ShowErrorMessageBox("File not found " + dlg.FileName + " : " + e.Message);
            }
            finally
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        private void ResetConfig()
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                // Load is called with no file name. Unlike in LoadConfig, exceptions are not
                // caught and propagate to the command's caller, though the finally block still
                // resets the cursor.
                Configuration.Load();

                RaisePropertyChanged("Configuration");
            }
            finally
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        private bool ShouldBeDisplayed(object vm)
        {
            // The view's filter calls this for each item; any item that is not a TraceViewModel
            // throws InvalidCastException.
            return ((TraceViewModel)vm).Configuration.ShouldBeDisplayed;

        }

        public override void Cleanup()
        {
            base.Cleanup();

            // Only the save and load commands are cleared; the reset and color commands keep their
            // instances.
            SaveConfigCommand = null;
            LoadConfigCommand = null;

            if (TraceList != null)
            {
                // Unsubscribing first keeps TraceList.Clear below from re-entering
                // TraceList_CollectionChanged.
                TraceList.CollectionChanged -= TraceList_CollectionChanged;
                foreach (var d in TraceList)
                {
                    if (d.Configuration != null)
                    {
                        d.Configuration.PropertyChanged -= Configuration_PropertyChanged;
                    }
                }

                foreach (var traceViewModel in TraceList)
                {
                    traceViewModel.Cleanup();
                }
                // TraceList is the collection passed to the constructor, so clearing it empties
                // the caller's collection as well.
                TraceList.Clear();
            }

            // Both setters raise PropertyChanged, so bound views are notified of the null values.
            Configuration = null;
            TimelinesData = null;
        }
    }
}
