// Stand-in for MPManager.Messages.CouplerChangedMessage of the host's MPManager library: the host
// is connected to another coupler (an MPSDK.ICoupler; the viewer casts it).
namespace MPManager.Messages
{
    public class CouplerChangedMessage
    {
        public object Coupler { get; set; }
    }
}
