/*
 * Abstract base row holding a name, set by the constructor and changeable afterward.
 */
using System;

using DLR = System.Diagnostics.Debug;

namespace SymeRex.Model
{
    public abstract class TimingAnalysisRow
    {
        public TimingAnalysisRow(string name)
        {
            this.Name = name;
        }

        public String Name { get; set; }
    }
}
