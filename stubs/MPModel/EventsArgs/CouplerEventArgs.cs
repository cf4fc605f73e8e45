// Stand-in for MPModel.EventsArgs.CouplerEventArgs of the host's MPModel library: the coupler the
// host is now connected to.
using System;
using MPSDK;

namespace MPModel.EventsArgs
{
    public class CouplerEventArgs : EventArgs
    {
        public ICoupler Coupler { get; set; }
    }
}
