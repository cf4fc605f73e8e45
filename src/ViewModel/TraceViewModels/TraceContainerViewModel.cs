#region Using Directives

using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

using MPModel.Tools.Wpf;

using SymeRex.Controls;
using SymeRex.Messages;
using SymeRex.Model;
using SymeRex.Utils;
using SymeRex.ViewModel.Cursor;

using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;

using LodAlg.LodEnum;
using LodAlg.LodObj;

using WPFControls.Collection;

#endregion

namespace SymeRex.ViewModel.TraceViewModels
{
  /// <summary>
  /// Holds the lanes of one band, one per protocol, shown by order and visibility of their
  /// configurations. The main band is zoomable and draws the visible range; the minimap band
  /// draws the whole trace. Both share the stores, the viewport and the cursors.
  /// </summary>
  public class TraceContainerViewModel : ViewModelBase
  {
    #region Fields

    private readonly bool _zoomable;
    private bool _isMagnetizable;
    private Timeunit _timeUnit;

    #endregion

    #region Events

    /// <summary>
    /// A lane asks for the details of one of its events; the grid selects the event's row.
    /// </summary>
    public event EventHandler<DetailsEventArgs> DetailsRequested;

    #endregion

    #region Constructor

    public TraceContainerViewModel( HighLevelEventStore highLevelEventStore, LowLevelEventStore lowLevelEventStore, bool zoomable, ViewportData viewport, ObservableCollectionExtended<CursorCoupleViewModel> cursorsData, ObservableCollectionExtended<CursorCoupleViewModel> cursorsDataStat )
    {
      HighLevelEventStore = highLevelEventStore;
      LowLevelEventStore = lowLevelEventStore;
      _zoomable = zoomable;
      Viewport = viewport;
      CursorsData = cursorsData;
      CursorsDataStat = cursorsDataStat;
      Scale = new ScaleViewModel( viewport );

      TraceList = new ObservableCollectionExtended<TraceViewModel>();
      // The lanes are shown lowest Order first; hidden ones are left out.
      SortedTraceList = new ListCollectionView( TraceList ) { Filter = IsDisplayed };
      SortedTraceList.SortDescriptions.Add( new SortDescription( "Configuration.Order", ListSortDirection.Ascending ) );

      Messenger.Default.Register<DragDropStartedMessage>( this, OnDragDropStarted );
    }

    #endregion

    #region Properties

    public HighLevelEventStore HighLevelEventStore { get; private set; }

    public LowLevelEventStore LowLevelEventStore { get; private set; }

    public ViewportData Viewport { get; private set; }

    public ScaleViewModel Scale { get; private set; }

    public ObservableCollectionExtended<CursorCoupleViewModel> CursorsData { get; private set; }

    public ObservableCollectionExtended<CursorCoupleViewModel> CursorsDataStat { get; private set; }

    /// <summary>
    /// Every lane of the band, hidden ones included.
    /// </summary>
    public ObservableCollectionExtended<TraceViewModel> TraceList { get; private set; }

    /// <summary>
    /// The same lanes as TraceList; the protocol list shares it.
    /// </summary>
    public ObservableCollectionExtended<TraceViewModel> AllTracesCollection
    {
      get { return TraceList; }
    }

    /// <summary>
    /// The visible lanes, by Order.
    /// </summary>
    public ListCollectionView SortedTraceList { get; private set; }

    /// <summary>
    /// A dragged cursor snaps to the nearest event edge when set.
    /// </summary>
    public bool IsMagnetizable
    {
      get { return _isMagnetizable; }

      set
      {
        _isMagnetizable = value;
        RaisePropertyChanged( () => IsMagnetizable );
      }
    }

    public bool CursorDragDropStarted { get; set; }

    /// <summary>
    /// Unit of the trace's dates, given to every lane and to the time ruler.
    /// </summary>
    public Timeunit TimeUnit
    {
      get { return _timeUnit; }

      set
      {
        _timeUnit = value;
        foreach ( var trace in TraceList )
          trace.TimeUnit = value;
        Scale.ChangeUnit( TimeFormatter.Convert( value ) );
        RaisePropertyChanged( () => TimeUnit );
      }
    }

    #endregion

    #region Public methods

    /// <summary>
    /// Adds the lane of a protocol. High-level lanes are hit-tested as multi-level lanes, so their
    /// events can be selected; low-level lanes take the LOD type of their configuration.
    /// </summary>
    public void AddLine( ProtocolConfiguration configuration, int? thresholds )
    {
      if ( configuration == null || TraceList.Any( t => t.Configuration == configuration ) )
        return;

      var traceType = configuration.IsHighLevel ? ELodTraceType.trace_multi_level_digital : ProtocolConfiguration.LodTraceType( configuration );
      var trace = new TraceViewModel( configuration, this, traceType, _zoomable ) { Thresholds = thresholds, TimeUnit = TimeUnit };

      trace.PropertyChanged += OnTracePropertyChanged;
      configuration.PropertyChanged += OnConfigurationPropertyChanged;
      TraceList.Add( trace );

      // Loads what the stores already hold for this lane.
      trace.Viewport_ViewportChangedEvent( this, EventArgs.Empty );
    }

