// Stand-in for DecoderMPLogC.Tools.SaveCutTraceTool of the outside DecoderMPLogC library: writes the
// part of the current trace between two dates to a new trace and announces it.
using System.IO;
using DecodeUtils.Common;
using DecodersHandler;
using DecodersHandler.Messages;
using GalaSoft.MvvmLight.Messaging;

namespace DecoderMPLogC.Tools
{
    public static class SaveCutTraceTool
    {
        /// <summary>
        /// Writes to filename the frames of the entry decoder's trace lying wholly between
        /// beginDate and endDate (ns), with the samples dated between them, then sends
        /// LoadCutTraceMessage with filename.
        /// </summary>
        public static void SaveCutTrace(string filename, double beginDate, double endDate)
        {
            string magic;
            var records = CPlainTrace.ReadFile(CDecodersManager.DecodersManager.EntryDecoder.EntryFileName, out magic);

            using (var writer = new StreamWriter(filename, false, CPlainTrace.TraceEncoding))
            {
                CPlainTrace.WriteMagic(writer, magic);
                foreach (var record in records)
                {
                    var frame = record as CPlainFrame;
                    var end = frame != null ? frame.End : record.Time;
                    if (record.Time >= beginDate && end <= endDate)
                        CPlainTrace.WriteRecord(writer, record);
                }
            }

            Messenger.Default.Send(new LoadCutTraceMessage(filename));
        }
    }
}
