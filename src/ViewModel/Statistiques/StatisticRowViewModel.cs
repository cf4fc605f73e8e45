/*
 * Holds one row of a statistics table: an event's identity (event text, sender, direction index,
 * count and error count) plus nine measurement groups. Each group is a raw List<double> and six
 * nullable summary values: average, max, min, median, variance and EcartType. The class computes
 * nothing. Every value is assigned from outside through the setters, and each setter stores the
 * value and raises PropertyChanged under the property's own name so bound views refresh. Cleanup
 * detaches the row from its parent and empties the raw lists in place.
 */
using System.Collections.Generic;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using SymeRex.Utils;
using WPFControls.Collection;

namespace SymeRex.ViewModel.Statistiques
{
    public class StatisticRowViewModel : ViewModelBase
    {
        /// <summary>
        /// Set only by the one-argument constructor and cleared by Cleanup. Parent has no setter,
        /// so a row built with the parameterless constructor keeps a null parent.
        /// </summary>
        private StatisticViewModel _parent;
        private string _event;
        private string _sender;
        private byte _directionIndex;
        private int _count;

        /// <summary>
        /// Each group below follows the same layout: the raw list, then the field behind the
        /// ...Average property (named without "Average", here _fdt), then Max, Min, Median,
        /// Variance and EcartType. All of them stay null until their setter runs.
        /// </summary>
        private List<double> _fdtList;
        private double? _fdt;
        private double? _FDTMax;
        private double? _FDTMin;
        private double? _FDTMedian;
        private double? _FDTVariance;
        private double? _FDTEcartType;

        /// <summary>
        /// _egt is the field behind EGTAverage. The list property is spelled EGTlist, with a
        /// lower-case l, unlike FDTList.
        /// </summary>
        private List<double> _egtlist;
        private double? _egt;
        private double? _egtMax;
        private double? _egtMin;
        private double? _egtMedian;
        private double? _EGTVariance;
        private double? _EGTEcartType;

        /// <summary>
        /// _soFlow backs SoFLOWAverage. The public names use SoFLOW while the fields use soFlow, so
        /// search by both spellings.
        /// </summary>
        private List<double> _soFlowlist;
        private double? _soFlow;
        private double? _soFlowMax;
        private double? _soFlowMin;
        private double? _soFlowMedian;
        private double? _soFlowVariance;
        private double? _soFlowEcartType;

        /// <summary>
        /// _SoFHIGH backs SoFHIGHAverage. The fields here start with an upper-case S, unlike the
        /// other groups.
        /// </summary>
        private List<double> _SoFHIGHlist;
        private double? _SoFHIGH;
        private double? _SoFHIGHMax;
        private double? _SoFHIGHMin;
        private double? _SoFHIGHMedian;
        private double? _SoFHIGHVariance;
        private double? _SoFHIGHEcartType;

        /// <summary>
        /// _eof backs EofAverage and _EofMax backs EofMax. Casing varies inside this group, so take
        /// care when searching for a field.
        /// </summary>
        private List<double> _eoflist;
        private double? _eof;
        private double? _EofMax;
        private double? _eofMin;
        private double? _eofMedian;
        private double? _eofVariance;
        private double? _eofEcartType;

        /// <summary>
        /// _tr0 backs TR0Average.
        /// </summary>
        private List<double> _tr0list;
        private double? _tr0;
        private double? _tr0Max;
        private double? _tr0Min;
        private double? _tr0Median;
        private double? _tr0Variance;
        private double? _tr0EcartType;

        /// <summary>
        /// _tr1 backs TR1Average. This group is laid out exactly like the TR0 group.
        /// </summary>
        private List<double> _tr1list;
        private double? _tr1;
        private double? _tr1Max;
        private double? _tr1Min;
        private double? _tr1Median;
        private double? _tr1Variance;
        private double? _tr1EcartType;

        /// <summary>
        /// _tfsoff backs tFSOFFAverage. The public names begin with a lower-case t.
        /// </summary>
        private List<double> _tfsofflist;
        private double? _tfsoff;
        private double? _tfsoffMax;
        private double? _tfsoffMin;
        private double? _tfsoffMedian;
        private double? _tfsoffVariance;
        private double? _tfsoffEcartType;

        /// <summary>
        /// _performanceave backs PerformanceAverage.
        /// </summary>
        private List<double> _performancelist;
        private double? _performanceave;
        private double? _performanceMax;
        private double? _performanceMin;
        /// <summary>
        /// Although it sits among the performance fields, this is the row's error count, exposed as
        /// ErrorCount. Cleanup does not reset it.
        /// </summary>
        private int _errorCount;
        private double? _performanceMedian;
        private double? _performanceVariance;
        private double? _performanceEcartType;

