/*
 * A plain data row for one timing measure's configuration: family and measure ids, name, minimum
 * and maximum bounds, unit and an enabled flag.
 */
using System;

namespace SymeRex.Model
{
    public class TimingAnalysisConfigurationRow
    {
        /// <summary>
        /// Each argument is stored as given, and every property stays publicly settable afterwards.
        /// </summary>
        public TimingAnalysisConfigurationRow(int familyId, int measureId, string name, double minima, double maxima, string unit, bool enabled)

        {
            FamilyId = familyId;
            MeasureId = measureId;
            Name = name;
            Minima = minima;
            Maxima = maxima;
            Unit = unit;
            Enabled = enabled;
        }

        public int FamilyId { get; set; }
        public int MeasureId { get; set; }
        public String Name { get; set; }
        public Double Minima { get; set; }
        public Double Maxima { get; set; }
        public String Unit { get; set; }
        public Boolean Enabled { get; set; }
    }
}
