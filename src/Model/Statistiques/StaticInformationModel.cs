/*
 * Holds six on/off flags for which statistics to show, and all six are true after construction.
 * The properties are plain auto-properties and raise no change notifications.
 */
using GalaSoft.MvvmLight;

namespace SymeRex.Model.Statistiques
{
    public class StaticInformationModel
    {
        public StaticInformationModel()
        {
            Minimum = true;
            Maximum = true;
            Average = true;
            Median = true;
            Variance = true;
            EcartType = true;
        }

        public bool Minimum { get; set; }
        public bool Maximum { get; set; }
        public bool Average { get; set; }
        public bool Median { get; set; }
        public bool Variance { get; set; }
        public bool EcartType { get; set; }
    }
}
