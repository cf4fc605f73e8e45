/*
 * A named tab grouping the configuration row view models shown under it. The row list is stored by
 * reference, so the holder's later changes appear here too.
 */
using System;
using System.Collections.Generic;
using SymeRex.ViewModel;

namespace SymeRex.Model
{ 
    public class TimingAnalysisConfigurationTab
    {
        public TimingAnalysisConfigurationTab(string tabName,  List<TimingAnalysisConfigurationRowViewModel> timingAnalysisConfigurationRows)

        {
            TabName = tabName;

            TimingAnalysisConfigurationRows = timingAnalysisConfigurationRows;
        }
        public String TabName { get; set; }

        public List<TimingAnalysisConfigurationRowViewModel> TimingAnalysisConfigurationRows { get; set; }
    }
}
