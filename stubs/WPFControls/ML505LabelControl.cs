// Stand-in for WPFControls.ML505LabelControl of the outside WPFControls library: a plain Label
// cell of the trace information table.
using System.Windows.Controls;

namespace WPFControls
{
    public class ML505LabelControl : Label
    {
    }
}
