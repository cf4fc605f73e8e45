/*
 * These tests cover the detail grid's view-model, its column model and its event details file
 * manager without building any WPF view. NewGrid makes a grid without running its constructor and
 * gives it only the row list and the locked-protocol list. The row tests check how rows format
 * nanosecond times and values for CSV export. The column tests check XML round trips and
 * visibility events. The file-manager tests store decoded events, wait on the messenger for the
 * finish message, then read each row's detail tree back. EnqueueRows and GetBrothersForEvent are
 * driven directly on the bare grid.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Xml.Serialization;
using DecodersHandler;
using DecodeUtils.Enums;
using DecodeUtils.Events;
using GalaSoft.MvvmLight.Messaging;
using SymeRex.Messages;
using SymeRex.Model;
using SymeRex.Resources;
using SymeRex.Utils;
using SymeRex.ViewModel;
using Xunit;

namespace SymeRex.Tests
{
    /// <summary>
    /// Tests in one xUnit collection never run in parallel. These share
    /// CDecodersManager.DecodersManager, which DecodedEventBecomesARowWhoseDetailTreeReadsBack
    /// reloads with its own configuration.
    /// </summary>
    [Collection("Decoders manager")]
    public class DetailGridTests
    {
        /// <summary>
        /// The grid's constructor builds its WPF collection view, so the grid is made without it
        /// and given only the rows and locked protocols its WPF-free paths use.
        /// </summary>
        private static DetailGridViewModel NewGrid()
        {
            // GetUninitializedObject runs no constructor or field initializer, so every member
            // other than the two set below stays null, zero or false.
            var grid = (DetailGridViewModel)RuntimeHelpers.GetUninitializedObject(typeof(DetailGridViewModel));
            typeof(DetailGridViewModel).GetProperty("DetailRows").SetValue(grid, new ObservableCollection<EventDetailRowViewModel>());
            typeof(DetailGridViewModel).GetProperty("LookProtocols").SetValue(grid, new List<string>());
            return grid;
        }

        /// <summary>
        /// Value and ShortValue get the same text and each node counts one byte; the children keep
        /// the order they are given in.
        /// </summary>
        private static CEventNode Node(string value, params CEventNode[] children)
        {
            var node = new CEventNode { Value = value, ShortValue = value, NBBytes = 1 };
            node.Nodes.AddRange(children);
            return node;
        }

        /// <summary>
        /// A renamed or removed row property makes GetProperty return null, so this fails instead
        /// of a sort or group silently matching nothing.
        /// </summary>
        [Fact]
        public void SortAndGroupNamesMeetRowProperties()
        {
            // The names DetailHeader passes to AddGroupDescriptor and SortGroupDescriptor, and the
            // default group and sort of the configuration.
            var names = new[] { "Start", "Title", "Sender", "Protocol", "FormattedBytesCount", "End", "Error", "Duration",
                                "RawBytes", "Fdt", "BitRate", "Egt", "Eof", "Tr0", "Tr1", "SofHigh", "SofLow", "TFSOFF" };

            foreach (var name in names)
                Assert.NotNull(typeof(EventDetailRowViewModel).GetProperty(name));
        }

        [Fact]
        public void RowShowsItsTimesInNanoseconds()
        {
            // The duration is End minus Start: 4000 - 1500 = 2500. An Egt that was never set
            // formats as an empty string, not "0 ns".
            var row = new EventDetailRowViewModel(NewGrid()) { Start = 1500, End = 4000, Fdt = 250 };

            Assert.Equal("1,500 ns", row.StartDate);
            Assert.Equal("4,000 ns", row.FormattedEnd);
            Assert.Equal("2,500 ns", row.FormattedDuration);
            Assert.Equal("250 ns", row.FdtFormat);
            Assert.Equal(string.Empty, row.EgtFormat);
        }

        [Fact]
        public void ExportTextHoldsTheRowsAndColumns()
        {
            var grid = NewGrid();
            var rows = new List<EventDetailRowViewModel>
            {
                new EventDetailRowViewModel(grid) { Start = 1000, End = 2000, Title = "REQA", Sender = "PCD", Protocol = "14443" },
                new EventDetailRowViewModel(grid) { Start = 3000, End = 5000, Title = "ATQA", Sender = "PICC", Protocol = "14443" }
            };
            // The export takes only the visible columns, in their Order. The same filtered list
            // gives both the header line and each row's cells.
            var columns = new DetailGridColumnsModel().ColumnsInfo.Where(c => c.Visibility).OrderBy(c => c.Order).ToList();

            // GetCsvText ends each line with "\r\n" and joins the cells with the separator from
            // CPersistentContext.ExportViewerCsvSeparator.
            var lines = DetailGridViewModel.GetCsvText(columns, rows).Split("\r\n");

            var separator = MPModel.Resources.CPersistentContext.ExportViewerCsvSeparator;
            Assert.Equal(string.Join(separator, columns.Select(c => c.Name)), lines[0]);
            // StartsWith is used because more default columns follow Protocol. This also pins the
            // default visible order to Start, Title, Sender, Protocol.
            Assert.StartsWith("1,000 ns" + separator + "REQA" + separator + "PCD" + separator + "14443", lines[1]);
            Assert.StartsWith("3,000 ns" + separator + "ATQA" + separator + "PICC", lines[2]);
        }

        [Fact]
        public void EveryColumnHasARowValue()
        {
            // Every property a column can show gets a non-empty value here.
            var row = new EventDetailRowViewModel(NewGrid()) { Title = "T", Sender = "S", Protocol = "P", Error = "E", RawBytes = "01", BitRate = "106",
                                                                Fdt = 1, Egt = 1, SofHigh = 1, SofLow = 1, Tr0 = 1, Tr1 = 1, TFSOFF = 1, Eof = 1 };

            // Hidden columns are included. So an empty result means GetColumnValue returned no
            // text for that column name.
            foreach (var column in new DetailGridColumnsModel().ColumnsInfo)
                Assert.False(string.IsNullOrEmpty(DetailGridViewModel.GetColumnValue(row, column.Name)), column.Name);
        }

        /// <summary>
        /// The columns as a member of a larger saved object, with a member after them.
        /// </summary>
        public class ColumnsAndNext
        {
            public DetailGridColumnsModel Columns { get; set; }
            public string Next { get; set; }
        }

        [Fact]
        public void SavedColumnsReadBackWithTheMembersAfterThem()
        {
            var columns = new DetailGridColumnsModel();
            columns.Eof.Visibility = true;
            var serializer = new XmlSerializer(typeof(ColumnsAndNext));
            var text = new StringWriter();
            serializer.Serialize(text, new ColumnsAndNext { Columns = columns, Next = "after" });

            // Next must still read back after the columns. This shows that reading
            // DetailGridColumnsModel does not consume the XML that follows it.
            var read = (ColumnsAndNext)serializer.Deserialize(new StringReader(text.ToString()));

            Assert.True(read.Columns.Eof.Visibility);
            Assert.Equal("after", read.Next);
        }

        [Fact]
        public void AColumnShownOrHiddenIsReportedByNewColumns()
        {
            var columns = new DetailGridColumnsModel();
            object reported = null;
            columns.VisibilityChanged += (sender, e) => reported = sender;

            columns.Eof.Visibility = true;

            // The sender of VisibilityChanged is the column whose visibility changed, not the
            // DetailGridColumnsModel that raises the event.
            Assert.Same(columns.Eof, reported);
        }

        [Fact]
        public void DisposingTheManagerRemovesItsFile()
        {
            var manager = new EventDetailsFileManager(NewGrid());
            // The manager opens its file when it is constructed. The path is read from the private
            // _fswrite stream because the manager does not expose it.
            var file = ((FileStream)typeof(EventDetailsFileManager).GetField("_fswrite", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(manager)).Name;
            Assert.True(File.Exists(file));

            manager.Dispose();

            Assert.False(File.Exists(file));
        }

        [Fact]
        public void DecodedEventBecomesARowWhoseDetailTreeReadsBack()
        {
            var config = Path.GetTempFileName();
            // A single decoder named C7 is loaded into the shared manager, matching the
            // DecoderName and ProtocolName of the events stored below.
            File.WriteAllText(config, "<Interpreters entry=\"MPLog\">\n  <Decoder name=\"C7\" fullDuplex=\"false\" display=\"true\" stats=\"true\" />\n</Interpreters>\n");
            CDecodersManager.DecodersManager.LoadDecodersFromXml(config);

            var grid = NewGrid();
            var finished = new ManualResetEventSlim();
            // The handler only sets the event. The test waits on it below before reading the grid,
            // instead of reading right after StoreData.
            Messenger.Default.Register<TreatDetailRowFinishMessage>(this, m => finished.Set());
            var manager = new EventDetailsFileManager(grid);

            var first = new CEventBase { DecoderName = "C7", ProtocolName = "C7", Direction = ESender.PICC, EventDate = 1000, EventDateEnd = 3500,
                                         ValueNode = Node("I-Block", Node("PCB", Node("02")), Node("INF")) };
            var second = new CEventBase { DecoderName = "C7", ProtocolName = "C7", Direction = ESender.PCD, EventDate = 5000, EventDateEnd = 6000,
                                          ValueNode = Node("R-Block", Node("PCB")) };
            manager.StoreData(first);
            manager.StoreData(second);
            // The EndOfDecoding event closes the run and leads to TreatDetailRowFinishMessage, but
            // it adds no row, so two rows are expected.
            manager.StoreData(new CEventBase { DecoderName = ViewerStringResources.EndOfDecoding, ProtocolName = ViewerStringResources.EndOfDecoding });

            // Wait gives false after 10 seconds, so a finish message that never arrives fails the
            // test instead of hanging it.
            Assert.True(finished.Wait(10000));
            // Unregistering keeps later finish messages from other tests out of this closure.
            Messenger.Default.Unregister<TreatDetailRowFinishMessage>(this);
            Assert.Equal(2, grid.DetailRows.Count);

            var row = grid.DetailRows[0];
            Assert.Equal("I-Block", row.Title);
            Assert.Equal("1,000 ns", row.StartDate);
            // 3500 - 1000 = 2500 ns between the first event's start and end.
            Assert.Equal("2,500 ns", row.FormattedDuration);

            // SetDetailsNodes reads the stored tree back into row.Nodes. The root node gives the
            // title, and its children, PCB then INF with PCB's "02", become the row's nodes.
            manager.SetDetailsNodes(row);
            var nodes = row.Nodes.ToList();
            Assert.Equal(new[] { "PCB", "INF" }, nodes.Select(n => n.Value));
            Assert.Equal("02", nodes[0].Nodes.Single().Value);

            manager.SetDetailsNodes(grid.DetailRows[1]);
            Assert.Equal("PCB", grid.DetailRows[1].Nodes.Single().Value);
        }

        [Fact]
        public void EndOfDecodingRowIsNotShownAndLockedProtocolsAreDropped()
        {
            var grid = NewGrid();
            // Rows whose ProtocolName is in LookProtocols are dropped by EnqueueRows, as is the
            // EndOfDecoding row, so only ATR remains.
            grid.LookProtocols.Add("HCI");

            grid.EnqueueRows(new EventDetailRowViewModel(grid) { Title = "ATR", ProtocolName = "ISO7816 Char" });
            grid.EnqueueRows(new EventDetailRowViewModel(grid) { Title = "EVT", ProtocolName = "HCI" });
            grid.EnqueueRows(new EventDetailRowViewModel(grid) { Title = ViewerStringResources.EndOfDecoding, ProtocolName = ViewerStringResources.EndOfDecoding });

            Assert.Equal(new[] { "ATR" }, grid.DetailRows.Select(r => r.Title));
        }

        [Fact]
        public void BrothersShareTheRowDates()
        {
            var grid = NewGrid();
            var frame = new EventDetailRowViewModel(grid) { Start = 10, End = 20, Title = "frame", ProtocolName = "14443" };
            var block = new EventDetailRowViewModel(grid) { Start = 10, End = 20, Title = "block", ProtocolName = "EMVCo" };
            var other = new EventDetailRowViewModel(grid) { Start = 30, End = 40, Title = "other", ProtocolName = "14443" };
            foreach (var row in new[] { frame, block, other })
                grid.EnqueueRows(row);

            // Brothers are the rows with the same Start and End, whatever their protocol. The row
            // asked about is among them, and they come in the order they were enqueued; "other"
            // differs in time and is left out.
            Assert.Equal(new[] { frame, block }, grid.GetBrothersForEvent(block));
        }
    }
}
