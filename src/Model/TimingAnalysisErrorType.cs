/*
 * A timing error category with a visibility switch, identified by name alone.
 */
using System;

namespace SymeRex.Model
{
    public class TimingAnalysisErrorType
    {
        public TimingAnalysisErrorType(String name, Boolean isVisible)
        {
            Name = name;
            IsVisible = isVisible;
        }

        public String Name {get; set;}
        public Boolean IsVisible {get; set;}

        /// <summary>
        /// Equality and hashing use only Name, so instances with the same name but different
        /// IsVisible match in sets and dictionaries. Other object types fall back to reference
        /// equality.
        /// </summary>
        public override int GetHashCode()
        {
            return this.Name.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (obj is TimingAnalysisErrorType)
            {
                return this.Name.Equals(((TimingAnalysisErrorType)obj).Name);
            }
            return base.Equals(obj);
        }
    }
}
