/*
 * Defines the grid, series, label, event and statistics operations a viewer must provide, plus
 * loading-state flags that callers read and set.
 */
using DecodeUtils;
using DecodeUtils.Events;
using SymeRex.Controls;

namespace SymeRex.Business
{
    public interface IViewerInterface
    {
        void ClearSeries ();
        void Reset ();
        void InitGrid (string fileName);
        void UpdateDateUnit (bool dateUnitIsNs);
        void ChangeFileName (string filename);
        void AppendLabel (string lSender, int lOrdonnee);
        void AddEvent (string lSenderIfFullDuplex, int lOrdonnee, CEventBase eventBase, bool isLast);
        void RefreshGrid ();
        void AddEventToStatistiques (CEventBlock cEventBlock, bool isContinuousFlow);
        void AddEventHighLevelEvent (CEventBase myevent);
        bool LowLevelLoaded { get; set; }
        /// <summary>
        /// This flag is read-only here, unlike LowLevelLoaded and IsLoading, which callers may also
        /// set.
        /// </summary>
        bool LowLevelDisplayed { get; }
        bool IsLoading { get; set; }
        void RefreshProtocols ();
    }
}
