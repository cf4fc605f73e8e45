using System.Windows;
using System.Windows.Controls;

namespace SymeRex.Controls {
	/// <summary>
	/// Interaction logic for TraceInfoView.xaml
	/// </summary>
	public partial class TraceInfoView : UserControl {
		/// <summary>
		/// This constructor only loads the XAML; every displayed value comes from bindings on the
		/// DataContext.
		/// </summary>
		public TraceInfoView() {
			InitializeComponent();

			
		}

		

	}
}
