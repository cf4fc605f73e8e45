// Stand-in for DecoderMPLogC.Tools.WriteableBitmapDrawer of the outside DecoderMPLogC library: only
// its overrun flag, which the viewer clears before each load.
namespace DecoderMPLogC.Tools
{
    public static class WriteableBitmapDrawer
    {
        /// <summary>Whether drawing lost samples; plain traces are drawn whole, so nothing sets it.</summary>
        public static bool OverrunFound { get; set; }
    }
}
