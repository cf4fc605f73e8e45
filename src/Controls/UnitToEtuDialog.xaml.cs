/*
 * Code-behind for a dialog whose radio buttons write a frequency choice into the
 * UnitToEtuDialogViewModel held as DataContext. The custom choice also enables the
 * FrequencyCustomValue input, and unchecking it disables that input again.
 */
using System.Windows;
using SymeRex.ViewModel;


namespace SymeRex.Controls {
    /// <summary>
    /// Interaction logic for UnitToEtuDialog.xaml
    /// </summary>
    public partial class UnitToEtuDialog:Window {

        public UnitToEtuDialog() {
            InitializeComponent();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e) {
            this.Close();
        }

        /// <summary>
        /// The cast throws if DataContext holds another type, and a null DataContext fails when the
        /// property is set.
        /// </summary>
        private void CustomRadioButton_Checked(object sender, RoutedEventArgs e) {
            FrequencyCustomValue.IsEnabled = true;
            ((UnitToEtuDialogViewModel)this.DataContext).FrequencyValue = UnitToEtuDialogViewModel.FREQUENCYVALUE.CUSTOM;
        }

        /// <summary>
        /// Only the input's enabled state changes here. FrequencyValue is set by whichever other
        /// button's Checked handler runs.
        /// </summary>
        private void CustomRadioButton_Unchecked(object sender, RoutedEventArgs e) {
            FrequencyCustomValue.IsEnabled = false;
        }

        private void FiveRadioButton_Checked(object sender, RoutedEventArgs e) {
            ((UnitToEtuDialogViewModel)this.DataContext).FrequencyValue = UnitToEtuDialogViewModel.FREQUENCYVALUE.FIVEMHZ;
        }

        private void ThreeRadioButton_Checked(object sender, RoutedEventArgs e) {
            ((UnitToEtuDialogViewModel)this.DataContext).FrequencyValue = UnitToEtuDialogViewModel.FREQUENCYVALUE.THREEMHZ;
        }
    }
}
