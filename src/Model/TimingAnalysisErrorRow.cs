/*
 * A timing analysis error row: the name goes to the base row, alongside the measured value, its
 * date and the awaited value as text.
 */
using System;

namespace SymeRex.Model
{ 
    public class TimingAnalysisErrorRow : TimingAnalysisRow
    {
        public TimingAnalysisErrorRow(String name, Double value, Double date, String awaited)
            : base(name)
        {
            Value = value;
            Date = date;
            Awaited = awaited;
        }

           public Double Value { get; set; }
        public Double Date { get; set; }
        public String Awaited { get; set; }
    }
}
