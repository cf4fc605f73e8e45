/*
 * Holds the statistics for one decoder. Each data block goes to a private analyser, and the rows,
 * protocol errors and sender names it yields are copied into properties. Rows can be narrowed to a
 * date range and then restored from the analyser's whole-trace rows. The decoder stays hidden
 * until its first block arrives, and after Cleanup the analyser is gone and ProcessData does
 * nothing.
 */
using DecodeUtils.Events;
using GalaSoft.MvvmLight;
using SymeRex.Business.Statistiques;
using SymeRex.Model.Statistiques;
using DecodeUtils;
using WPFControls.Collection;

namespace SymeRex.ViewModel.Statistiques
{
    public class DecoderViewModel : ViewModelBase
    {
        #region members

        private StatisticAnalyser _analyzer;
        #endregion

        #region ctor

        /// <summary>
        /// Only the decoder's name is kept, not the decoder. Fields are set directly, so no
        /// notifications fire during construction, and the empty rows collection stays until the
        /// first block is processed.
        /// </summary>
        public DecoderViewModel(CDecoder decoder)
        {
            _analyzer = new StatisticAnalyser();
            _decoderName = decoder.DecoderName;
            StatisticRowViewModels = new ObservableCollectionExtended<StatisticRowViewModel>();
            _decoderVisibility = false;
            CanShow = false;
        }
        #endregion

        #region Properties

        public string Header
        {
            get { return DecoderName; }
        }

        /// <summary>
        /// Raises no change notification, so bindings see it only when they next read it. It turns
        /// true together with DecoderVisibility.
        /// </summary>
        public bool CanShow { get; set; }

        private string _decoderName;
        public string DecoderName 
        {
            get { return _decoderName; }
            set
            {
                if (_decoderName == value)
                    return;

                _decoderName = value;
                RaisePropertyChanged("DecoderName");
            }
        }

        private ObservableCollectionExtended<StatisticRowViewModel> _statisticRowViewModels;
        public ObservableCollectionExtended<StatisticRowViewModel> StatisticRowViewModels
        {
            get { return _statisticRowViewModels; }
            set
            {
                // The comparison is by reference. Assigning the analyser's same collection again
                // raises nothing, so views rebind only when a filter or its removal swaps the
                // collection.
                if (_statisticRowViewModels == value)
                    return;

                _statisticRowViewModels = value;
                RaisePropertyChanged("StatisticRowViewModels");
            }
        }
        public ErrorsRepository ErrorsRepository { get; set; }
        public string CardSenderName { get; set; }
        public string ReaderSenderName { get; set; }

        private bool _decoderVisibility;
        public bool DecoderVisibility
        {
            get
            {
                return _decoderVisibility;
            }
            set
            {
                _decoderVisibility = value;
                RaisePropertyChanged("DecoderVisibility");
            }
        }
        
        #endregion

        #region methods

        public void ProcessData(CEventBlock cEventBlock)
        {
            // Null only after Cleanup, so blocks that arrive after it are dropped.
            if (_analyzer == null)
                return;
            _analyzer.ProcessDataBlock(cEventBlock);
            // The rows collection is replaced by the analyser's own collection.
            StatisticRowViewModels = _analyzer.StatisticRowViewModels;
            // ErrorsRepository and the sender names are plain auto-properties and raise no change
            // notification.
            ErrorsRepository = _analyzer.ProtocolErrors;

            UpdateVisibility();

            CardSenderName = _analyzer.CardSender;
            ReaderSenderName = _analyzer.ReaderSender;
        }

        /// <summary>
        /// The start and end values go straight to the analyser, which builds the filtered rows.
        /// The result is shown until RemoveFilterEventStatDate is called or another block is
        /// processed.
        /// </summary>
        public void FilterEventStatDate(double startDate, double endDate)
        {
            StatisticRowViewModels = _analyzer.FilterEventDate(startDate, endDate);
        }

        public void RemoveFilterEventStatDate()
        {
            // The analyser keeps the whole-trace rows.
            StatisticRowViewModels = _analyzer.StatisticRowViewModels;
        }

        /// <summary>
        /// Works one way only. The first processed block makes the decoder visible and showable,
        /// later calls find it already true and do nothing, and nothing here sets it back to false.
        /// </summary>
        private void UpdateVisibility()
        {
            if (!DecoderVisibility)
            {
                DecoderVisibility = true;
                CanShow = true;
            }
        }        
        #endregion

        #region ICleanup Membres

        public override void Cleanup()
        {
            base.Cleanup();
            // Dropping the analyser turns later ProcessData calls into no-ops. A null DecoderName
            // also makes Header and ToString return null.
            _analyzer = null;
            DecoderName = null;
        }

        #endregion

        public override string ToString()
        {
            return DecoderName;
        }
    }
}
