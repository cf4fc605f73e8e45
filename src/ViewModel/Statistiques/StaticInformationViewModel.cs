/*
 * Exposes six on/off flags of a StaticInformationModel for binding: Minimum, Maximum, Average,
 * Median, Variance and EcartType. The view model keeps no copy of them. Each getter reads the
 * model, and each setter writes the model and then raises PropertyChanged under the property's
 * name. Only changes made through these setters notify the view.
 */
using GalaSoft.MvvmLight;
using SymeRex.Model.Statistiques;

namespace SymeRex.ViewModel.Statistiques
{
    public class StaticInformationViewModel : ViewModelBase
    {
        private StaticInformationModel _model;

        /// <summary>
        /// The model is stored as given, with no null check. Every flag getter and setter
        /// dereferences it, so a null model fails on the first flag access.
        /// </summary>
        public StaticInformationViewModel(StaticInformationModel model)
        {
            _model = model;
        }

        /// <summary>
        /// Returns the same model instance, so writes made directly on it do not raise this view
        /// model's PropertyChanged.
        /// </summary>
        public StaticInformationModel Model
        {
            get { return _model; }
        }

        public bool Minimum
        {
            get
            {
                return _model.Minimum;
            }
            set
            {
                _model.Minimum = value;
                RaisePropertyChanged("Minimum");
            }
        }

        public bool Maximum
        {
            get
            {
                return _model.Maximum;
            }
            set
            {
                _model.Maximum = value;
                RaisePropertyChanged("Maximum");
            }
        }

        public bool Average
        {
            get
            {
                return _model.Average;
            }
            set
            {
                _model.Average = value;
                RaisePropertyChanged("Average");
            }
        }

        public bool Median
        {
            get
            {
                return _model.Median;
            }
            set
            {
                _model.Median = value;
                RaisePropertyChanged("Median");
            }
        }

        public bool Variance
        {
            get
            {
                return _model.Variance;
            }
            set
            {
                _model.Variance = value;
                RaisePropertyChanged("Variance");
            }
        }

        public bool EcartType
        {
            get
            {
                return _model.EcartType;
            }
            set
            {
                _model.EcartType = value;
                RaisePropertyChanged("EcartType");
            }
        }
    }
}
