// Stand-in for DecodeUtils.CDecoderOptions of the outside DecodeUtils library: the filter and
// trigger settings of one decoder (applied by FilterAndTrigger while decoding).
using System.Collections.Generic;
using MPModel.Enums;

namespace DecodeUtils
{
    public class CDecoderOptions
    {
        public CDecoderOptions()
        {
            FrameFilter = new Dictionary<string, bool>();
            ErrorTrigger = new List<string>();
            FieldTrigger = new List<string>();
            DetectionFrameTrigger = new List<string>();
            ByteTrigger = string.Empty;
            MaskTrigger = string.Empty;
        }

        /// <summary>With the filter on, only frames whose type is true in FrameFilter are shown.</summary>
        public bool ActivateFilter { get; set; }
        public Dictionary<string, bool> FrameFilter { get; set; }

        /// <summary>With the trigger on, output starts at the first frame meeting TriggerCondition.</summary>
        public bool ActivateTrigger { get; set; }
        public ETriggerCondition TriggerCondition { get; set; }
        /// <summary>Error names (e.g. "CRC") for the ERROR condition.</summary>
        public List<string> ErrorTrigger { get; set; }
        /// <summary>"Power On" / "Power Off" for the FIELD condition.</summary>
        public List<string> FieldTrigger { get; set; }
        /// <summary>"Reader" / "Card" for the EVENT condition.</summary>
        public List<string> DetectionFrameTrigger { get; set; }
        /// <summary>Hex pattern, '*' standing for any bytes, compared under MaskTrigger.</summary>
        public string ByteTrigger { get; set; }
        /// <summary>One hex digit mask per hex digit of ByteTrigger ('*' excluded).</summary>
        public string MaskTrigger { get; set; }
        /// <summary>Frames kept before the triggering one.</summary>
        public int BeforeFrameTrigger { get; set; }
        /// <summary>With ActivateAfterFrame, frames kept from the triggering one on.</summary>
        public int AfterFrameTrigger { get; set; }
        public bool ActivateAfterFrame { get; set; }
        /// <summary>When false, the trigger is armed again once the after-frame count is reached.</summary>
        public bool SingleTrigger { get; set; }
    }
}
