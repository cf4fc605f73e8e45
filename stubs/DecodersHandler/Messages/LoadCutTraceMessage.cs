// Stand-in for DecodersHandler.Messages.LoadCutTraceMessage of the outside DecodersHandler
// library: announces a trace cut between two dates; Notification is the new trace's path.
using GalaSoft.MvvmLight.Messaging;

namespace DecodersHandler.Messages
{
    public class LoadCutTraceMessage : NotificationMessage
    {
        public LoadCutTraceMessage(string cutTracePath) : base(cutTracePath)
        {
        }
    }
}
