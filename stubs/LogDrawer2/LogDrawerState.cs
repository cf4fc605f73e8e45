// Stand-in for LogDrawer2.LogDrawerState of the outside LogDrawer2 library: the drawing progress
// states, given as progress values (percent).
namespace LogDrawer2
{
    public static class LogDrawerState
    {
        /// <summary>Drawing (re)starts: progress 0.</summary>
        public const int Started = 0;
    }
}
