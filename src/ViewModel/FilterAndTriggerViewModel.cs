/*
 * Holds the capture filter and trigger settings bound to the UI and saves or loads them as XML.
 * The filter part is a list of ProtocolFilter entries, each with reader and card lists of
 * FilterTriggerDictionary key/flag pairs. The Add methods fill these lists by protocol name, and
 * ResetFilterConfig flips every frame flag at once. The trigger part keeps a condition name, a
 * byte pattern whose mask follows the length of the pattern without '*', before/after frame
 * counts, and error, field and detection-frame lists. SaveFilter writes the non-XmlIgnore
 * properties with XmlSerializer, LoadFilter copies settings back from a deserialized instance, and
 * Clone builds an independent copy.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Alphaleonis.Win32.Filesystem;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using MPModel.Enums;
using MPModel.Resources;
using File = Alphaleonis.Win32.Filesystem.File;
using Path = Alphaleonis.Win32.Filesystem.Path;

namespace SymeRex.ViewModel
{
    public class FilterAndTriggerViewModel : ViewModelBase
    {
        #region fields
        private bool _activateTrigger;
        private string _selectConditionTrigger;
        private string _byteTrigger;
        private bool _activateFilter;
        private bool _activateAfterFrame;
        /// <summary>
        /// The value ResetFilterConfig next writes to every frame flag; it starts false and is
        /// flipped after each reset.
        /// </summary>
        private bool _checkAllFrames;
        /// <summary>
        /// Button label; the initial "UnCheck all frames" matches _checkAllFrames being false.
        /// </summary>
        private string _checkUnchecked;
        private ObservableCollection<FilterTriggerDictionary> _errorTrigger;
        private ObservableCollection<FilterTriggerDictionary> _fieldTrigger;
        private ObservableCollection<FilterTriggerDictionary> _detectionFramesTrigger;
        private ProtocolFilter _selectedProtocol;
        /// <summary>
        /// Mask for _byteTrigger, resized by UpdateMask whenever the pattern changes.
        /// </summary>
        private string _maskTrigger;
        private bool _singleTrigger;
        #endregion fields

        #region constructor

        /// <summary>
        /// XmlSerializer also runs this constructor when loading, so these defaults exist before
        /// the deserialized values overwrite them. The condition is set through its setter, which
        /// also raises TriggerCondition.
        /// </summary>
        public FilterAndTriggerViewModel()
        {
            ProtocolFilterList = new ObservableCollection<ProtocolFilter>();

            ResetfilterConfigurationCommand = new RelayCommand(ResetFilterConfig);
            SelectProtocolCommand = new RelayCommand<ProtocolFilter>(SelectProtocolAction);

            SelectConditionTrigger = ETriggerCondition.ERROR.Name();
            _checkUnchecked = "UnCheck all frames";
            _maskTrigger = string.Empty;
            _byteTrigger = string.Empty;
        }

        #endregion constructor
        #region getters/setters / SelectProtocolAction/ ResetfilterConfigurationCommand / SelectProtocolCommand
        private void SelectProtocolAction(ProtocolFilter protocolFilter)
        {
            SelectedProtocol = protocolFilter;
        }

        /// <summary>
        /// Sets every reader and card frame flag of every protocol, then flips the flag. For
        /// example, with the flag false the first call unchecks all frames, the flag becomes true
        /// and the label reads "Check all frames", so the next call checks them all. A null list
        /// returns without flipping the flag.
        /// </summary>
        private void ResetFilterConfig()
        {
            if (ProtocolFilterList == null) return;
            foreach (var protocol in ProtocolFilterList)
            {
                foreach (var frameFilter in protocol.ReaderFilterFrames)
                {
                    frameFilter.Value = _checkAllFrames;
                }

                foreach (var frameFilter in protocol.CardFilterFrames)
                {
                    frameFilter.Value = _checkAllFrames;
                }
            }
            _checkAllFrames = (!_checkAllFrames);
            CheckUnchecked = _checkAllFrames ? "Check all frames" : "UnCheck all frames";
        }

        public bool ActivateFilter
        {
            get
            {
                return _activateFilter;
            }
            set
            {
                if (_activateFilter == value)
                    return;
                _activateFilter = value;
                // Turning the filter off also clears the selected protocol. An unchanged value
                // returns early and raises nothing.
                if (!_activateFilter) SelectedProtocol = null;

                RaisePropertyChanged("ActivateFilter");
            }
        }
        public ProtocolFilter SelectedProtocol
        {
            get { return _selectedProtocol; }
            set
            {
                // Raises on every assignment, including an equal value.
                _selectedProtocol = value;
                RaisePropertyChanged("SelectedProtocol");
            }
        }

        /// <summary>
        /// The Add methods dereference this list without a null check, so it must stay non-null
        /// after construction; LoadFilter replaces it wholesale.
        /// </summary>
        public ObservableCollection<ProtocolFilter> ProtocolFilterList { get; set; }

        /// <summary>
        /// Commands are marked XmlIgnore so they are not written to the saved filter file.
        /// </summary>
        [XmlIgnore]
        public RelayCommand ResetfilterConfigurationCommand { get; set; }
        [XmlIgnore]
        public RelayCommand<ProtocolFilter> SelectProtocolCommand { get; set; }
        #endregion getters/setters / SelectProtocolAction/ ResetfilterConfigurationCommand / SelectProtocolCommand


        #region Methode(s)


        /// <summary>
        /// Appends with no duplicate check. When the protocol is new, it is created with this frame
        /// in its reader list and an empty card list.
        /// </summary>
        public void AddReaderFrameInFilter(string protocol, string frame, bool visibility = true)
        {
            var frameFilterObject = new FilterTriggerDictionary { Key = frame, Value = visibility };
            // Protocols are matched by exact, case-sensitive name equality, and the first match
            // wins.
            var prot = ProtocolFilterList.FirstOrDefault(p => p.Name == protocol);
            if (prot != null)
                prot.ReaderFilterFrames.Add(frameFilterObject);
            else
                ProtocolFilterList.Add(new ProtocolFilter
                {
                    Name = protocol,
                    ReaderFilterFrames = new ObservableCollection<FilterTriggerDictionary> { frameFilterObject }
                });
        }

        /// <summary>
        /// Mirror of the reader variant: a newly created protocol has this frame in its card list
        /// and an empty reader list.
        /// </summary>
        public void AddCardFrameInFilter(string protocol, string frame, bool visibility = true)
        {
            var frameFilterObject = new FilterTriggerDictionary { Key = frame, Value = visibility };
            var prot = ProtocolFilterList.FirstOrDefault(p => p.Name == protocol);
            if (prot != null)
                prot.CardFilterFrames.Add(frameFilterObject);
            else
                ProtocolFilterList.Add(new ProtocolFilter
                {
                    Name = protocol,
                    CardFilterFrames = new ObservableCollection<FilterTriggerDictionary> { frameFilterObject }
                });
        }

        /// <summary>
        /// Unlike the single-frame add, this replaces the protocol's whole reader list with a new
        /// one in which every frame is checked. A null protocol or list changes nothing. An empty
        /// list leaves an existing protocol with no reader frames, or adds a new protocol with
        /// none. The card list of an existing protocol is kept.
        /// </summary>
        public void AddListOfReaderFrameInFilter(string protocol, List<string> frames)
        {
            if (frames == null || protocol == null) return;

            var collection = new ObservableCollection<FilterTriggerDictionary>();

            foreach (string frame in frames)
                collection.Add(new FilterTriggerDictionary() { Key = frame, Value = true });

            {
                var prot = ProtocolFilterList.FirstOrDefault(p => p.Name == protocol);
                if (prot != null)
                    prot.ReaderFilterFrames = collection;
                else
                    ProtocolFilterList.Add(new ProtocolFilter
                    {
                        Name = protocol,
                        ReaderFilterFrames = collection
                    });
            }
        }

        /// <summary>
        /// Card-side counterpart: it replaces only the card list, with every frame checked, and
        /// keeps the reader list.
        /// </summary>
        public void AddListOfCardFrameInFilter(string protocol, List<string> frames)
        {
            if (frames == null || protocol == null) return;

            var collection = new ObservableCollection<FilterTriggerDictionary>();

            foreach (string frame in frames)
                collection.Add(new FilterTriggerDictionary() { Key = frame, Value = true });

            {
                var prot = ProtocolFilterList.FirstOrDefault(p => p.Name == protocol);
                if (prot != null)
                    prot.CardFilterFrames = collection;
                else
                    ProtocolFilterList.Add(new ProtocolFilter
                    {
                        Name = protocol,
                        CardFilterFrames = collection
                    });
            }
        }

        #endregion Methode(s)
        #region getters/setters
        /// <summary>
        /// Like the other flag setters here, it returns early on an unchanged value, so loading or
        /// cloning an equal value raises no notification.
        /// </summary>
        public bool SingleTrigger
        {
            get
            {
                return _singleTrigger;
            }
            set
            {
                if(_singleTrigger==value)
                return;
                _singleTrigger=value;
                RaisePropertyChanged("SingleTrigger");
            }
            
        }
        public bool ActivateAfterFrame
        {
            get 
            { 
            return _activateAfterFrame; 
            }
            set
            {
                if (_activateAfterFrame == value)
                    return;
                _activateAfterFrame=value;
                RaisePropertyChanged("ActivateAfterFrame");
            }
        }

        public bool ActivateTrigger
        {
            get
            {
                return _activateTrigger;
            }
            set
            {
                if (_activateTrigger == value)
                    return;
                _activateTrigger=value;

                RaisePropertyChanged("ActivateTrigger");
            }        
        }

        /// <summary>
        /// Rebuilt on each read and excluded from the XML because it is derived.
        /// </summary>
        [XmlIgnore]
        public List<string> ConditionTriggerList
        {
            get
            {
                return ETriggerConditionTypeExtensions.GetAllEnum();
            }
        }
        public string SelectConditionTrigger
        {
            get
            {
                return _selectConditionTrigger;
            }
            set
            {
                if (_selectConditionTrigger == value)
                    return;
                _selectConditionTrigger = value;
                // Raises TriggerCondition too, because that property is derived from this string.
                RaisePropertyChanged("SelectConditionTrigger");
                RaisePropertyChanged("TriggerCondition");
            }
        }

        /// <summary>
        /// Parsed from the selected name on each read; XmlIgnore keeps only the string in the saved
        /// file.
        /// </summary>
        [XmlIgnore]
        public ETriggerCondition TriggerCondition
        {
            get
            {
                return _selectConditionTrigger.GetEnum();
            }
           
        }

        /// <summary>
        /// The frame counts are plain auto-properties with no change notification; LoadFilter and
        /// Clone copy them directly.
        /// </summary>
        public int NbBeforeFrame
        {
            get;
            set;
        }
        public int NbAfterFrame
        {
            get;
            set;
        }

        public string ByteTrigger
        {
            get
            {
                return _byteTrigger;
            }
            set
            {
                if (_byteTrigger == value)
                    return;
                // A null assignment is ignored, so UpdateMask can always read a string. Each
                // accepted change resizes the mask before ByteTrigger itself is announced.
                if (value == null)
                    return;
                _byteTrigger = value;
                UpdateMask();
                RaisePropertyChanged("ByteTrigger");
            }

        }

        /// <summary>
        /// The length counts the pattern characters without '*'. A longer pattern pads the mask on
        /// the left with 'F', and a shorter one keeps the leftmost characters. For example, mask
        /// "0F" with pattern "A1*B2C3" (6 characters without '*') gives "FFFF0F", and a later
        /// pattern "A1" gives "FF". MaskTrigger is raised even when the length did not change.
        /// </summary>
        private void UpdateMask()
        {
            var size = ByteTrigger.Replace("*", "").Length;
            if (size > _maskTrigger.Length)
            
                    _maskTrigger = _maskTrigger.PadLeft(size, 'F');
                else if (size < _maskTrigger.Length)
                    _maskTrigger = _maskTrigger.Substring(0, size);
                RaisePropertyChanged("MaskTrigger");
        }

        /// <summary>
        /// Direct assignment sets the mask without any length check. LoadFilter relies on this to
        /// restore the saved mask after ByteTrigger has resized it. Null is ignored.
        /// </summary>
        public string MaskTrigger
        {
            get
            {
                return _maskTrigger;
            }
            set
            {
                if (_maskTrigger == value)
                    return;
                if (value == null)
                    return;
                _maskTrigger = value;
                RaisePropertyChanged("MaskTrigger");
            }

        }

        /// <summary>
        /// Trigger lists raise no notification when they are replaced.
        /// </summary>
        public ObservableCollection<FilterTriggerDictionary> ErrorTrigger
        {
            get { return _errorTrigger; }
            set { _errorTrigger = value; }
        }

        public ObservableCollection<FilterTriggerDictionary> FieldTrigger
        {
            get { return _fieldTrigger; }
            set { _fieldTrigger = value; }
        }

        public ObservableCollection<FilterTriggerDictionary> DetectionFramesTrigger
        {
            get { return _detectionFramesTrigger; }
            set { _detectionFramesTrigger = value; }
        }


        /// <summary>
        /// Not saved to XML; Clone copies it.
        /// </summary>
        [XmlIgnore]
        public string FilenameTrace
        {
            get;
            set;
        }

        /// <summary>
        /// XmlIgnore keeps the label out of the saved file.
        /// </summary>
        [XmlIgnore]
        public string CheckUnchecked
        {
            get { return _checkUnchecked; }
            set { _checkUnchecked = value; RaisePropertyChanged("CheckUnchecked"); }

        }
        #endregion getters/setters filter/TRIGGER

        #region Filter/Trigger serialization/deserialization
        /// <summary>
        /// Does nothing when the list is null. Forward slashes become the platform separator, and
        /// FileMode.Create overwrites an existing file. Only public read/write properties without
        /// XmlIgnore are written.
        /// </summary>
        public void SaveFilter(string path)
        {
            if (ProtocolFilterList == null) return;
            var serializer = new XmlSerializer(typeof(FilterAndTriggerViewModel));
            using (var fs = File.Open(path.Replace('/', Path.DirectorySeparatorChar), FileMode.Create))
            {
                var sw = new StreamWriter(fs);
                serializer.Serialize(sw, this);
                sw.Close();
            }
        }

        /// <summary>
        /// Copies settings one by one from a deserialized instance into this one, so existing
        /// references to this object stay valid and the notifying setters raise their events. Order
        /// matters: ByteTrigger resizes the mask first, and the MaskTrigger assignment that follows
        /// restores the saved mask exactly. SelectedProtocol is not restored.
        /// </summary>
        public void LoadFilter(string fileName)
        {
            using (var fs = File.Open(fileName, FileMode.Open))
            {
                var serializer = new XmlSerializer(typeof(FilterAndTriggerViewModel));
                var sr = new StreamReader(fs);
                var result = (FilterAndTriggerViewModel)serializer.Deserialize(sr);

                ProtocolFilterList = result.ProtocolFilterList;
                // If the filter was on and the loaded value is off, the setter also clears
                // SelectedProtocol.
                ActivateFilter = result.ActivateFilter;
                ActivateTrigger = result.ActivateTrigger;
                SelectConditionTrigger = result.SelectConditionTrigger;

                ByteTrigger = result.ByteTrigger;
                MaskTrigger = result.MaskTrigger;

                ErrorTrigger = result.ErrorTrigger;
                FieldTrigger = result.FieldTrigger;
                DetectionFramesTrigger = result.DetectionFramesTrigger;
                NbBeforeFrame = result.NbBeforeFrame;
                NbAfterFrame = result.NbAfterFrame;

                ActivateAfterFrame = result.ActivateAfterFrame;
                SingleTrigger = result.SingleTrigger;

                sr.Close();
            }
        }

        #endregion Filter serialization/deserialization

        #region clone

        /// <summary>
        /// Copy with its own protocol filters, frame entries and trigger lists, so the edits made
        /// to one copy leave the other as it was. The check-all flag is not copied.
        /// </summary>
        public FilterAndTriggerViewModel Clone()
        {
            // ByteTrigger is assigned before MaskTrigger in this initializer, so the exact mask
            // overwrites the resize done by the ByteTrigger setter.
            var copy = new FilterAndTriggerViewModel
            {
                CheckUnchecked = _checkUnchecked,
                ActivateAfterFrame = _activateAfterFrame,
                SingleTrigger = _singleTrigger,
                ActivateFilter = _activateFilter,
                ActivateTrigger = _activateTrigger,
                NbAfterFrame = NbAfterFrame,
                NbBeforeFrame = NbBeforeFrame,
                FieldTrigger = CopyFrames(FieldTrigger),
                DetectionFramesTrigger = CopyFrames(DetectionFramesTrigger),
                ErrorTrigger = CopyFrames(ErrorTrigger),
                ByteTrigger = _byteTrigger,
                MaskTrigger = MaskTrigger,
                SelectConditionTrigger = _selectConditionTrigger,
                ProtocolFilterList = new ObservableCollection<ProtocolFilter>(ProtocolFilterList.Select(p => new ProtocolFilter
                {
                    Name = p.Name,
                    IsSelected = p.IsSelected,
                    ReaderFilterFrames = CopyFrames(p.ReaderFilterFrames),
                    CardFilterFrames = CopyFrames(p.CardFilterFrames)
                })),
                FilenameTrace = FilenameTrace
            };
            // The selection is looked up by name in the copy's own list, so the clone selects its
            // own ProtocolFilter and not the original's object; no match gives null.
            copy.SelectedProtocol = _selectedProtocol == null ? null : copy.ProtocolFilterList.FirstOrDefault(p => p.Name == _selectedProtocol.Name);
            return copy;
        }

        /// <summary>
        /// A null list stays null. Otherwise each entry becomes a new FilterTriggerDictionary with
        /// the same key and flag.
        /// </summary>
        private static ObservableCollection<FilterTriggerDictionary> CopyFrames(IEnumerable<FilterTriggerDictionary> frames)
        {
            return frames == null ? null : new ObservableCollection<FilterTriggerDictionary>(frames.Select(f => new FilterTriggerDictionary { Key = f.Key, Value = f.Value }));
        }
        #endregion clone
    }

    /// <summary>
    /// Frame filter for one protocol, with separate reader and card frame lists. Both lists start
    /// empty, whichever side the protocol was first added from.
    /// </summary>
    public class ProtocolFilter : ViewModelBase
    {
        public string Name { get; set; }
        public ObservableCollection<FilterTriggerDictionary> ReaderFilterFrames { get; set; } = new ObservableCollection<FilterTriggerDictionary>();
        public ObservableCollection<FilterTriggerDictionary> CardFilterFrames { get; set; } = new ObservableCollection<FilterTriggerDictionary>();
        
        bool _isSelected;
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                // An equal value returns early and raises nothing; Clone copies this flag.
                if (_isSelected == value) return;
                _isSelected = value;
                RaisePropertyChanged(() => IsSelected);
            }
        }
    }

    /// <summary>
    /// Key/flag pair used for frame, error, field and detection entries. Only Value raises a change
    /// notification, and only when it actually changes; changing Key raises nothing.
    /// </summary>
    public class FilterTriggerDictionary : ViewModelBase
    {

        bool _value;
        string _key;

        public string Key
        {
            get
            {
                return _key;
            }
            set
            {
                _key = value;
            }
        }
        public bool Value
        {
            get
            {
                return _value;
            }
            set
            {
                if (_value == value) return;
                _value = value;
                RaisePropertyChanged("Value");
            }
        }
    }
}
