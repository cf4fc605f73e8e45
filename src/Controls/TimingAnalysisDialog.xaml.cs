using System.Windows;
using System.Windows.Controls;
using GalaSoft.MvvmLight.Messaging;
using SymeRex.ViewModel;

namespace SymeRex.Controls
{
	/// <summary>
	/// Timing-analysis dialog; its DataContext is a <see cref="TimingAnalysisDialogViewModel" />.
	/// </summary>
	public partial class TimingAnalysisDialog : Window
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public TimingAnalysisDialog()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Check box of the limits grid header: enables or disables every measure of the selected tab.
		/// </summary>
		private void TabCheckBox_Click(object sender, RoutedEventArgs e)
		{
			((TimingAnalysisDialogViewModel)DataContext).UpdateTabCheckBoxes(((CheckBox)sender).IsChecked == true);
		}

		/// <summary>
		/// An error type was shown or hidden (its IsVisible is already updated by the binding):
		/// the result tabs filter their rows again.
		/// </summary>
		private void ErrorTypeCheckBox_Click(object sender, RoutedEventArgs e)
		{
			Messenger.Default.Send(new ErrorTypeVisibilityChange());
		}
	}
}
