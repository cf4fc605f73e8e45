/*
 * Keeps the eighteen columns of a detail grid as named DetailColumn properties, with default
 * visibility, size and order set by the constructor. Any column's VisibilityChanged is passed on
 * through one model-level event, with the column as sender. Serialization is custom: WriteXml
 * writes each column inside its own named element, and ReadXml reads them back in that exact order
 * and then attaches the relay handler to the new instances. ColumnsInfo gives list access and
 * GetDetailColumn gives lookup by display name, both returning the same live instances.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace SymeRex.Model
{
    [Serializable]
    public class DetailGridColumnsModel : IXmlSerializable
    {
        /// <summary>
        /// Display names of the columns. GetDetailColumn matches on these, and the ones with no
        /// space also serve as XML element names in ReadXml and WriteXml.
        /// </summary>
        public const string StartDateName = "Start Date";
        public const string TitleName = "Title";
        public const string SenderName = "Sender";
        public const string ProtocolName = "Protocol";
        public const string BytesCountName = "Bytes Count";
        public const string EndDateName = "End Date";
        public const string ErrorName = "Error";
        public const string DurationName = "Duration";
        public const string RawByteName = "Raw Bytes";
        public const string FdtName = "FDT";
        public const string BitRateName = "Bit Rate";
        public const string EgtName = "EGT";
        public const string SofHighName = "SOF High";
        public const string SofLowName = "SOF Low";
        public const string Tr0Name = "TR0";
        public const string Tr1Name = "TR1";
        public const string TFSOFFName = "tFSOFF";
        public const string EofName = "EOF";

        /// <summary>
        /// Order counts from 0 to 17 in the order of these lines. The first eight columns, Order 0
        /// to 7, start visible and the rest start hidden. Every column is then subscribed through
        /// ColumnsInfo, so toggling any one of them raises this model's VisibilityChanged.
        /// </summary>
        public DetailGridColumnsModel()
        {
            StartDate = new DetailColumn(StartDateName, true, 200, 0);
            Title = new DetailColumn(TitleName, true, 150, 1);
            Sender = new DetailColumn(SenderName, true, 180, 2);
            Protocol = new DetailColumn(ProtocolName, true, 90, 3);
            BytesCount = new DetailColumn(BytesCountName, true, 200, 4);
            Error = new DetailColumn(ErrorName, true, 90, 5);
            RawByte = new DetailColumn(RawByteName, true, 200, 6);
            Fdt = new DetailColumn(FdtName, true, 70, 7);
            EndDate = new DetailColumn(EndDateName, false, 170, 8);
            Duration = new DetailColumn(DurationName, false, 190, 9);
            BitRate = new DetailColumn(BitRateName, false, 190, 10);
            Egt = new DetailColumn(EgtName, false, 70, 11);
            SofHigh = new DetailColumn(SofHighName, false, 150, 12);
            SofLow = new DetailColumn(SofLowName, false, 150, 13);
            TR0 = new DetailColumn(Tr0Name, false, 70, 14);
            TR1 = new DetailColumn(Tr1Name, false, 70, 15);
            TFSOFF = new DetailColumn(TFSOFFName, false, 100, 16);
            Eof = new DetailColumn(EofName, false, 70, 17);
            foreach (var column in ColumnsInfo)
                column.VisibilityChanged += Column_VisibilityChanged;
        }

        /// <summary>
        /// A new list is built on every read, so adding to or removing from it changes nothing in
        /// the model, while its elements are the live columns. The list is not sorted by Order:
        /// EndDate sits at index 5 although its default Order is 8.
        /// </summary>
        [XmlIgnore]
        public List<DetailColumn> ColumnsInfo
        {
            get
            {
               return new List<DetailColumn>() { StartDate, Title, Sender, Protocol, 
											   BytesCount, EndDate, Error, 
											   Duration, RawByte, Fdt, BitRate,
											   Egt, SofHigh, SofLow, TR0, TR1, TFSOFF, Eof };
            }

        }

        /// <summary>
        /// Assigning a column here does not move the event subscription. A newly assigned column is
        /// relayed only if Column_VisibilityChanged is attached to it.
        /// </summary>
        public DetailColumn StartDate { get; set; }
        public DetailColumn Title { get; set; }
        public DetailColumn Sender { get; set; }
        public DetailColumn Protocol { get; set; }
        public DetailColumn BytesCount { get; set; }
        public DetailColumn EndDate { get; set; }
        public DetailColumn Error { get; set; }
        public DetailColumn Duration { get; set; }
        public DetailColumn RawByte { get; set; }
        public DetailColumn Fdt { get; set; }
        public DetailColumn BitRate { get; set; }
        public DetailColumn Egt { get; set; }
        public DetailColumn SofHigh { get; set; }
        public DetailColumn SofLow { get; set; }
        public DetailColumn TR0 { get; set; }
        public DetailColumn TR1 { get; set; }
        public DetailColumn TFSOFF { get; set; }
        public DetailColumn Eof { get; set; }

        /// <summary>
        /// Raised with the changed DetailColumn as sender, not this model, so a handler can tell
        /// which column changed and read its new Visibility.
        /// </summary>
        public event EventHandler VisibilityChanged;
        protected virtual void OnVisibilityChanged(object sender)
        {
            // The delegate is read once, so the null check and the call use the same value.
            EventHandler handler = VisibilityChanged;
            if (handler != null)
            {
                handler(sender, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Attached to each column by the constructor and ReadXml. It forwards the column as the
        /// sender.
        /// </summary>
        public void Column_VisibilityChanged(object sender, EventArgs e)
        {
            OnVisibilityChanged(sender);
        }

        #region IXmlSerializable Membres
        public XmlSchema GetSchema()
        {
            // No schema is supplied.
            return null;
        }

        /// <summary>
        /// Expects the reader to sit on this model's wrapper element. An empty wrapper keeps the
        /// constructor defaults. Otherwise all eighteen child elements must appear in WriteXml's
        /// order, because ReadStartElement throws an XmlException when the next element has a
        /// different name.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            // One serializer is reused for every column. Each triple of ReadStartElement,
            // Deserialize and ReadEndElement opens the named element, reads one DetailColumn
            // inside it and closes the named element.
            XmlSerializer valuesSerializer = new XmlSerializer(typeof(DetailColumn));
            // This must be read before Read(), because IsEmptyElement describes the current node
            // and Read() moves past the start tag.
            bool wasEmpty = reader.IsEmptyElement;

            reader.Read();
            if (wasEmpty)
            {
                return;
            }

            // A name containing a space cannot be an XML element name, so those columns use
            // compact literal names here and in WriteXml. The two spellings must stay identical.
            reader.ReadStartElement("StartDate");
            StartDate = (DetailColumn)valuesSerializer.Deserialize(reader);
            reader.ReadEndElement();

            reader.ReadStartElement(TitleName);
            Title = (DetailColumn)valuesSerializer.Deserialize(reader);
            reader.ReadEndElement();

            reader.ReadStartElement(SenderName);
            Sender = (DetailColumn)valuesSerializer.Deserialize(reader);
            reader.ReadEndElement();

            reader.ReadStartElement(ProtocolName);
            Protocol = (DetailColumn)valuesSerializer.Deserialize(reader);
            reader.ReadEndElement();

            reader.ReadStartElement("BytesCount");
            BytesCount = (DetailColumn)valuesSerializer.Deserialize(reader);
            reader.ReadEndElement();

            reader.ReadStartElement("EndDate");
            EndDate = (DetailColumn)valuesSerializer.Deserialize(reader);
            reader.ReadEndElement();

            reader.ReadStartElement(ErrorName);
            Error = (DetailColumn)valuesSerializer.Deserialize(reader);
            reader.ReadEndElement();

            reader.ReadStartElement(DurationName);
            Duration = (DetailColumn)valuesSerializer.Deserialize(reader);
            reader.ReadEndElement();

            reader.ReadStartElement("RawByte");
            RawByte = (DetailColumn)valuesSerializer.Deserialize(reader);
            reader.ReadEndElement();

            reader.ReadStartElement("Fdt");
            Fdt = (DetailColumn)valuesSerializer.Deserialize(reader);
            reader.ReadEndElement();

            reader.ReadStartElement("BitRate");
            BitRate = (DetailColumn)valuesSerializer.Deserialize(reader);
            reader.ReadEndElement();

            reader.ReadStartElement("Egt");
            Egt = (DetailColumn)valuesSerializer.Deserialize(reader);
            reader.ReadEndElement();

            reader.ReadStartElement("SofHigh");
            SofHigh = (DetailColumn)valuesSerializer.Deserialize(reader);
            reader.ReadEndElement();

            reader.ReadStartElement("SofLow");
            SofLow = (DetailColumn)valuesSerializer.Deserialize(reader);
            reader.ReadEndElement();

            reader.ReadStartElement(Tr0Name);
            TR0 = (DetailColumn)valuesSerializer.Deserialize(reader);
            reader.ReadEndElement();

            reader.ReadStartElement(Tr1Name);
            TR1 = (DetailColumn)valuesSerializer.Deserialize(reader);
            reader.ReadEndElement();

            reader.ReadStartElement("TFSOFF");
            TFSOFF = (DetailColumn)valuesSerializer.Deserialize(reader);
            reader.ReadEndElement();

            reader.ReadStartElement("Eof");
            Eof = (DetailColumn)valuesSerializer.Deserialize(reader);
            reader.ReadEndElement();
            // Consumes the wrapper's end tag, so the outer reader goes on with the next member.
            reader.ReadEndElement();

            // The deserialized columns are new instances with no subscribers, so the relay is
            // attached only after all reads. Visibility values set during deserialization
            // therefore raise nothing on this model.
            StartDate.VisibilityChanged += Column_VisibilityChanged;
            Title.VisibilityChanged += Column_VisibilityChanged;
            Sender.VisibilityChanged += Column_VisibilityChanged;
            Protocol.VisibilityChanged += Column_VisibilityChanged;
            BytesCount.VisibilityChanged += Column_VisibilityChanged;
            RawByte.VisibilityChanged += Column_VisibilityChanged;
            EndDate.VisibilityChanged += Column_VisibilityChanged;
            Error.VisibilityChanged += Column_VisibilityChanged;
            Duration.VisibilityChanged += Column_VisibilityChanged;
            Fdt.VisibilityChanged += Column_VisibilityChanged;
            BitRate.VisibilityChanged += Column_VisibilityChanged;
            Egt.VisibilityChanged += Column_VisibilityChanged;
            SofHigh.VisibilityChanged += Column_VisibilityChanged;
            SofLow.VisibilityChanged += Column_VisibilityChanged;
            TR0.VisibilityChanged += Column_VisibilityChanged;
            TR1.VisibilityChanged += Column_VisibilityChanged;
            TFSOFF.VisibilityChanged += Column_VisibilityChanged;
            Eof.VisibilityChanged += Column_VisibilityChanged;
        }

        /// <summary>
        /// Writes only the children, because the caller has already opened this model's element.
        /// Each column gets a named element holding its DetailColumn serialization, in the order
        /// ReadXml reads them.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            XmlSerializer valuesSerializer = new XmlSerializer(typeof(DetailColumn));

            // This literal must match the one ReadXml expects for this column.
            writer.WriteStartElement("StartDate");
            valuesSerializer.Serialize(writer, StartDate);
            writer.WriteEndElement();

            writer.WriteStartElement(TitleName);
            valuesSerializer.Serialize(writer, Title);
            writer.WriteEndElement();

            writer.WriteStartElement(SenderName);
            valuesSerializer.Serialize(writer, Sender);
            writer.WriteEndElement();

            writer.WriteStartElement(ProtocolName);
            valuesSerializer.Serialize(writer, Protocol);
            writer.WriteEndElement();

            writer.WriteStartElement("BytesCount");
            valuesSerializer.Serialize(writer, BytesCount);
            writer.WriteEndElement();

            writer.WriteStartElement("EndDate");
            valuesSerializer.Serialize(writer, EndDate);
            writer.WriteEndElement();

            writer.WriteStartElement(ErrorName);
            valuesSerializer.Serialize(writer, Error);
            writer.WriteEndElement();

            writer.WriteStartElement(DurationName);
            valuesSerializer.Serialize(writer, Duration);
            writer.WriteEndElement();


            writer.WriteStartElement("RawByte");
            valuesSerializer.Serialize(writer, RawByte);
            writer.WriteEndElement();

            writer.WriteStartElement("Fdt");
            valuesSerializer.Serialize(writer, Fdt);
            writer.WriteEndElement();

            writer.WriteStartElement("BitRate");
            valuesSerializer.Serialize(writer, BitRate);
            writer.WriteEndElement();

            writer.WriteStartElement("Egt");
            valuesSerializer.Serialize(writer, Egt);
            writer.WriteEndElement();

            writer.WriteStartElement("SofHigh");
            valuesSerializer.Serialize(writer, SofHigh);
            writer.WriteEndElement();

            writer.WriteStartElement("SofLow");
            valuesSerializer.Serialize(writer, SofLow);
            writer.WriteEndElement();

            writer.WriteStartElement(Tr0Name);
            valuesSerializer.Serialize(writer, TR0);
            writer.WriteEndElement();

            writer.WriteStartElement(Tr1Name);
            valuesSerializer.Serialize(writer, TR1);
            writer.WriteEndElement();

            writer.WriteStartElement("TFSOFF");
            valuesSerializer.Serialize(writer, TFSOFF);
            writer.WriteEndElement();

            writer.WriteStartElement("Eof");
            valuesSerializer.Serialize(writer, Eof);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Looks a column up by exact, case-sensitive display name, so "Bytes Count" returns
        /// BytesCount. The compact XML name "BytesCount", any unknown name, and null all fall to
        /// default and return null.
        /// </summary>
        public DetailColumn GetDetailColumn(string name)
        {
            switch (name)
            {
                case StartDateName:
                    return StartDate;
                case TitleName:
                    return Title;
                case SenderName:
                    return Sender;
                case ProtocolName:
                    return Protocol;
                case BytesCountName:
                    return BytesCount;
                case EndDateName:
                    return EndDate;
                case DurationName:
                    return Duration;
                case ErrorName:
                    return Error;
                case RawByteName:
                    return RawByte;
                case FdtName:
                    return Fdt;
                case BitRateName:
                    return BitRate;
                case EgtName:
                    return Egt;
                case SofLowName:
                    return SofLow;
                case SofHighName:
                    return SofHigh;
                case Tr0Name:
                    return TR0;
                case Tr1Name:
                    return TR1;
                case EofName:
                    return Eof;
                case TFSOFFName:
                    return TFSOFF;
                default:
                    return null;
            }
        }
        #endregion
    }
}