        private EventDetailsFileManager _detailsFileManager;
        /// <summary>
        /// Rows start expanded. The flag changes only through the IsExpanded setter.
        /// </summary>
        private bool _isExpanded = true;

        /// <summary>
        /// Leaves every field at its default: a null parent, null lists and summaries, zero counts,
        /// and IsExpanded true.
        /// </summary>
        public StatisticRowViewModel()
        {
        }

        /// <summary>
        /// This is the only way to set Parent. The reference is kept until Cleanup sets it to null.
        /// </summary>
        public StatisticRowViewModel(StatisticViewModel parent)
        {
            _parent = parent;
        }

        /// <summary>
        /// Every setter in this class raises PropertyChanged even when the new value equals the old
        /// one, so bound views refresh on each assignment.
        /// </summary>
        public int ErrorCount
        {
            get { return _errorCount; }
            set
            {
                _errorCount = value;
                RaisePropertyChanged("ErrorCount");
            }
        }

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                _isExpanded = value;
                RaisePropertyChanged("IsExpanded");
            }
        }

        public StatisticViewModel Parent
        {
            get
            {
                return _parent;
            }
        }

        /// <summary>
        /// The string passed to RaisePropertyChanged must match the property name exactly; a rename
        /// that misses the string leaves bindings stale. Cleanup writes _event directly, so no
        /// change is raised for Event then.
        /// </summary>
        public string Event
        {
            get { return _event; }
            set
            {
                _event = value;
                RaisePropertyChanged("Event");
            }
        }

        /// <summary>
        /// Cleanup also sets _sender to null directly, without notification.
        /// </summary>
        public string Sender
        {
            get { return _sender; }
            set
            {
                _sender = value;
                RaisePropertyChanged("Sender");
            }
        }

        public byte DirectionIndex
        {
            get { return _directionIndex; }
            set
            {
                _directionIndex = value;
                RaisePropertyChanged("DirectionIndex");
            }
        }

        /// <summary>
        /// Stored as given. Nothing here ties it to the length of any raw list.
        /// </summary>
        public int Count
        {
            get { return _count; }
            set
            {
                _count = value;
                RaisePropertyChanged("Count");
            }
        }

        /// <summary>
        /// The setter keeps the caller's list instance rather than a copy, so later Add or Clear
        /// calls on that instance change what FDTList returns. Those in-place edits raise nothing,
        /// because List&lt;double&gt; has no collection-change events; only reassigning the
        /// property notifies.
        /// </summary>
        public List<double> FDTList
        {
            get { return _fdtList; }
            set
            {
                _fdtList = value;
                RaisePropertyChanged("FDTList");
            }
        }

        /// <summary>
        /// This value is independent of FDTList. Setting the list does not update it, so the
        /// average has to be assigned separately, and it reads null until then.
        /// </summary>
        public double? FDTAverage
        {
            get { return _fdt; }
            set
            {
                _fdt = value;
                RaisePropertyChanged("FDTAverage");
            }
        }

        public double? FDTMax
        {
            get { return _FDTMax; }
            set
            {
                _FDTMax = value;
                RaisePropertyChanged("FDTMax");
            }
        }

        public double? FDTMin
        {
            get { return _FDTMin; }
            set
            {
                _FDTMin = value;
                RaisePropertyChanged("FDTMin");
            }
        }

        public double? FDTMedian
        {
            get { return _FDTMedian; }
            set
            {
                _FDTMedian = value;
                RaisePropertyChanged("FDTMedian");
            }
        }

        public double? FDTVariance
        {
            get { return _FDTVariance; }
            set
            {
                _FDTVariance = value;
                RaisePropertyChanged("FDTVariance");
            }
        }

        /// <summary>
        /// EcartType is exposed alongside Variance as a separately assigned value. Nothing here
        /// derives one from the other.
        /// </summary>
        public double? FDTEcartType
        {
            get { return _FDTEcartType; }
            set
            {
                _FDTEcartType = value;
                RaisePropertyChanged("FDTEcartType");
            }
        }

        /// <summary>
        /// Same reference behaviour as FDTList: the stored list is the caller's instance, and edits
        /// to it are not announced.
        /// </summary>
        public List<double> EGTlist
        {
            get { return _egtlist; }
            set
            {
                _egtlist = value;
                RaisePropertyChanged("EGTlist");
            }
        }

        /// <summary>
        /// Like every summary here, it is only stored, never recomputed from EGTlist.
        /// </summary>
        public double? EGTAverage
        {
            get { return _egt; }
            set
            {
                _egt = value;
                RaisePropertyChanged("EGTAverage");
            }
        }

        public double? EGTMax
        {
            get { return _egtMax; }
            set
            {
                _egtMax = value;
                RaisePropertyChanged("EGTMax");
            }
        }

        public double? EGTMin
        {
            get { return _egtMin; }
            set
            {
                _egtMin = value;
                RaisePropertyChanged("EGTMin");
            }
        }

        public double? EGTMedian
        {
            get { return _egtMedian; }
            set
            {
                _egtMedian = value;
                RaisePropertyChanged("EGTMedian");
            }
        }

        public double? EGTVariance
        {
            get { return _EGTVariance; }
            set
            {
                _EGTVariance = value;
                RaisePropertyChanged("EGTVariance");
            }
        }

        public double? EGTEcartType
        {
            get { return _EGTEcartType; }
            set
            {
                _EGTEcartType = value;
                RaisePropertyChanged("EGTEcartType");
            }
        }

        /// <summary>
        /// Bindings must use the SoFLOW casing of the property names, because WPF binding paths are
        /// case-sensitive.
        /// </summary>
        public List<double> SoFLOWlist
        {
            get { return _soFlowlist; }
            set
            {
                _soFlowlist = value;
                RaisePropertyChanged("SoFLOWlist");
            }
        }

        public double? SoFLOWAverage
        {
            get { return _soFlow; }
            set
            {
                _soFlow = value;
                RaisePropertyChanged("SoFLOWAverage");
            }
        }

        public double? SoFLOWMax
        {
            get { return _soFlowMax; }
            set
            {
                _soFlowMax = value;
                RaisePropertyChanged("SoFLOWMax");
            }
        }

        public double? SoFLOWMin
        {
            get { return _soFlowMin; }
            set
            {
                _soFlowMin = value;
                RaisePropertyChanged("SoFLOWMin");
            }
        }

        public double? SoFLOWMedian
        {
            get { return _soFlowMedian; }
            set
            {
                _soFlowMedian = value;
                RaisePropertyChanged("SoFLOWMedian");
            }
        }

        public double? SoFLOWVariance
        {
            get { return _soFlowVariance; }
            set
            {
                _soFlowVariance = value;
                RaisePropertyChanged("SoFLOWVariance");
            }
        }

        public double? SoFLOWEcartType
        {
            get { return _soFlowEcartType; }
            set
            {
                _soFlowEcartType = value;
                RaisePropertyChanged("SoFLOWEcartType");
            }
        }

        /// <summary>
        /// The SoFHIGH group repeats the same pattern: a shared list reference plus six separately
        /// assigned summaries.
        /// </summary>
        public List<double> SoFHIGHlist
        {
            get { return _SoFHIGHlist; }
            set
            {
                _SoFHIGHlist = value;
                RaisePropertyChanged("SoFHIGHlist");
            }
        }

        public double? SoFHIGHAverage
        {
            get { return _SoFHIGH; }
            set
            {
                _SoFHIGH = value;
                RaisePropertyChanged("SoFHIGHAverage");
            }
        }

        public double? SoFHIGHMax
        {
            get { return _SoFHIGHMax; }
            set
            {
                _SoFHIGHMax = value;
                RaisePropertyChanged("SoFHIGHMax");
            }
        }

        public double? SoFHIGHMin
        {
            get { return _SoFHIGHMin; }
            set
            {
                _SoFHIGHMin = value;
                RaisePropertyChanged("SoFHIGHMin");
            }
        }

        public double? SoFHIGHMedian
        {
            get { return _SoFHIGHMedian; }
            set
            {
                _SoFHIGHMedian = value;
                RaisePropertyChanged("SoFHIGHMedian");
            }
        }

        public double? SoFHIGHVariance
        {
            get { return _SoFHIGHVariance; }
            set
            {
                _SoFHIGHVariance = value;
                RaisePropertyChanged("SoFHIGHVariance");
            }
        }

        public double? SoFHIGHEcartType
        {
            get { return _SoFHIGHEcartType; }
            set
            {
                _SoFHIGHEcartType = value;
                RaisePropertyChanged("SoFHIGHEcartType");
            }
        }

        /// <summary>
        /// Eoflist is spelled with only the E upper-case, and any binding path must match that
        /// spelling.
        /// </summary>
        public List<double> Eoflist
        {
            get { return _eoflist; }
            set
            {
                _eoflist = value;
                RaisePropertyChanged("Eoflist");
            }
        }

        public double? EofAverage
        {
            get { return _eof; }
            set
            {
                _eof = value;
                RaisePropertyChanged("EofAverage");
            }
        }

        public double? EofMax
        {
            get { return _EofMax; }
            set
            {
                _EofMax = value;
                RaisePropertyChanged("EofMax");
            }
        }

        public double? EofMin
        {
            get { return _eofMin; }
            set
            {
                _eofMin = value;
                RaisePropertyChanged("EofMin");
            }
        }

        public double? EofMedian
        {
            get { return _eofMedian; }
            set
            {
                _eofMedian = value;
                RaisePropertyChanged("EofMedian");
            }
        }

        public double? EofVariance
        {
            get { return _eofVariance; }
            set
            {
                _eofVariance = value;
                RaisePropertyChanged("EofVariance");
            }
        }

        public double? EofEcartType
        {
            get { return _eofEcartType; }
            set
            {
                _eofEcartType = value;
                RaisePropertyChanged("EofEcartType");
            }
        }

        /// <summary>
        /// TR0list and the TR0 summaries behave like the other groups. No value is derived from
        /// another.
        /// </summary>
        public List<double> TR0list
        {
            get { return _tr0list; }
            set
            {
                _tr0list = value;
                RaisePropertyChanged("TR0list");
            }
        }

        public double? TR0Average
        {
            get { return _tr0; }
            set
            {
                _tr0 = value;
                RaisePropertyChanged("TR0Average");
            }
        }

        public double? TR0Max
        {
            get { return _tr0Max; }
            set
            {
                _tr0Max = value;
                RaisePropertyChanged("TR0Max");
            }
        }

        public double? TR0Min
        {
            get { return _tr0Min; }
            set
            {
                _tr0Min = value;
                RaisePropertyChanged("TR0Min");
            }
        }

        public double? TR0Median
        {
            get { return _tr0Median; }
            set
            {
                _tr0Median = value;
                RaisePropertyChanged("TR0Median");
            }
        }

        public double? TR0Variance
        {
            get { return _tr0Variance; }
            set
            {
                _tr0Variance = value;
                RaisePropertyChanged("TR0Variance");
            }
        }

        public double? TR0EcartType
        {
            get { return _tr0EcartType; }
            set
            {
                _tr0EcartType = value;
                RaisePropertyChanged("TR0EcartType");
            }
        }

        /// <summary>
        /// TR1list holds its own raw values and shares nothing with TR0list.
        /// </summary>
        public List<double> TR1list
        {
            get { return _tr1list; }
            set
            {
                _tr1list = value;
                RaisePropertyChanged("TR1list");
            }
        }

        public double? TR1Average
        {
            get { return _tr1; }
            set
            {
                _tr1 = value;
                RaisePropertyChanged("TR1Average");
            }
        }

        public double? TR1Max
        {
            get { return _tr1Max; }
            set
            {
                _tr1Max = value;
                RaisePropertyChanged("TR1Max");
            }
        }

        public double? TR1Min
        {
            get { return _tr1Min; }
            set
            {
                _tr1Min = value;
                RaisePropertyChanged("TR1Min");
            }
        }

        public double? TR1Median
        {
            get { return _tr1Median; }
            set
            {
                _tr1Median = value;
                RaisePropertyChanged("TR1Median");
            }
        }

        public double? TR1Variance
        {
            get { return _tr1Variance; }
            set
            {
                _tr1Variance = value;
                RaisePropertyChanged("TR1Variance");
            }
        }

        public double? TR1EcartType
        {
            get { return _tr1EcartType; }
            set
            {
                _tr1EcartType = value;
                RaisePropertyChanged("TR1EcartType");
            }
        }

        /// <summary>
        /// The public names start with a lower-case t (tFSOFFlist, tFSOFFAverage and so on), and
        /// binding paths must match exactly.
        /// </summary>
        public List<double> tFSOFFlist
        {
            get { return _tfsofflist; }
            set
            {
                _tfsofflist = value;
                RaisePropertyChanged("tFSOFFlist");
            }
        }

        public double? tFSOFFAverage
        {
            get { return _tfsoff; }
            set
            {
                _tfsoff = value;
                RaisePropertyChanged("tFSOFFAverage");
            }
        }

        public double? tFSOFFMax
        {
            get { return _tfsoffMax; }
            set
            {
                _tfsoffMax = value;
                RaisePropertyChanged("tFSOFFMax");
            }
        }

        public double? tFSOFFMin
        {
            get { return _tfsoffMin; }
            set
            {
                _tfsoffMin = value;
                RaisePropertyChanged("tFSOFFMin");
            }
        }

        public double? tFSOFFMedian
        {
            get { return _tfsoffMedian; }
            set
            {
                _tfsoffMedian = value;
                RaisePropertyChanged("tFSOFFMedian");
            }
        }

        public double? tFSOFFVariance
        {
            get { return _tfsoffVariance; }
            set
            {
                _tfsoffVariance = value;
                RaisePropertyChanged("tFSOFFVariance");
            }
        }

        public double? tFSOFFEcartType
        {
            get { return _tfsoffEcartType; }
            set
            {
                _tfsoffEcartType = value;
                RaisePropertyChanged("tFSOFFEcartType");
            }
        }

        /// <summary>
        /// Last of the nine groups. Like the others, its summaries are assigned separately from the
        /// list.
        /// </summary>
        public List<double> Performancelist
        {
            get { return _performancelist; }
            set
            {
                _performancelist = value;
                RaisePropertyChanged("Performancelist");
            }
        }

        public double? PerformanceAverage
        {
            get { return _performanceave; }
            set
            {
                _performanceave = value;
                RaisePropertyChanged("PerformanceAverage");
            }
        }

        public double? PerformanceMax
        {
            get { return _performanceMax; }
            set
            {
                _performanceMax = value;
                RaisePropertyChanged("PerformanceMax");
            }
        }

        public double? PerformanceMin
        {
            get { return _performanceMin; }
            set
            {
                _performanceMin = value;
                RaisePropertyChanged("PerformanceMin");
            }
        }

        public double? PerformanceMedian
        {
            get { return _performanceMedian; }
            set
            {
                _performanceMedian = value;
                RaisePropertyChanged("PerformanceMedian");
            }
        }

        public double? PerformanceVariance
        {
            get { return _performanceVariance; }
            set
            {
                _performanceVariance = value;
                RaisePropertyChanged("PerformanceVariance");
            }
        }

        public double? PerformanceEcartType
        {
            get { return _performanceEcartType; }
            set
            {
                _performanceEcartType = value;
                RaisePropertyChanged("PerformanceEcartType");
            }
        }

        /// <summary>
        /// Displays the event details.
        /// </summary>
        public ObservableCollectionExtended<EventDetailRowViewModel> DetailRows { get; set; }

        /// <summary>
        /// Command export raw data to csv file
        /// </summary>
        public RelayCommand ExportToCsvCommand { get; set; }

        #region Nettoyage d’évènements

        /// <summary>
        /// Runs the base class cleanup first. It then drops the references to parent, event text,
        /// sender and export command, and empties each raw list that was assigned. Fields are
        /// written directly, so no PropertyChanged is raised for them. Summary values, Count,
        /// ErrorCount, DirectionIndex, DetailRows and IsExpanded keep their values.
        /// </summary>
        public override void Cleanup()
        {
            base.Cleanup();
            _parent = null;
            _event = null;
            _sender = null;
            // ExportToCsvCommand is an auto-property, so setting it to null raises no change
            // notification.
            ExportToCsvCommand = null;
            // Lists are null until their setter runs, hence the checks. Clear empties the shared
            // instance, so any other holder of the same list also sees it emptied. The property
            // then returns that empty list, not null.
            if (FDTList != null)
            {
                FDTList.Clear();
            }
            if (EGTlist != null)
            {
                EGTlist.Clear();
            }
            if (SoFLOWlist != null)
            {
                SoFLOWlist.Clear();
            }
            if (SoFHIGHlist != null)
            {
                SoFHIGHlist.Clear();
            }
            if (Eoflist != null)
            {
                Eoflist.Clear();
            }
            if (TR0list != null)
            {
                TR0list.Clear();
            }
            if (TR1list != null)
            {
                TR1list.Clear();
            }
            if (tFSOFFlist != null)
            {
                tFSOFFlist.Clear();
            }
            // Performancelist is the last group cleared here. Any further group needs its own
            // clear in this method, or its list survives Cleanup.
            if (Performancelist != null)
            {
                Performancelist.Clear();
            }
        }

        #endregion
    }
}
