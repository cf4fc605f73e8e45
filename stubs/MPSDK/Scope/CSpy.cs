// Stand-in for MPSDK.Scope.CSpy of the outside MPSDK library: the spy the host reports a state
// change of, whether it spies a contactless link and its configuration.
namespace MPSDK.Scope
{
    public class CSpy
    {
        public bool IsContactLess { get; set; }

        /// <summary>Null when the spy has no configuration.</summary>
        public CSpyConfig SpyConfig { get; set; }
    }

    public class CSpyConfig
    {
        /// <summary>Whether the capture is superimposed on another one.</summary>
        public bool Superimpose { get; set; }
    }
}
