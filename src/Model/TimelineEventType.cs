using System;

namespace SymeRex.Model
{
    /// <summary>
    /// A protocol (timeline) type. Two types with the same name are equal, because the type keys
    /// the low-level store and the detail grid groups. Written to XML as &lt;Type&gt;&lt;Name&gt;.
    /// </summary>
    [Serializable]
    public class TimelineEventType
    {
        #region Design-time names

        /// <summary>
        /// Sample protocol names shown by the design-time view model.
        /// </summary>
        public const string TimelineEventType1 = "Protocol 1";
        public const string TimelineEventType2 = "Protocol 2";
        public const string TimelineEventType3 = "Signal 1";

        #endregion

        #region ctor

        public TimelineEventType()
        {
        }

        public TimelineEventType(string name)
        {
            Name = name;
        }

        #endregion

        #region Properties

        public string Name { get; set; }

        #endregion

        #region Equality

        public override bool Equals(object obj)
        {
            var other = obj as TimelineEventType;
            return other != null && string.Equals(Name, other.Name);
        }

        public override int GetHashCode()
        {
            return Name == null ? 0 : Name.GetHashCode();
        }

        #endregion
    }
}
