/*
 * Gathers per-decoder trace statistics from incoming event blocks and exposes the one selected by
 * name. Each block is routed by decoder name to a detail view model, which is created the first
 * time that name is seen. A parallel name list records the decoders in arrival order. Selecting a
 * name looks up its detail and sets TraceInfo, and the first accepted block selects its decoder
 * automatically. Cleanup releases the owned device view model, which detaches it from the static
 * decoder event, and then releases every detail.
 */
using DecodeUtils;
using DecodeUtils.Events;
using DecodersHandler;
using GalaSoft.MvvmLight;
using SymeRex.ViewModel;
using System.Collections.Generic;
using System.Linq;

namespace SymeRex.ViewModel.Statistiques
{
    public class TraceInfoViewModel : ViewModelBase
    {
        #region members

        /// <summary>
        /// Created and owned here, so Cleanup must release it.
        /// </summary>
        DeviceViewModel _mimeviaDevice;
        TraceInfoDetailViewModel _traceInfo;
        /// <summary>
        /// Holds at most one entry per decoder name, because AddEventBlock reuses an existing
        /// entry. DecoderNames holds the same names in the same order.
        /// </summary>
        List<TraceInfoDetailViewModel> _traceInfoList;
        private List<string> _decoderNames;
        private string _decoderSelected;

        #endregion

        #region ctor

        public TraceInfoViewModel()
        {
            _mimeviaDevice = new DeviceViewModel();
            _traceInfoList = new List<TraceInfoDetailViewModel>();
            _decoderNames = new List<string>();
        }

        #endregion

        #region properties

        public DeviceViewModel MimeviaDevice
        {
            get { return _mimeviaDevice; }
            set
            {
                if (_mimeviaDevice != value)
                {
                    _mimeviaDevice = value;
                    RaisePropertyChanged("MimeviaDevice");
                }
            }
        }

        // Temporary dummy property to display node on metadata
        public string Description
        {
            get { return string.Empty; }
        }

        public TraceInfoDetailViewModel TraceInfo
        {
            get { return _traceInfo; }
            set
            {
                _traceInfo = value;
                RaisePropertyChanged("TraceInfo");
            }
        }

        public List<TraceInfoDetailViewModel> TraceInfoList
        {
            get { return _traceInfoList; }
            set
            {
                _traceInfoList = value;
                RaisePropertyChanged("TraceInfoList");
            }
        }

        public List<string> DecoderNames
        {
            get { return _decoderNames; }
            set
            {
                _decoderNames = value;
                RaisePropertyChanged("DecoderNames");
            }
        }

        public string DecoderSelected
        {
            get { return _decoderSelected; }
            set
            {
                _decoderSelected = value;
                RaisePropertyChanged("DecoderSelected");

                // List.Find returns null when no detail has that name, so selecting an unknown
                // name or null clears TraceInfo.
                TraceInfo = TraceInfoList.Find(info => info.DecoderName == _decoderSelected);
            }
        }
        #endregion

        #region methods

        public void AddEventBlock(CEventBlock cEventBlock)
        {
            var decoder = CDecodersManager.DecodersManager.GetDecoder(cEventBlock.DecoderName);
            // Blocks from decoders whose statistics are disabled are ignored entirely.
            if (decoder.StatsEnabled)
            {
                // Do not keep reset event alone
                if (cEventBlock.EventList.FirstOrDefault(p => p != null && p.EventType.EventType != "Reset") != null)
                {
                    // For example, a block holding only a Reset event, or only null entries, was
                    // skipped above, while a block with a Reset and one data event reaches this
                    // line.
                    TraceInfoDetailViewModel info = TraceInfoList.Find(info2 => cEventBlock.DecoderName == info2.DecoderName);
                    if (info == null)
                    {
                        // A new decoder is appended to both lists at once, so index i of
                        // DecoderNames stays paired with entry i of TraceInfoList.
                        info = new TraceInfoDetailViewModel(cEventBlock.DecoderName);
                        TraceInfoList.Add(info);
                        // DecoderNames is a plain List, so this addition raises no change
                        // notification.
                        DecoderNames.Add(cEventBlock.DecoderName);
                    }
                    info.AddEventBlock(cEventBlock);

                    // Only the first accepted block makes a selection, and DecoderNames[0] is then
                    // that block's own decoder. Later decoders never replace a selection already
                    // made.
                    if (DecoderSelected == null)
                    {
                        DecoderSelected = DecoderNames[0];
                    }
                }
            }
        }

        #endregion

        #region ICleanup Membres

        public override void Cleanup()
        {
            base.Cleanup();
            // Cleaning the device first removes its handler from the static decoder event. Without
            // that, the event would keep the device reachable.
            if (MimeviaDevice != null)
            {
                MimeviaDevice.Cleanup();
            }
            MimeviaDevice = null;

            // Each list is cleared before its reference is dropped, so any holder of the same list
            // instance finds it empty.
            if (DecoderNames != null)
            {
                DecoderNames.Clear();
                DecoderNames = null;
            }

            if (TraceInfoList != null)
            {
                // Each detail is cleaned before the list is emptied, because the list is the only
                // place this object reaches them.
                foreach (var traceinfo in TraceInfoList)
                {
                    traceinfo.Cleanup();
                }
                TraceInfoList.Clear();
                TraceInfoList = null;
            }

            if (TraceInfo != null)
            {
                TraceInfo.Cleanup();
                TraceInfo = null;
            }
        }

        #endregion

    }
}
