/*
 * Keeps the device the decoder reports as its source and exposes it as a bindable property. The
 * constructor subscribes to a static decoder event, so Cleanup must run to unsubscribe, because a
 * static event keeps every subscriber reachable.
 */
using System.Collections.Concurrent;
using DecodeUtils;
using GalaSoft.MvvmLight;

namespace SymeRex.ViewModel
{
    public class DeviceViewModel : ViewModelBase
    {
        #region Members

        private SpyDevice _sourceDevice;

        #endregion

        #region ctor

        public DeviceViewModel()
        {
            CDecoder.SourceDeviceChanged += OnDecoderSourceDeviceChanged;
        }

        #endregion

        #region methods

        public override void Cleanup()
        {
            base.Cleanup();
            CDecoder.SourceDeviceChanged -= OnDecoderSourceDeviceChanged;
            // Clearing the device after unsubscribing lets bound views drop it, and no later event
            // can set it again.
            SourceDevice = null;
        }

        private void OnDecoderSourceDeviceChanged(object sender, SourceDeviceChangeEventArgs e)
        {
            // A missing argument or device leaves the current device unchanged.
            if (e == null || e.SpyDevice == null)
                return;

            // When the MP007 has version 0.0, keep the last known version
            if (_sourceDevice != null && e.SpyDevice.DeviceName == "MP007" && e.SpyDevice.DriverVersion == "0.0")
                e.SpyDevice.DriverVersion = _sourceDevice.DriverVersion;

            SourceDevice = e.SpyDevice;
        }
        #endregion

        #region properties

        public SpyDevice SourceDevice
        {
            get { return _sourceDevice; }
            set
            {
                _sourceDevice = value;
                // Raised on every assignment, even when the same device object is assigned again.
                RaisePropertyChanged("SourceDevice");
            }
        }

        #endregion

    }
}
