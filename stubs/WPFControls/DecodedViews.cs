// Stand-in for the decoded value views of the outside WPFControls library
// (DecodedIndexAndCommandTypeView, DecodedSendTimestampView, DecodedArrivalTimestampView,
// DecodedDeltaTimestampView, DecodedDataView, StatTraceDataView): each shows its Header above its
// Content, with the framework's HeaderedContentControl look.
using System.Windows.Controls;

namespace WPFControls
{
    public class DecodedIndexAndCommandTypeView : HeaderedContentControl
    {
    }

    public class DecodedSendTimestampView : HeaderedContentControl
    {
    }

    public class DecodedArrivalTimestampView : HeaderedContentControl
    {
    }

    public class DecodedDeltaTimestampView : HeaderedContentControl
    {
    }

    public class DecodedDataView : HeaderedContentControl
    {
    }

    public class StatTraceDataView : HeaderedContentControl
    {
    }
}
