/*
 * Builds and caches the events drawn in one protocol lane, either a detailed slice around the
 * visible window for zoomable lanes or the whole recording for the minimap. Each viewport change
 * that reaches a visible lane starts a thread-pool loop, unless one is already running; in that
 * case the change only raises a flag that makes the running loop do one more pass. The loop
 * fetches the level-of-detail algorithm from the parent's high-level or low-level store, rebuilds
 * the list when the cached range no longer fits, and then publishes EventList. Mouse commands map
 * a click's x position to a date and look up the element under it. Cleanup detaches every
 * subscription and drops the algorithm.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

using MPModel.Tools.Ini;

using SymeRex.Business;
using SymeRex.Controls;
using SymeRex.Controls.TraceViews;
using SymeRex.Messages;
using SymeRex.Model;
using SymeRex.Utils;
using SymeRex.ViewModel.Cursor;

using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;

using LodAlg.LodObj;
using System.ComponentModel;
using SymeRex.Resources;

#endregion

namespace SymeRex.ViewModel.TraceViewModels
{
  public class TraceViewModel : ViewModelBase
  {
    #region Fields

    /// <summary>
    /// Read once from the ini file in the constructor; when false the viewport handler returns at
    /// once, so no event list is ever built for this lane.
    /// </summary>
    private readonly bool recoveryEventList;

    /// <summary>
    /// Guards only the _isComputingLod and _shouldRecomputeLod handshake between the viewport
    /// handler and the worker loop. List building is guarded separately by _lodLock.
    /// </summary>
    private readonly object _lkRender = new object();

    /// <summary>
    /// True while a worker loop owns rendering. The viewport handler sets it under _lkRender, and
    /// the worker clears it when it exits.
    /// </summary>
    private bool _isComputingLod = false;
    /// <summary>
    /// Overall range the minimap list was last built for; compared against the current overall
    /// range to skip needless reloads.
    /// </summary>
    private double _lastEndDate = 0;
    private double _lastStartDate = 0;
    /// <summary>
    /// Date range covered by the cached detailed list, clamped to the algorithm's own bounds. Both
    /// start at 0, so the first spanRatio divides by zero, becomes infinite for a positive view
    /// width, and forces a reload.
    /// </summary>
    private double _listLodFrom = 0.0;
    private double _listLodTo = 0.0;
    private LodAlg.CLodAlgorithm _lodAlgorithm;
    private bool _shouldRecomputeLod = false;

    /// <summary>
    /// The builders replace this reference instead of editing the list, so a reader of EventList
    /// holds whichever complete list was current.
    /// </summary>
    private List<CLodElement> _eventList = new List<LodAlg.LodObj.CLodElement>();

    private CLodElement _selectedItem;

    private double _min;
    private double _max;
    private Timeunit _timeUnit;

    private double _endTime;
    private double _startTime;
    private CLodElement _selectedEvent;

    private TraceContainerViewModel _parent;

    private string _crenelMultiCurrentValue = string.Empty;
    private HorizontalCursorViewModel _maxValueCursorData;
    private HorizontalCursorViewModel _minValueCursorData;
    private HorizontalCursorViewModel _valueCursorData;

    /// <summary>
    /// Guards _lodAlgorithm and the cached bounds while lists are built, and lets Cleanup drop the
    /// algorithm without racing a builder.
    /// </summary>
    private object _lodLock = new object();
    #endregion

    #region Constructor

    public TraceViewModel( ProtocolConfiguration configuration, TraceContainerViewModel parent, LodAlg.LodEnum.ELodTraceType traceType, bool zoomable )
    {
      Configuration = configuration;

      Color = configuration.Color;
      SecondColor = configuration.SecondColor;
      ProtocolName = configuration.Type.Name;
      TraceType = traceType;
      Zoomable = zoomable;

      Configuration.PropertyChanged += OnConfigurationPropertyChanged;

      // Voltage is tested before current and current before power, so the first matching flag
      // wins; when none matches, StepMeasurementType keeps its default and isStep stays false.
      var isStep = true;
      if ( Configuration.IsVoltage )
      {
        StepMeasurementType = EStepMeasurementType.Voltage;
      }
      else if ( Configuration.IsCurrent )
      {
        StepMeasurementType = EStepMeasurementType.Current;
      }
      else if ( Configuration.IsPower )
      {
        StepMeasurementType = EStepMeasurementType.Power;
      }
      else
        isStep = false;

      // Only zoomable voltage, current or power lanes get this flag, and it alone decides whether
      // the crenel value command can run.
      if ( Zoomable && isStep != false )
        IsNotMiniMapAndMulti = true;
      else
        IsNotMiniMapAndMulti = false;

      Parent = parent;
      // The viewport now holds a reference to this instance through the handler, which Cleanup
      // removes.
      Parent.Viewport.ViewportChangedEvent += Viewport_ViewportChangedEvent;

      GoDownCommand = new RelayCommand( OnGoDownRequested );
      GoUpCommand = new RelayCommand( OnGoUpRequested );
      HideCommand = new RelayCommand( SwitchVisibility );
      SelectEventCommand = new RelayCommand<object>( ExecuteSelectEventCommand );
      SetDetailsCommand = new RelayCommand<object>( ExecuteGetDetailsCommand );
      SetCrenelMultiValueCommand = new RelayCommand<object>( ExecuteSetCrenelMultiValueCommand, CanExecuteSetCrenelMultiValueCommand );

      Messenger.Default.Register<DragDropStartedMessage>( this, OnDragDropStarted );

      recoveryEventList = MPManagerIniFile.Instance.ViewerRecoveryEventList;
    }

    #endregion
    public TraceView View { get; set; }

    #region Properties

    public List<CLodElement> EventList
    {
      get { return _eventList; }
    }

    #region Color Properties

    public Color Color { get; private set; }

    public Color SecondColor { get; set; }

    #endregion Color Properties

    public string ProtocolName { get; private set; }

    public bool Zoomable { get; private set; }

    public bool IsNotMiniMapAndMulti { get; private set; }

    public EStepMeasurementType StepMeasurementType { get; private set; }

    public LodAlg.LodEnum.ELodTraceType TraceType { get; private set; }

    public ProtocolConfiguration Configuration { get; set; }

    #region Cursor Properties

    public bool CursorDragDropStarted { get; set; }

    public string CrenelMultiCurrentValue
    {
      get { return _crenelMultiCurrentValue; }

      set
      {
        _crenelMultiCurrentValue = value;
        RaisePropertyChanged( () => CrenelMultiCurrentValue );
      }
    }

    public HorizontalCursorViewModel ValueCursorData
    {
      get { return _valueCursorData; }

      set
      {
        _valueCursorData = value;
        RaisePropertyChanged( () => ValueCursorData );
      }
    }

    public HorizontalCursorViewModel MinValueCursorData
    {
      get { return _minValueCursorData; }

      set
      {
        _minValueCursorData = value;
        RaisePropertyChanged( () => MinValueCursorData );
      }
    }

    public HorizontalCursorViewModel MaxValueCursorData
    {
      get { return _maxValueCursorData; }

      set
      {
        _maxValueCursorData = value;
        RaisePropertyChanged( () => MaxValueCursorData );
      }
    }

    #endregion Cursor Properties

    #region Pamaters

    public TraceContainerViewModel Parent
    {
      get { return _parent; }

      set
      {
        _parent = value;
        RaisePropertyChanged( () => Parent );
      }
    }

    /// <summary>
    /// Assigning the same reference again raises no notification.
    /// </summary>
    public CLodElement SelectedEvent
    {
      get { return _selectedEvent; }

      set
      {
        if ( _selectedEvent == value )
          return;

        _selectedEvent = value;

        RaisePropertyChanged( () => SelectedEvent );
      }
    }

    public CLodElement SelectedItem
    {
      get { return _selectedItem; }

      set
      {
        _selectedItem = value;

        RaisePropertyChanged( () => SelectedItem );
      }
    }

    public double StartTime
    {
      get { return _startTime; }
      private set { _startTime = value; RaisePropertyChanged( () => StartTime ); }
    }

    /// <summary>
    /// Gets the end time for this trace
    /// </summary>
    public double EndTime
    {
      get { return _endTime; }
      private set { _endTime = value; RaisePropertyChanged( () => EndTime ); }
    }

    /// <summary>
    /// Gets the minimum Y value in this trace
    /// </summary>
    public double Min
    {
      get { return _min; }
      set { _min = value; RaisePropertyChanged( () => Min ); }
    }

    /// <summary>
    /// Gets the maximum Y value in this trace
    /// </summary>
    public double Max
    {
      get { return _max; }
      set { _max = value; RaisePropertyChanged( () => Max ); }
    }

    public Timeunit TimeUnit
    {
      get { return _timeUnit; }

      set
      {
        _timeUnit = value;
        RaisePropertyChanged( () => TimeUnit );
      }
    }

    #endregion Pamaters

    #region Commands

    public RelayCommand GoDownCommand { get; private set; }

    public RelayCommand GoUpCommand { get; private set; }

    public RelayCommand HideCommand { get; private set; }

    public RelayCommand<object> SelectEventCommand { get; private set; }

    public RelayCommand<object> SetDetailsCommand { get; private set; }

    public RelayCommand<object> SetCrenelMultiValueCommand { get; private set; }

    #endregion Commands

    public int? Thresholds { get; set; }
    #endregion Properties

    #region Commands actions

    private void OnGoDownRequested()
    {
      Parent.ChangeOrderForProtocol( this, false );
    }

    private void OnGoUpRequested()
    {
      Parent.ChangeOrderForProtocol( this, true );
    }

    public void SwitchVisibility()
    {
      // Any state other than Visible, Collapsed or Hidden, becomes Visible. Toggling does not
      // rebuild the list; the next viewport change does, since hidden lanes ignore those changes.
      Configuration.Visibility = Configuration.Visibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
    }

    private void ExecuteSelectEventCommand( object param )
    {
      MouseButtonEventArgs e = param as MouseButtonEventArgs;
      var el = GetClickedEvent( e );

      // Only point elements can be selected; the details command accepts any element type.
      if ( el == null || el.Type != LodAlg.LodEnum.ELodElementType._point )
        return;

      Parent.SetSelectedEvent( el, this );
      SelectedEvent = el;
    }

    private void ExecuteGetDetailsCommand( object param )
    {
      MouseButtonEventArgs e = param as MouseButtonEventArgs;
      var el = GetClickedEvent( e );

      if ( el == null )
        return;

      Parent.GetDetailsForEvent( el );
    }

    private CLodElement GetClickedEvent( MouseButtonEventArgs e )
    {
      // Returns null for non-zoomable lanes and for any trace type other than multi-level digital.
      if ( e == null || !Zoomable || TraceType != LodAlg.LodEnum.ELodTraceType.trace_multi_level_digital )
        return null;

      var x = e.GetPosition( (IInputElement)e.Source ).X;
      var clickedDate = ViewportData.ToViewportRelativeDate( x );

      if ( EventList == null || EventList.Count <= 0 )
        return null;

      // Bounds are strict: an element with Date 10 and Duration 5 matches clicks between 10 and
      // 15, but not at exactly 10 or 15. When elements overlap, the first in list order wins.
      return EventList.FirstOrDefault( d => d.Date < clickedDate && d.Date + d.Duration > clickedDate );
    }

    #endregion Commands actions

    #region Messager actions

    private void OnDragDropStarted( DragDropStartedMessage msg )
    {
      CursorDragDropStarted = msg.Content;
    }

    #endregion Messager actions

    #region ViewportHandler
    /// <summary>
    /// Many changes that arrive during one pass collapse into a single extra pass, because each of
    /// them only sets _shouldRecomputeLod.
    /// </summary>
    public void Viewport_ViewportChangedEvent( object sender, EventArgs e )
    {
      if ( Configuration.Visibility != Visibility.Visible || !recoveryEventList )
        return;

      lock ( _lkRender )
      {
        if ( _isComputingLod )
        {
          _shouldRecomputeLod = true;
          return;
        }

        _isComputingLod = true;
        _shouldRecomputeLod = false;
      }

      Render_Start();
    }

    private void Render_Start()
    {
      // The whole loop runs on a pool thread, so the notifications for EventList, StartTime,
      // EndTime, Min and Max are raised from that thread.
      ThreadPool.QueueUserWorkItem( w => OnRender() );
    }

    private void OnRender()
    {
      while ( _isComputingLod )
      {
        // The algorithm is fetched lazily. A failure ends the pass and clears the flag, so the
        // next viewport change can try again.
        if ( _lodAlgorithm == null && !GetLodAlg() )
        {
          _isComputingLod = false;
          return;
        }

        lock ( _lkRender )
        {
          // The flag is cleared before building, so any viewport change from here on sets it again
          // and is caught by the check after publishing.
          _shouldRecomputeLod = false;
        }

        if ( Zoomable )
        {
          if ( !GetTraceEventList() )
          {
            _isComputingLod = false;
            return;
          }
        }
        else if ( !GetMinimapEventList() )
        {
          // Nothing to reload, unless the range moved while it was checked.
          lock ( _lkRender )
          {
            if ( !_shouldRecomputeLod )
            {
              _isComputingLod = false;
              return;
            }
          }
          // Goes straight into another pass when the range moved during the check, without raising
          // EventList.
          continue;
        }

        // On the zoomable path this is raised even when the cached list was reused.
        RaisePropertyChanged( () => EventList );

        lock ( _lkRender )
        {
          // The decision is made under the same lock the handler uses, so no change is lost. A
          // change that lands before this check causes another pass. One that lands after it finds
          // _isComputingLod false and starts a new worker.
          if ( !_shouldRecomputeLod )
          {
            _isComputingLod = false;
            break;
          }
          else
            _isComputingLod = true;
        }
      }
    }

    private bool GetLodAlg()
    {
      lock (_lodLock)
      {
        //look for Lodify algorithm
        if ( null == Parent )
          return null != _lodAlgorithm;

        // High-level lanes look up the algorithm by protocol name and low-level lanes by
        // configuration type. A null store leaves _lodAlgorithm unchanged.
        if ( Configuration.IsHighLevel )
        {
          if ( Parent.HighLevelEventStore != null )
            _lodAlgorithm = Parent.HighLevelEventStore.GetLodDataForProtocol( ProtocolName );
        }
        else
        {
          if ( Parent.LowLevelEventStore != null )
            _lodAlgorithm = Parent.LowLevelEventStore.GetList( Configuration.Type ).LodData;
        }

        return null != _lodAlgorithm;
      }
    }

    private bool GetTraceEventList()
    {
      lock (_lodLock)
      {
        // A lane cleaned up during a render has no algorithm left, even when the cache still
        // covers the view.
        if ( _lodAlgorithm == null )
          return false;

        CLodElement el;
        double start = ViewportData.StartStatic;
        double end = ViewportData.StartStatic + ViewportData.DurationStatic;
        // The cache holds three view widths, so a view of the same size as the one it was built
        // for gives a ratio of 1. Example: cache 0..300 and view 100..200 give 3*100/300 = 1.0,
        // which is kept; a view 30 wide gives 0.3 < 0.9 and one 260 wide gives 2.6 > 2.5, and both
        // reload.
        double spanRatio = 3 * (end - start) / (_listLodTo - _listLodFrom);
        if ( start < _listLodFrom || end > _listLodTo || spanRatio > 2.5 || spanRatio < 0.9 )
        { // we must recompute the event list
          double cstart = ViewportData.StartStatic;
          double cduration = ViewportData.DurationStatic;
          // The new window reaches one view width before the view and one after it. For a view
          // starting at 100 with duration 100 it runs from 0 to 300.
          start = cstart - 1 * cduration;
          end = cstart + 2 * cduration;
          _eventList = _lodAlgorithm.GetDetailedElementsRange( start, end, false, 6000);
          // Clamping to the algorithm's dates lets a view that reaches past the data still pass
          // the coverage test without reloading every time.
          _listLodFrom = Math.Max( _lodAlgorithm.DateStart, start );
          _listLodTo = Math.Min( _lodAlgorithm.DateEnd, end );
        }


        // On a cache hit these receive the viewport bounds, and after a reload they receive the
        // widened window.
        StartTime = start;
        EndTime = end;
        Min = _lodAlgorithm.MinValue;
        Max = _lodAlgorithm.MaxValue;
      }
      return true;
    }

    private bool GetMinimapEventList()
    {
      lock ( _lodLock )
      {
        if ( _lodAlgorithm == null )
          return false;

        double start = ViewportData.OverallStart;
        double end = ViewportData.OverallStart + ViewportData.OverallDuration;
        // Reloads when either overall bound moved by more than float.Epsilon, or when the last
        // cached element ends before the algorithm's DateEnd, which happens while data keeps
        // arriving past the cached list.
        if ( Math.Abs( _lastStartDate - start ) > float.Epsilon
          || Math.Abs( _lastEndDate - end ) > float.Epsilon
          || ( _eventList != null && 0 < _eventList.Count && _eventList.Last().EndDate < _lodAlgorithm.DateEnd ) )
        { // we must recompute the event list
          _eventList = _lodAlgorithm.GetElementsRange( start, end, false, 2000);
          _lastStartDate = start;
          _lastEndDate = end;
        }
        else
          return false;

        StartTime = start;
        EndTime = end;
        Min = _lodAlgorithm.MinValue;
        Max = _lodAlgorithm.MaxValue;
      }
      return true;
    }

    #endregion ViewportHandler

    #region Private methods

    private bool CanExecuteSetCrenelMultiValueCommand(object param)
    {
      return IsNotMiniMapAndMulti;
    }

    private void ExecuteSetCrenelMultiValueCommand( object param )
    {
      if ( EventList == null || EventList.Count == 0 )
        return;

      var eventArg = param as MouseEventArgs;

      if ( eventArg == null )
        return;

      double mousePosX = eventArg.GetPosition( (IInputElement)eventArg.Source ).X;
      double mousePositionDate = ViewportData.ToViewportRelativeDate( mousePosX );

      // The test uses EndDate with strict bounds, so a date exactly on an element's edge selects
      // nothing.
      var chosenElement = EventList.FirstOrDefault( d => d.Date < mousePositionDate && d.EndDate > mousePositionDate );
      if ( chosenElement == null )
        return;

      // Every branch shows the element's MinValue. The default branch covers Power and any other
      // measurement type.
      switch (StepMeasurementType)
      {
        case EStepMeasurementType.Current:
          CrenelMultiCurrentValue = CurrentFormatter.MilliToString(chosenElement.MinValue);
          break;
        case EStepMeasurementType.Voltage :
          CrenelMultiCurrentValue = VoltageFormatter.MilliToString(chosenElement.MinValue);
          break;
        default :
          CrenelMultiCurrentValue = PowerFormatter.MilliToString(chosenElement.MinValue);
          break;
      }
    }

    private void OnConfigurationPropertyChanged( object sender, PropertyChangedEventArgs e )
    {
      // The property names are matched as exact strings.
      if ( e.PropertyName == "Color" )
      {
        Color = Configuration.Color;
        RaisePropertyChanged( () => Color );
      }
      if ( e.PropertyName == "SecondColor" )
      {
        SecondColor = Configuration.SecondColor;
        RaisePropertyChanged( () => SecondColor );
      }
    }
    #endregion Private methods
    #region IClean Members

    /// <summary>
    /// Unhooks the messenger, the viewport and the configuration first, so no new event reaches a
    /// half-cleared instance.
    /// </summary>
    public override void Cleanup()
    {
      base.Cleanup();

      // Removes the registration for the messages
      Messenger.Default.Unregister<DragDropStartedMessage>( this, OnDragDropStarted );

      if ( Parent != null && Parent.Viewport != null )
        Parent.Viewport.ViewportChangedEvent -= Viewport_ViewportChangedEvent;

      if ( Configuration != null )
      {
        Configuration.PropertyChanged -= OnConfigurationPropertyChanged;
        Configuration.Cleanup();
      }

      // Clears the commands
      GoDownCommand = null;
      GoUpCommand = null;
      HideCommand = null;
      SelectEventCommand = null;
      SetDetailsCommand = null;
      SetCrenelMultiValueCommand = null;

      // Clears the collections
      if ( _eventList != null )
        _eventList.Clear();
      _eventList = null;

      // Because the algorithm is dropped under _lodLock, a running builder sees either the old
      // algorithm or null, and its null check ends that pass.
      lock (_lodLock)
        _lodAlgorithm = null;

      // Clears the parents
      Parent = null;

      // remove references uselessly kept
      _selectedEvent = null;
      // Each cursor is cleaned up before its reference is dropped.
      if ( MinValueCursorData != null )
        MinValueCursorData.Cleanup();
      MinValueCursorData = null;
      if ( MaxValueCursorData != null )
        MaxValueCursorData.Cleanup();
      MaxValueCursorData = null;
    }

    #endregion IClean Members
  }
}
