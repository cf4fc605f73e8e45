// Stand-in for DecoderMPLogC.Tools.SavePartOfTraceTool of the outside DecoderMPLogC library: says
// whether the current trace can be cut (only a trace in the plain format can).
using DecodeUtils.Common;
using DecodersHandler;

namespace DecoderMPLogC.Tools
{
    public class SavePartOfTraceTool
    {
        private static readonly SavePartOfTraceTool TheInstance = new SavePartOfTraceTool();

        public static SavePartOfTraceTool Instance
        {
            get { return TheInstance; }
        }

        /// <summary>True when the entry decoder's trace file is a plain trace.</summary>
        public bool IsEnableSaveCutTrace
        {
            get
            {
                var entry = CDecodersManager.DecodersManager.EntryDecoder;
                return entry != null && CPlainTrace.IsPlainTrace(entry.EntryFileName);
            }
        }
    }
}
