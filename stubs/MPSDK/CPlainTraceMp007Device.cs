// Stand-in for an MP007 spy device, beside CPlainTraceSpyCoupler: it sends the plain trace file
// named by SYMEREX_SPY_TRACE as an MP007 sends its capture, in MpSpyData blocks of whole records
// published on MPSDK4's MpEventAggregator; line 1 names the device: "<magic>;MP007;<FPGA
// version>". Once the whole trace is sent it waits, as a device spying on a quiet line, until
// Stop; then it sends the empty block that ends the capture.
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using MPSDK4.DataObjects;
using MPSDK4.Tools;

namespace MPSDK
{
    public class CPlainTraceMp007Device
    {
        public const string DEVICE_NAME = "MP007";

        /// <summary>The serial number, as the device reports it to its host.</summary>
        public const string SERIAL_NUMBER = "M07.00.001";

        public const string BOARD_ID = "1";

        public const string FPGA_VERSION = "1.0";

        private readonly CancellationTokenSource _stop = new CancellationTokenSource();

        /// <summary>Opens the trace now; the device sends it once started is set.</summary>
        public void Start(WaitHandle started)
        {
            var input = CPlainTraceSpyCoupler.OpenTrace();
            Task.Run(() => Send(input, started));
        }

        /// <summary>The device stops after the block being sent and ends the capture.</summary>
        public void Stop()
        {
            _stop.Cancel();
        }

        private void Send(StreamReader input, WaitHandle started)
        {
            started.WaitOne();
            foreach (var chunk in CPlainTraceSpyCoupler.ReadChunks(input, DEVICE_NAME, FPGA_VERSION))
            {
                if (_stop.IsCancellationRequested)
                {
                    break;
                }
                MpEventAggregator.Publish(new MpSpyData { Data = chunk });
                _stop.Token.WaitHandle.WaitOne(CPlainTraceSpyCoupler.CHUNK_DELAY_MS);
            }
            _stop.Token.WaitHandle.WaitOne();
            MpEventAggregator.Publish(new MpSpyData { Data = new byte[0] });
        }
    }
}
