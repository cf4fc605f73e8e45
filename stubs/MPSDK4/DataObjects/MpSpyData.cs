// Stand-in for MPSDK4.DataObjects.MpSpyData of the outside MPSDK4 library: a block of the bytes a
// spy device captured, as published on the MpEventAggregator. An empty block marks the end of
// the capture.
using MPSDK4.Enums;

namespace MPSDK4.DataObjects
{
    public class MpSpyData
    {
        public EmpDevice Sender { get; set; }

        public byte[] Data { get; set; }
    }
}
