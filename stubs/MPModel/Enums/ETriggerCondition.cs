// Stand-in for MPModel.Enums.ETriggerCondition of the host's MPModel library: the conditions
// that start decoding when the trigger of the filter & trigger dialog is on.
using System;
using System.Collections.Generic;
using System.Linq;

namespace MPModel.Enums
{
    public enum ETriggerCondition
    {
        DISABLED,
        ERROR,
        FIELD,
        EVENT
    }

    public static class ETriggerConditionTypeExtensions
    {
        /// <summary>The label shown in the dialog's list.</summary>
        public static string Name(this ETriggerCondition condition)
        {
            return condition.ToString();
        }

        /// <summary>The condition a label names; an unknown label is DISABLED.</summary>
        public static ETriggerCondition GetEnum(this string name)
        {
            ETriggerCondition condition;
            return Enum.TryParse(name, true, out condition) ? condition : ETriggerCondition.DISABLED;
        }

        public static List<string> GetAllEnum()
        {
            return Enum.GetValues(typeof(ETriggerCondition)).Cast<ETriggerCondition>().Select(c => c.Name()).ToList();
        }
    }
}