    /// <summary>
    /// The lane of this protocol changed its Order: the lanes are sorted again.
    /// </summary>
    public void RefreshVm( string protocolName )
    {
      SortedTraceList.Refresh();
    }

    /// <summary>
    /// Shows the lanes again after a visibility or unit change; the ruler counts in ETU when the
    /// viewport does.
    /// </summary>
    public void RefreshFilteredTraceList()
    {
      SortedTraceList.Refresh();
      Scale.ChangeUnit( Viewport.CurrentUnit == Utils.TimeUnit.ETU ? Utils.TimeUnit.ETU : TimeFormatter.Convert( TimeUnit ) );
    }

    /// <summary>
    /// Moves a lane one place up or down among the shown lanes: it takes the Order of its
    /// neighbour, and the main view model shifts the lanes in between.
    /// </summary>
    public void ChangeOrderForProtocol( TraceViewModel trace, bool up )
    {
      var lanes = SortedTraceList.Cast<TraceViewModel>().ToList();
      var index = lanes.IndexOf( trace );
      var neighbour = up ? index - 1 : index + 1;
      if ( index < 0 || neighbour < 0 || neighbour >= lanes.Count )
        return;

      Messenger.Default.Send( new TimelineLinePositionChangeMessage( trace.Configuration.Order, lanes[neighbour].Configuration.Order, "Order" ) );
    }

    /// <summary>
    /// One event is selected at a time: the other lanes drop theirs, and the grid selects the
    /// event's row.
    /// </summary>
    public void SetSelectedEvent( CLodElement element, TraceViewModel trace )
    {
      foreach ( var other in TraceList.Where( t => t != trace ) )
        other.SelectedEvent = null;

      OnDetailsRequested( element );
    }

    public void GetDetailsForEvent( CLodElement element )
    {
      OnDetailsRequested( element );
    }

    #endregion

    #region Private methods

    private bool IsDisplayed( object item )
    {
      var trace = item as TraceViewModel;
      return trace != null && trace.Configuration != null && trace.Configuration.Visibility == Visibility.Visible;
    }

    private void OnDetailsRequested( CLodElement element )
    {
      var handler = DetailsRequested;
      if ( handler != null )
        handler( this, new DetailsEventArgs { RequestedElement = element } );
    }

    private void OnDragDropStarted( DragDropStartedMessage msg )
    {
      CursorDragDropStarted = msg.Content;
    }

    /// <summary>
    /// A lane hidden or shown leaves or joins the band; a hidden lane skips viewport changes, so
    /// one shown again loads its events now.
    /// </summary>
    private void OnConfigurationPropertyChanged( object sender, PropertyChangedEventArgs e )
    {
      if ( e.PropertyName != "Visibility" )
        return;

      CrossThreadUtility.InvokeAction( () => SortedTraceList.Refresh() );
      foreach ( var trace in TraceList.Where( t => t.Configuration == sender ).ToList() )
        trace.Viewport_ViewportChangedEvent( this, EventArgs.Empty );
    }

    /// <summary>
    /// A lane measuring voltage, current or power gets its value cursor, and cursors on its lowest
    /// and highest values, once it draws a range of values; they follow that range. Min is set
    /// just before Max on each pass of the lane.
    /// </summary>
    private void OnTracePropertyChanged( object sender, PropertyChangedEventArgs e )
    {
      var trace = sender as TraceViewModel;
      if ( trace == null || e.PropertyName != "Max" || !trace.IsNotMiniMapAndMulti || !( trace.Max > trace.Min ) )
        return;

      var value = trace.ValueCursorData;
      var min = trace.MinValueCursorData;
      var max = trace.MaxValueCursorData;
      if ( value == null || min == null || max == null )
      {
        trace.ValueCursorData = new HorizontalCursorViewModel( new Model.Cursor(), trace.Min, trace.Max, 0, trace.Configuration, Colors.Black );
        trace.MinValueCursorData = new HorizontalCursorViewModel( new Model.Cursor(), trace.Min, trace.Max, 0, trace.Configuration, Colors.Red, trace.Min, true );
        trace.MaxValueCursorData = new HorizontalCursorViewModel( new Model.Cursor(), trace.Min, trace.Max, 0, trace.Configuration, Colors.Red, trace.Max, true );
        return;
      }

      foreach ( var cursor in new[] { value, min, max } )
      {
        cursor.MinValue = trace.Min;
        cursor.MaxValue = trace.Max;
      }
      value.Value = value.Value;
      min.Value = trace.Min;
      max.Value = trace.Max;
    }

    #endregion

    #region IClean Members

    /// <summary>
    /// Cleans the lanes; the protocol list, which shares TraceList, empties it.
    /// </summary>
    public override void Cleanup()
    {
      base.Cleanup();

      Messenger.Default.Unregister<DragDropStartedMessage>( this, OnDragDropStarted );

      foreach ( var trace in TraceList )
      {
        trace.PropertyChanged -= OnTracePropertyChanged;
        if ( trace.Configuration != null )
          trace.Configuration.PropertyChanged -= OnConfigurationPropertyChanged;
        trace.Cleanup();
      }
    }

    #endregion
  }
}
