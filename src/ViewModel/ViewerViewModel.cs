/*
 * Adapts the decoder's viewer callbacks to MainViewModel, forwarding most calls unchanged on the
 * caller's thread. ClearSeries and AddLine are marshalled to the UI thread through
 * CrossThreadUtility, and AddLine runs at Render priority. AddEvent names each event after its
 * decoder and sender and gives it a short title before passing it on as a high-level event.
 */
#region Using Directives

using DecodeUtils.Events;

using SymeRex.Business;
using SymeRex.Controls;
using SymeRex.Model;
using SymeRex.Resources;

using System.Windows;
using System.Windows.Threading;
using MPModel.Tools.Wpf;

#endregion

namespace SymeRex.ViewModel
{
  internal class ViewerViewModel : IViewerInterface
  {
    #region Fields

    private readonly MainViewModel _mainViewModel;
    #endregion Fields
    #region Properties

    public MainViewModel MainViewModel
    {
      get { return _mainViewModel; }
    }
    #endregion Properties

    #region Constructor

    public ViewerViewModel( MainViewModel mainViewModel )
    {
      _mainViewModel = mainViewModel;
    }
    #endregion Constructor

    #region User Methods

    /// <summary>
    /// Runs before each load: MainViewModel's reset path gives it fresh stores, viewport and panes
    /// on the UI thread, and returns only when done, so no decoded event reaches the old ones.
    /// </summary>
    public void ClearSeries()
    {
      CrossThreadUtility.InvokeAction( () => _mainViewModel.Cleanup() );
    }

    public void InitGrid( string fileName )
    {
      ChangeFileName( fileName );
    }

    public void UpdateDateUnit( bool dateUnitIsNs )
    {
      // True selects nanoseconds and false selects clock units.
      _mainViewModel.ChangeTimeUnit( dateUnitIsNs ? Timeunit.Ns : Timeunit.Clk );
    }

    public void ChangeFileName( string filename )
    {
      _mainViewModel.Filename = filename;
    }

    public void AppendLabel( string lSender, int lOrdonnee )
    {
    }

    public void AddEvent( string lSenderIfFullDuplex, int lOrdonnee, CEventBase eventBase, bool isLast )
    {
      // A decoder "ABC" with sender "Reader" is named "ABC - Reader"; a null or empty sender
      // leaves just "ABC".
      var eventName = string.IsNullOrEmpty( lSenderIfFullDuplex ) ? eventBase.DecoderName : eventBase.DecoderName + " - " + lSenderIfFullDuplex;
      eventBase.ProtocolName = eventName;

      // The end-of-decoding marker is matched ignoring case and forwarded without a short title.
      if ( string.Compare( eventBase.DecoderName, ViewerStringResources.EndOfDecoding, System.StringComparison.OrdinalIgnoreCase ) == 0 )
      {
        _mainViewModel.AddHighLevelEvent( eventBase, isLast );
        return;
      }

      // The short value is used unless it is blank, in which case the full value is used.
      var title = string.IsNullOrWhiteSpace( eventBase.ValueNode.ShortValue ) ? eventBase.ValueNode.Value : eventBase.ValueNode.ShortValue;
      eventBase.ShortTitle = title;
      _mainViewModel.AddHighLevelEvent( eventBase, isLast );
    }

    public void RefreshProtocols()
    {
      RefreshViewer();
    }

    public void RefreshGrid()
    {
      _mainViewModel.RefreshGrid();
    }

    public void Reset()
    {
      _mainViewModel.ResetStat();
    }

    public void AddEventToStatistiques( CEventBlock cEventBlock, bool isContinuousFlow )
    {
      _mainViewModel.AddDataToStatistiquesModel( cEventBlock, isContinuousFlow );
    }

    public void AddEventHighLevelEvent( CEventBase myevent )
    {
      // Events from this path are always forwarded with isLast false.
      _mainViewModel.AddHighLevelEvent( myevent, false );
    }

    public bool LowLevelLoaded
    {
      get
      {
        return _mainViewModel.LowLevelLoaded;
      }

      set
      {
        _mainViewModel.LowLevelLoaded = value;
      }
    }

    public bool IsLoading
    {
      get
      {
        return _mainViewModel.IsLoading;
      }

      set
      {
        _mainViewModel.IsLoading = value;
      }
    }

    public bool LowLevelDisplayed
    {
      get
      {
        // Reads false while no protocol list exists yet.
        return _mainViewModel.ProtocolListData != null && _mainViewModel.ProtocolListData.LowLevelDisplayed;
      }
    }

    public void AddLine( string serieName, bool visible, ProtocolConfiguration.DataLevelDisplay levelDisplay, bool forcedVisibility, int? thresholds )
    {
      CrossThreadUtility.InvokeAction( DispatcherPriority.Render, () =>
      {
        _mainViewModel.AddProtocol( serieName, visible ? Visibility.Visible : Visibility.Collapsed, levelDisplay, forcedVisibility, thresholds );
      } );
    }

    public ProtocolConfiguration GetProtocol( string key )
    {
      return _mainViewModel.GetProtocol( key );
    }

    public void RefreshViewer()
    {
      _mainViewModel.RefreshViewer();
    }
    #endregion User Methods
  }
}
