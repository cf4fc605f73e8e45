/*
 * Wraps one TimingAnalysisConfigurationRow for binding: each property reads straight from the
 * model, and each setter writes the model first, then raises PropertyChanged for that property.
 */
using GalaSoft.MvvmLight;
using SymeRex.Model;

namespace SymeRex.ViewModel
{
    public class TimingAnalysisConfigurationRowViewModel : ViewModelBase
    {
        /// <summary>
        /// Held by reference, so edits made through this view model change the row the caller
        /// passed in; a null model makes every property access throw.
        /// </summary>
        private readonly TimingAnalysisConfigurationRow _model;

        public TimingAnalysisConfigurationRowViewModel(TimingAnalysisConfigurationRow model)
        {
            _model = model;
        }

        public int FamilyId
        {
            get { return _model.FamilyId; }
            // Setters have no equality or range check, so assigning an unchanged value still
            // notifies, and Minima may be set above Maxima.
            set
            {
                _model.FamilyId = value;
                RaisePropertyChanged("FamilyId");
            }
        }

        public int MeasureId
        {
            get { return _model.MeasureId; }
            set
            {
                _model.MeasureId = value;
                RaisePropertyChanged("MeasureId");
            }
        }

        public string Name
        {
            get { return _model.Name; }
            set
            {
                _model.Name = value;
                RaisePropertyChanged("Name");
            }
        }

        public double Minima
        {
            get { return _model.Minima; }
            set
            {
                _model.Minima = value;
                RaisePropertyChanged("Minima");
            }
        }

        public double Maxima
        {
            get { return _model.Maxima; }
            set
            {
                _model.Maxima = value;
                RaisePropertyChanged("Maxima");
            }
        }

        public string Unit
        {
            get { return _model.Unit; }
            set
            {
                _model.Unit = value;
                RaisePropertyChanged("Unit");
            }
        }

        public bool Enabled
        {
            get { return _model.Enabled; }
            set
            {
                _model.Enabled = value;
                RaisePropertyChanged("Enabled");
            }
        }

    }
}
