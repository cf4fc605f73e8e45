/*
 * Holds one protocol's timeline display settings: visibility, colors, order, parent/child links
 * and DataLevelDisplay flags describing how its data is drawn. Setting a color rebuilds frozen
 * pens and brushes and announces the change through the MVVM Light messenger. Setting the
 * visibility announces it the same way and raises PropertyChanged. The flag properties feed
 * IsGraph and the static LodTraceType, which turns a configuration into the LOD trace type used
 * for its series.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight;
using System.Windows.Media;
using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight.Messaging;
using SymeRex.Messages;
using System.Xml.Serialization;
using LodAlg.LodEnum;

namespace SymeRex.Model
{
    public class ProtocolConfiguration : ViewModelBase, ICloneable
    {

        public ProtocolConfiguration()
        {
        }

        public ProtocolConfiguration(TimelineEventType type, Visibility visibility, Color color, int order, DataLevelDisplay dataLevelDisplay, List<ProtocolConfiguration> parents = null, List<ProtocolConfiguration> children = null)
        {
            // Type is assigned before Color so the color setter can send its message with
            // Type.Name. Visibility is assigned while the stored value is still the default
            // Visible, so passing Visible sends no message, while any other value does.
            Type = type;
            Visibility = visibility;
            Color = color;
            Order = order;
            LevelDisplay = dataLevelDisplay;
            // Supplied lists are kept by reference, not copied, so the caller and this object
            // share them.
            if (children != null)
            {
                Children = children;
            }
            if (parents != null)
            {
                Parents = parents;
            }
        }

        [Flags]
        public enum DataLevelDisplay
        {
            HighLevel = 1, LowLevel = 1 << 1, DurationLess = 1 << 2, DisplaysDuration = 1 << 3, Point = 1 << 4,
            Rectangle = 1 << 5, Crenel = 1 << 6, Current = 1 << 7, Voltage = 1 << 8, Icon = 1 << 9, DisplaysValue = 1 << 10, Hidden = 1 << 11, Power = 1 << 12, Analog = 1 << 13
        }

        [XmlIgnore]
        public ImageSource Image
        {
            get
            {
                if (ImageName == null)
                {
                    return null;
                }

                // The image is looked up in application resources on every read; a missing
                // resource, or one that is not an ImageSource, gives null.
                object imageRes = System.Windows.Application.Current.TryFindResource(ImageName);

                return imageRes as System.Windows.Media.ImageSource;
            }
        }

        public string ImageName { get; set; }

        public DataLevelDisplay LevelDisplay { get; set; }

        private bool _magnetic;
        public bool Magnetic
        {
            get { return _magnetic; }
            set { _magnetic = value; this.RaisePropertyChanged("Magnetic"); }
        }

        private Visibility _visibility;
        public Visibility Visibility
        {
            get
            {
                // The Hidden flag overrides the stored value, so a hidden protocol reads Collapsed
                // whatever was set.
                if (!ShouldBeDisplayed) { return Visibility.Collapsed; }
                return _visibility;
            }
            set
            {
                if (_visibility == value) { return; }
                // The wait cursor covers the synchronous messenger send, and the finally block
                // restores it even if a handler throws. PropertyChanged is raised only after the
                // send.
                Mouse.OverrideCursor = Cursors.Wait;
                _visibility = value;

                try
                {
                    Messenger.Default.Send<ProtocolVisibilityChangedMessage>(new ProtocolVisibilityChangedMessage(this, ProtocolVisibilityPropertyName));
                }
                finally
                {
                    Mouse.OverrideCursor = null;
                }

                this.RaisePropertyChanged("Visibility");
            }
        }

        public const string ProtocolVisibilityPropertyName = "ProtocolVisibilityChanged";

        private Color _color;
        public Color Color
        {
            get
            {
                return _color;
            }
            set
            {
                _color = value;
                this.RaisePropertyChanged("Color");
                // Frozen pens and brushes are immutable in WPF, so a new one is built on each
                // color change instead of being edited.
                LinePen = new Pen(new SolidColorBrush(value), 1.5);
                LinePen.Freeze();
                this.RaisePropertyChanged("LinePen");
                this.RaisePropertyChanged("OutlinePen");
                InitBrushes(BrushesInitializedFrom.Color);
                if (Type != null)
                {
                    Messenger.Default.Send(new ProtocolColorChangedMessage(Type.Name));
                }

            }
        }

        enum BrushesInitializedFrom
        {
            Color,
            SecondColor
        }

        private Color _secondColor;
        public Color SecondColor
        {
            get
            {
                return _secondColor;
            }
            set
            {
                _secondColor = value;
                this.RaisePropertyChanged("SecondColor");
                InitBrushes(BrushesInitializedFrom.SecondColor);
                if (Type != null)
                {
                    Messenger.Default.Send(new ProtocolColorChangedMessage(Type.Name));
                }
            }
        }

        /// <summary>
        /// Text brushes contrast with the color's lightness. With L at 0.4 the primary text is
        /// white; L is then raised to 0.6, so the secondary text is black.
        /// </summary>
        private void InitBrushes(BrushesInitializedFrom from)
        {
            PointBrush = new SolidColorBrush(Color);
            PointBrush.Freeze();
            var colorHls = Converters.HlsValueConverter.RgbToHls(Color);
            PrimaryTextBrush = colorHls.L < 0.5 ? Brushes.White : Brushes.Black;
            colorHls.L += 0.2;
            SecondaryTextBrush = colorHls.L < 0.5 ? Brushes.White : Brushes.Black;
            // The second color is derived from the lightened color only on the first
            // initialization, and only when that initialization comes from Color. After that, or
            // when SecondColor was set first, the stored second color is kept.
            if (!_brushesInitialized &&
                from == BrushesInitializedFrom.Color)
            {
                _secondColor = Converters.HlsValueConverter.HlsToRgb(colorHls);
            }
            SecondaryBrush = new SolidColorBrush(_secondColor);
            SecondaryBrush.Freeze();
            this.RaisePropertyChanged("PointBrush");
            this.RaisePropertyChanged("SecondaryBrush");
            if (!_brushesInitialized)
            {
                _brushesInitialized = true;
            }
        }

        private int _order;
        public int Order
        {
            get { return _order; }
            set { _order = value; this.RaisePropertyChanged("Order"); }
        }

        public TimelineEventType Type { get; set; }

        private List<ProtocolConfiguration> _children = new List<ProtocolConfiguration>();
        public List<ProtocolConfiguration> Children
        {
            get
            {
                return _children;
            }

            set
            {
                _children = value;
            }
        }

        private List<ProtocolConfiguration> _parents = new List<ProtocolConfiguration>();
        /// <summary>
        /// Only Children is written by the XML serializer; Parents is excluded.
        /// </summary>
        [XmlIgnore]
        public List<ProtocolConfiguration> Parents
        {
            get
            {
                return _parents;
            }

            set
            {
                _parents = value;
            }
        }

        [XmlIgnore]
        public Pen LinePen { get; set; }

        [XmlIgnore]
        public Pen SelectedPen{ get; set; }

        [XmlIgnore]
        public Brush PointBrush { get; set; }

        [XmlIgnore]
        public Brush SecondaryBrush { get; set; }

     

        [XmlIgnore]
        public bool IsLowLevel { get { return LevelDisplay.HasFlag(DataLevelDisplay.LowLevel); } }

        [XmlIgnore]
        public bool DisplaysValue { get { return LevelDisplay.HasFlag(DataLevelDisplay.DisplaysValue); } }

        /// <summary>
        /// True for LowLevel with none of the Point, Rectangle or Crenel shapes.
        /// </summary>
        [XmlIgnore]
        public bool IsOnlyLowLevel { get { return LevelDisplay.HasFlag(DataLevelDisplay.LowLevel) && !LevelDisplay.HasFlag(DataLevelDisplay.Point) && !LevelDisplay.HasFlag(DataLevelDisplay.Rectangle) && !LevelDisplay.HasFlag(DataLevelDisplay.Crenel); } }

        [XmlIgnore]
        public bool IsLowLevelAndVisible { get { return IsLowLevel && Visibility == Visibility.Visible; } }

        [XmlIgnore]
        public bool IsHighLevel { get { return LevelDisplay.HasFlag(DataLevelDisplay.HighLevel); } }

        [XmlIgnore]
        public bool IsDurationLess { get { return LevelDisplay.HasFlag(DataLevelDisplay.DurationLess); } }

        [XmlIgnore]
        public bool IsCrenel { get { return LevelDisplay.HasFlag(DataLevelDisplay.Crenel); } }

        [XmlIgnore]
        public bool DisplaysDuration { get { return LevelDisplay.HasFlag(DataLevelDisplay.DisplaysDuration); } }

        [XmlIgnore]
        public bool IsPoint { get { return LevelDisplay.HasFlag(DataLevelDisplay.Point); } }

        [XmlIgnore]
        public bool IsIcon { get { return LevelDisplay.HasFlag(DataLevelDisplay.Icon); } }

        [XmlIgnore]
        public bool IsRectangle { get { return LevelDisplay.HasFlag(DataLevelDisplay.Rectangle); } }

        [XmlIgnore]
        public bool IsCurrent { get { return LevelDisplay.HasFlag(DataLevelDisplay.Current); } }

        [XmlIgnore]
        public bool IsVoltage { get { return LevelDisplay.HasFlag(DataLevelDisplay.Voltage); } }

        [XmlIgnore]
        public bool IsAnalog { get { return LevelDisplay.HasFlag(DataLevelDisplay.Analog); } }

        [XmlIgnore]
        public bool IsPower { get { return LevelDisplay.HasFlag(DataLevelDisplay.Power); } }

        [XmlIgnore]
        public bool ShouldBeDisplayed { get { return !LevelDisplay.HasFlag(DataLevelDisplay.Hidden); } }

        [XmlIgnore]
        public SolidColorBrush PrimaryTextBrush { get; private set; }
        [XmlIgnore]
        public SolidColorBrush SecondaryTextBrush { get; private set; }

        private bool _brushesInitialized;

        #region Métadata
        public bool IsGraph
        {
            get
            {
                // True for a low-level protocol drawn as neither rectangle nor point that is
                // either not a crenel or a crenel carrying voltage, current or power. So LowLevel
                // | Crenel is not a graph, but LowLevel | Crenel | Voltage is.
                return IsLowLevel && !IsRectangle && !IsPoint && (!IsCrenel || IsVoltage || IsCurrent || IsPower);
            }
        }
        #endregion

        public object Clone()
        {
            // Copies only the effective visibility and Magnetic; type, colors, flags and links
            // keep their defaults. A non-Visible value makes the clone, which has no Type, send a
            // visibility message.
            return new ProtocolConfiguration() { Visibility = Visibility, Magnetic = Magnetic };
        }

        /// <summary>
        /// Updates visibility and notifies bindings without the messenger message or cursor change
        /// that the setter makes.
        /// </summary>
        public void SilentlyChangeVisibility(Visibility value)
        {
            _visibility = value;
            this.RaisePropertyChanged("Visibility");
        }

        public ProtocolConfiguration CloneWithDifferentType(string newName)
        {
            // The new configuration shares this one's Parents and Children lists and takes its
            // effective visibility.
            return new ProtocolConfiguration(new TimelineEventType(newName), Visibility, Color, Order, LevelDisplay, Parents, Children);
        }

        public static ELodTraceType LodTraceType(ProtocolConfiguration conf)
        {
            // Checks run in order and the first match wins, so Icon beats every other flag.
            // LowLevel | Voltage gives G_Graph. LowLevel | Crenel | Voltage is a graph but also a
            // crenel, so it gives G_Digital. Plain LowLevel gives G_Digital, Point without
            // LowLevel or Icon gives G_Icon, and a null configuration gives G_Crenel.
            if (conf == null)
            {
                return ELodTraceType.G_Crenel;
            }

            if (conf.IsIcon)
            {
                return ELodTraceType.G_Icon;
            }

            if (conf.IsGraph)
            {
                if ((conf.IsAnalog || conf.IsCurrent || conf.IsPower || conf.IsVoltage) && !conf.IsCrenel)
                {
                    return ELodTraceType.G_Graph;
                }
                else
                {
                    return ELodTraceType.G_Digital;
                }
            }

            if (conf.IsCrenel)
            {
                return ELodTraceType.G_Crenel;
            }

            if (conf.IsRectangle)
            {
                return ELodTraceType.G_Rectangle;
            }

            if (conf.IsPoint)
            {
                return ELodTraceType.G_Icon;
            }

            return ELodTraceType.G_Crenel; // Fallback type
        }
    }
}
