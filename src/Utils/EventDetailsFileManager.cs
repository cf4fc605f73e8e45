/*
 * Spools decoded events to a temporary file and reads their detail trees back only when a row's
 * details are requested. StoreData queues events, and a single thread-pool worker turns each one
 * into an EventDetailRowViewModel with hex bytes and timing values. The worker records the write
 * stream's position in LookupPosition, appends the event's detail tree serialized with
 * MsgPackStream, and hands the row to the parent grid. A detail request reads a row's block from
 * its LookupPosition up to the next row's LookupPosition, or to the end of the file for the last
 * row, through a second stream on the same file. SetDetailsForEventAndBrothers does these reads on
 * a background task that drains a locked request list, while SetDetailsNodes does them on the
 * calling thread.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DecodeUtils;
using DecodeUtils.Enums;
using DecodeUtils.Events;
using DecodersHandler;
using GalaSoft.MvvmLight.Messaging;
using MPModel.Conversions;
using MPModel.Tools;
using MPModel.Tools.Wpf;
using SymeRex.Messages;
using SymeRex.Model;
using SymeRex.Resources;
using SymeRex.Utils.Streams;
using SymeRex.ViewModel;

namespace SymeRex.Utils
{
    public class EventDetailsFileManager : IDisposable
    {
        /// <summary>
        /// Grid view model that receives the rows, supplies TraceUnit, holds DetailRows for block
        /// end positions and finds the brothers of a row.
        /// </summary>
        private readonly DetailGridViewModel _parent;
        /// <summary>
        /// Buffer size used both when creating the file and for the write stream.
        /// </summary>
        private const int DefaultBufferSize = 4096;

        /// <summary>
        /// Filled by StoreData on any thread and drained only by the worker that holds the
        /// _isWriting flag.
        /// </summary>
        private readonly ConcurrentQueue<CEventBase> _incomingEventsqueue = new ConcurrentQueue<CEventBase>();

        /// <summary>
        /// Append-only stream; its Position just before each write becomes that row's
        /// LookupPosition.
        /// </summary>
        private readonly System.IO.FileStream _fswrite;
        /// <summary>
        /// Seek-and-read stream used by both detail loaders; its Position is moved for every block
        /// read.
        /// </summary>
        private readonly System.IO.FileStream _fsread;

        /// <summary>
        /// Background loader for detail requests; null or completed means a new one may start, and
        /// it is checked and cleared under _requestLock.
        /// </summary>
        private Task _getElementsTask;

        /// <summary>
        /// Labels used to group protocol names in the row's Protocol column; LLCP is tested
        /// separately because its name contains LLC.
        /// </summary>
        private const string LlcProtocol = "LLC";
        private const string LlcpProtocol = "LLCP";
        private const string HciProtocol = "HCI";

        /// <summary>
        /// Keys looked up in the event's TimingsDetails. The PCD and PICC EGT keys get a 1-based
        /// byte index appended, so the third byte's gap is under "EGT PCD3".
        /// </summary>
        private const string EGT_EOF = "EGT before EOF";
        private readonly string EGT_PCD = "EGT PCD";
        private readonly string EGT_PICC = "EGT PICC";
        private readonly string SoF_CarrierLow_PCD = "SoF carrier low PCD";
        private readonly string SoF_CarrierLow_PICC = "SoF carrier low PICC";
        private readonly string SoF_CarrierHigh_PCD = "SoF carrier high PCD";
        private readonly string SoF_CarrierHigh_PICC = "SoF carrier high PICC";
        private readonly string EoF_PCD = "EoF PCD";
        private readonly string EoF_PICC = "EoF PICC";
        private readonly string TR0 = "TR0";
        private readonly string TR1 = "TR1";
        private readonly string tFSOFF = "tFSOFF";
        

        /// <summary>
        /// Creates the temp file first, because the read stream opens with FileMode.Open and fails
        /// if the file does not exist.
        /// </summary>
        public EventDetailsFileManager(DetailGridViewModel parent)
        {
            _parent = parent;
            var filename = CreateDetailFile();
            // The write stream shares Read and the read stream shares Write, so both handles can
            // stay open on the same file at once. The write stream deletes the file when it closes.
            _fswrite = new System.IO.FileStream(filename, System.IO.FileMode.Append, System.IO.FileAccess.Write, System.IO.FileShare.Read | System.IO.FileShare.Delete, DefaultBufferSize, System.IO.FileOptions.DeleteOnClose);
            _fsread = new System.IO.FileStream(filename, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Write | System.IO.FileShare.Delete);
        }

        /// <summary>
        /// 0 when no worker is draining the queue and 1 while one is; changed only through
        /// Interlocked.
        /// </summary>
        private int _isWriting;
        private EventDetailRowViewModel _selectedEvent;

        /// <summary>
        /// Builds one grid row from an event and, for ordinary events, appends its detail block to
        /// the file. For the end-of-decoding marker, only a row with the EndOfDecoding title and
        /// the protocol name is made, and nothing is written for it.
        /// </summary>
        private void WriteHighLevelDetailsToFile(CEventBase filteredData, bool isLast = false)
        {
            EventDetailRowViewModel eventDetailVM;
            if (filteredData == null)
                return;

            if (isLast)
                eventDetailVM = new EventDetailRowViewModel(_parent)
                {
                    Title = ViewerStringResources.EndOfDecoding,
                    ProtocolName = filteredData.ProtocolName,
                };
            else
            {
                string protocol;
                // Upper-cased names are matched: "llc" becomes LLC, "LLCP" keeps its own name, and
                // any name containing HCI becomes HCI.
                if (filteredData.ProtocolName.ToUpper() != LlcpProtocol && filteredData.ProtocolName.ToUpper().Contains(LlcProtocol))
                {
                    protocol = LlcProtocol;
                }
                else if (filteredData.ProtocolName.ToUpper().Contains(HciProtocol))
                {
                    protocol = HciProtocol;
                }
                else
                {
                    protocol = filteredData.ProtocolName;
                }

                // Reads all NBBytes bytes from offset 0; a null or empty result gives an empty
                // RawBytes string.
                var readData = filteredData.ReadData(0, filteredData.NBBytes);

                string convertedData;
                if (readData != null && readData.Length > 0)
                    convertedData = CHexTools.ConvertBytesToHexStringWithSpaces(readData);
                else
                    convertedData = string.Empty;

                double? fdt = null;
                double? sofh = null;
                double? sofl = null;
                double? eof = null;
                double? egt = null;
                double? tr0 = null;
                double? tr1 = null;
                double? tfsoff = null;
                string bitRate = string.Empty;

                // If the decoder name is the ISO14443 anticollision label, the event's DecoderName
                // is overwritten with the cascade label and that decoder supplies the FDT.
                fdt = CDecodersManager.DecodersManager[filteredData.DecoderName == CProtocolLabel.Name(EProtocol.ISO14443_Anticol)
                                      ? filteredData.DecoderName = CProtocolLabel.Name(EProtocol.ISO14443_Cascade)
                                      : filteredData.DecoderName].GetFdtTiming(filteredData);

                // BitRate stays empty when the value tree has no bit-rate node.
                var bitRateNode = filteredData.ValueNode.FindFirst(CEventNodeType.GetTypeBaseLabel(CEventNodeType.EEventNodeTypeBase.BitRate));
                if (bitRateNode != null)
                    bitRate = bitRateNode.Value;

                // Without EventTiming, every timing field stays null.
                if (filteredData.EventTiming != null)
                {
                    var timings = new List<double>();

                    // Direction index 0 selects the PCD keys and any other index selects the PICC
                    // keys; SoF and EoF below follow the same rule.
                    if (filteredData.Direction.DirectionIndex() == 0)
                    {
                        // Tries one EGT key per byte from 1 to NBBytes and skips keys that are
                        // absent, since a missing pair yields a null Value.
                        for (int i = 1; i <= filteredData.NBBytes; i++)
                        {
                            var currentTiming = filteredData.EventTiming.TimingsDetails.FirstOrDefault(p => p.Key == EGT_PCD + i).Value;
                            if (currentTiming != null)
                                timings.Add(currentTiming.TimingValue);
                        }
                    }
                    else
                    {
                        for (int i = 1; i <= filteredData.NBBytes; i++)
                        {
                            var currentTiming = filteredData.EventTiming.TimingsDetails.FirstOrDefault(p => p.Key == EGT_PICC + i).Value;
                            if (currentTiming != null)
                                timings.Add(currentTiming.TimingValue);
                        }
                    }

                    // The gap before EOF joins the same list in either direction, so it counts as
                    // one more gap in the average.
                    var lastTiming = filteredData.EventTiming.TimingsDetails.FirstOrDefault(p => p.Key == EGT_EOF).Value;
                    if (lastTiming != null)
                        timings.Add(lastTiming.TimingValue);

                    // Averages only the gaps found: with NBBytes 3, gaps of 10 and 12 for bytes 1
                    // and 2 and 14 before EOF give an EGT of 12. If none are found, EGT stays
                    // null.
                    if (timings.Count > 0) 
                        egt = timings.Average();

                    if (filteredData.Direction.DirectionIndex() == 0)
                    {
                        var sofLow = filteredData.EventTiming.TimingsDetails.FirstOrDefault(p => p.Key == SoF_CarrierLow_PCD).Value;
                        if (sofLow != null)
                            sofl = sofLow.TimingValue;
                    }
                    else
                    {
                        var sofLow = filteredData.EventTiming.TimingsDetails.FirstOrDefault(p => p.Key == SoF_CarrierLow_PICC).Value;
                        if (sofLow != null)
                            sofl = sofLow.TimingValue;
                    }

                    if (filteredData.Direction.DirectionIndex() == 0)
                    {
                        var sofHigh = filteredData.EventTiming.TimingsDetails.FirstOrDefault(p => p.Key == SoF_CarrierHigh_PCD).Value;
                        if (sofHigh != null)
                            sofh = sofHigh.TimingValue;
                    }
                    else
                    {
                        var sofHigh = filteredData.EventTiming.TimingsDetails.FirstOrDefault(p => p.Key == SoF_CarrierHigh_PICC).Value;
                        if (sofHigh != null)
                            sofh = sofHigh.TimingValue;
                    }

                    if (filteredData.Direction.DirectionIndex() == 0)
                    {
                        var eofValue = filteredData.EventTiming.TimingsDetails.FirstOrDefault(p => p.Key == EoF_PCD).Value;
                        if (eofValue != null)
                            eof = eofValue.TimingValue;
                    }
                    else
                    {
                        var eofValue = filteredData.EventTiming.TimingsDetails.FirstOrDefault(p => p.Key == EoF_PICC).Value;
                        if (eofValue != null)
                            eof = eofValue.TimingValue;
                    }

                    // TR0, TR1 and tFSOFF use the same key in both directions.
                    var tr0Value = filteredData.EventTiming.TimingsDetails.FirstOrDefault(p => p.Key == TR0).Value;
                    if (tr0Value != null)
                        tr0 = tr0Value.TimingValue;

                    var tr1Value = filteredData.EventTiming.TimingsDetails.FirstOrDefault(p => p.Key == TR1).Value;
                    if (tr1Value != null)
                        tr1 = tr1Value.TimingValue;

                    var tfsOffValue = filteredData.EventTiming.TimingsDetails.FirstOrDefault(p => p.Key == tFSOFF).Value;
                    if (tfsOffValue != null)
                        tfsoff = tfsOffValue.TimingValue;
                }

                var error = filteredData.GetEventStatusLabel();

                // The status label wins. The error code name is used only when the label is blank
                // and the status is not NO_ERROR.
                if (string.IsNullOrWhiteSpace(error) && filteredData is CEvent &&
                    ((CEvent)filteredData).Status != EErrorCode.NO_ERROR)
                    error = ((CEvent)filteredData).Status.GetErrorName();

                // LookupPosition is taken before WriteDetailsToFile runs, so it marks the start of
                // this event's block.
                eventDetailVM = new EventDetailRowViewModel(_parent)
                {
                    TraceUnit = _parent.TraceUnit,
                    Start = filteredData.EventDate,
                    End = filteredData.EventDateEnd,
                    Title = filteredData.ValueNode.Value,
                    Sender = filteredData.Direction.Name(),
                    DirectionIndex = filteredData.Direction.DirectionIndex(),
                    Protocol = protocol,
                    ProtocolName = filteredData.ProtocolName,
                    NbBytes = filteredData.NBBytes,
                    Error = error,
                    RawBytes = convertedData,
                    Fdt = fdt,
                    BitRate = bitRate,
                    Eof = eof,
                    Egt = egt,
                    SofHigh = sofh,
                    SofLow = sofl,
                    Tr0 = tr0,
                    Tr1 = tr1,
                    TFSOFF = tfsoff,
                    LookupPosition = _fswrite.Position
                };


                // The block for this row ends where the next row's block starts, which is how
                // GetEndReadPosition finds its length.
                WriteDetailsToFile(filteredData, _fswrite);
            }

            if (_parent == null)
                return;

            // For ordinary events the block is already flushed to the file here, so a detail
            // request for the new row can read its bytes.
            _parent.EnqueueRows(eventDetailVM);

            if (_selectedEvent != null)
            {
                SetDetailsForEventAndBrothers(_selectedEvent);
                _selectedEvent = null;
            }
        }

        /// <summary>
        /// Serializes the converted root's children as one list, not the root itself, into a memory
        /// stream and copies it to the end of the file.
        /// </summary>
        private void WriteDetailsToFile(CEventBase highLevelEvent, System.IO.FileStream fs)
        {
            var parent = ConvertNode(highLevelEvent.ValueNode, highLevelEvent.NBBytes);

            var hlEventDetail = parent.Nodes
                .Select(GetDetailNode);

            using (var stream = new MsgPackStream())
            {
                stream.Serialize(hlEventDetail);
                stream.Position = 0;
                stream.CopyTo(fs);
                // Flushing pushes the block out of the write stream's buffer, so the separate read
                // stream and its Length can see it.
                fs.Flush();
            }
        }

        /// <summary>
        /// Copies the tree into serializable form. Nodes is created only when a node has children,
        /// so leaves keep a null Nodes list.
        /// </summary>
        private HighLevelEventDetail GetDetailNode(EventDetailNode node)
        {
            var detail = new HighLevelEventDetail(node.Value, node.NbBytes, node.Error, node.ChildError);

            foreach (var childNode in node.Nodes)
            {
                if (detail.Nodes == null)
                    detail.Nodes = new List<HighLevelEventDetail>();

                detail.Nodes.Add(GetDetailNode(childNode));
            }

            return detail;
        }

        /// <summary>
        /// Converts an event node tree and merges each run of consecutive hex-string children into
        /// one child. For children "01", "02" as hex, then a field, then "03" as hex, the result is
        /// "01 02 " with count 2, the converted field, and "03 " with count 1.
        /// </summary>
        private EventDetailNode ConvertNode(CEventNode baseNode, int eventNbBytes)
        {
            // The node's StatusDescription is used when it has a status; otherwise the error is
            // empty.
            var error = string.Empty;

            if (baseNode.EventNodeStatus != null)
                error = baseNode.EventNodeStatus.StatusDescription;

            var parent = new EventDetailNode(baseNode.Value, 
                baseNode.ShortValue, 
                baseNode.EventNodeType.EventNodeType, 
                eventNbBytes, 
                error);

            var hexaValues = string.Empty;
            CEventNode previousHexa = null;
            var nbHexa = 0;

            foreach (var child in baseNode.Nodes)
            {
                if (child.EventNodeType.EventNodeType == EventDetailNode.HEXA_STRING)
                {
                    if (previousHexa == null)
                        previousHexa = child;

                    hexaValues += child.Value + " ";
                    nbHexa++;
                    continue;
                }

                if (previousHexa != null)
                {
                    // The merged node uses the run's first child's type, the run length as its
                    // byte count, and no error.
                    var node = new EventDetailNode(hexaValues, hexaValues, previousHexa.EventNodeType.EventNodeType, nbHexa, string.Empty);
                    parent.AddChild(node);
                    hexaValues = string.Empty;
                    previousHexa = null;
                    nbHexa = 0;
                }

                // Other children are converted recursively with their own NBBytes rather than the
                // event's.
                parent.AddChild(ConvertNode(child, child.NBBytes));
            }

            // Closes a hex run that reaches the last child.
            if (previousHexa != null)
            {
                var node = new EventDetailNode(hexaValues, hexaValues, previousHexa.EventNodeType.EventNodeType, nbHexa, string.Empty);
                parent.AddChild(node);
            }

            return parent;
        }

        /// <summary>
        /// End of a row's block: the next row's LookupPosition, or the file length for the last
        /// row. DetailRows must stay in the order the blocks were written.
        /// </summary>
        private long GetEndReadPosition(EventDetailRowViewModel item, System.IO.FileStream fs)
        {
            var ind = _parent.DetailRows.IndexOf(item);

            if (ind == _parent.DetailRows.Count - 1)
                return fs.Length;
            return _parent.DetailRows[ind + 1].LookupPosition;
        }

        /// <summary>
        /// Uses a GUID name in the temp folder. The empty file is created and closed at once, so
        /// the two streams can open it with their own sharing rules.
        /// </summary>
        private string CreateDetailFile()
        {
            var filename = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString());
            System.IO.File.Create(filename, DefaultBufferSize).Dispose();
            return filename;
        }

        /// <summary>
        /// Any thread may call this; it only queues the event and makes sure one worker is draining
        /// the queue.
        /// </summary>
        public void StoreData(CEventBase eventBase)
        {
            _incomingEventsqueue.Enqueue(eventBase);

            // Only the caller that switches the flag from 0 to 1 starts a worker. This means one
            // thread at a time writes to _fswrite, and LookupPosition values rise in write order.
            if (Interlocked.CompareExchange(ref _isWriting, 1, 0) != 0)
                return;

            ThreadPool.QueueUserWorkItem(w => TreatIncomingEventsQueue());
        }

        /// <summary>
        /// Drains the queue until it is empty or the end-of-decoding marker has been written as a
        /// row, then clears the flag.
        /// </summary>
        private void TreatIncomingEventsQueue()
        {
            var last = false;

            try
            {
                while (!last)
                {
                    CEventBase eventToTreat;

                    if (!_incomingEventsqueue.TryDequeue(out eventToTreat))
                        break;

                    // The end-of-decoding marker is recognized by its DecoderName.
                    if (eventToTreat.DecoderName == ViewerStringResources.EndOfDecoding)
                    {
                        WriteHighLevelDetailsToFile(eventToTreat, isLast: true);
                        last = true;
                    }
                    else
                        WriteHighLevelDetailsToFile(eventToTreat);
                }
            }
            catch (Exception ex)
            {
                // An error is traced and ends the loop. Events still queued wait for the finally
                // block to start a new worker.
                ex.TraceError();
            }
            finally
            {
                Interlocked.Exchange(ref _isWriting, 0);
                // An event stored after the last dequeue but before the reset found the flag set.
                if (!_incomingEventsqueue.IsEmpty && Interlocked.CompareExchange(ref _isWriting, 1, 0) == 0)
                    ThreadPool.QueueUserWorkItem(w => TreatIncomingEventsQueue());
            }
        }

        /// <summary>
        /// Queues a request to load the nodes of a row and its brothers and, if no loader is
        /// running, starts one. isPopUp sends the result to a pop-up instead of the parent's
        /// DetailData.
        /// </summary>
        public void SetDetailsForEventAndBrothers(EventDetailRowViewModel element, bool isPopUp = false)
        {
            using (_requestLock.Get())
            {
                _requestedElements.Add(new Tuple<EventDetailRowViewModel, bool>(element, isPopUp));
            }

            
            // Requests are only added here while a task is running; a new task starts only when
            // none exists or the last one has finished. Checked under the lock, where the task
            // also stops, so two tasks never share the read stream.
            using (_requestLock.Get())
            if (_getElementsTask == null || _getElementsTask.IsCompleted)
            {
                _getElementsTask = new Task(() =>
                {
                    while (_requestedElements.Count > 0)
                    {
                        // Requests are handled oldest first. Each stays in the list until it is
                        // finished, which the count check below relies on.
                        var eventToTreat = _requestedElements.FirstOrDefault();

                        var eventToManage = eventToTreat.Item1;
                        // The row is loaded together with its brothers, but only rows whose Nodes
                        // list is still null are read from the file.
                        var eventList = _parent.GetBrothersForEvent(eventToManage);

                        var whereNulls = eventList.Where(d => d.Nodes == null).ToList();

                        if (whereNulls.Any())
                        {
                            foreach (var item in whereNulls)
                            {
                                if (item.Nodes == null)
                                {
                                    var start = item.LookupPosition;
                                    var end = GetEndReadPosition(item, _fsread);
                                    var length = (int)(end - start);

                                    // Reads the row's whole block from its LookupPosition into a
                                    // buffer and deserializes it back into the list of detail
                                    // nodes.
                                    var buffer = new byte[length];
                                    _fsread.Position = start;
                                    _fsread.Read(buffer, 0, length);
                                    using (var reader = new MsgPackStream(buffer))
                                    {
                                        item.Nodes = reader.Deserialize<List<HighLevelEventDetail>>();
                                    }
                                }
                            }
                        }

                        // Pop-up requests send the brothers in a DetailViewRequestedMessage on the
                        // UI thread through CrossThreadUtility.
                        if (eventToTreat.Item2)
                        {
                            CrossThreadUtility.InvokeAction(() =>
                                Messenger.Default.Send(new DetailViewRequestedMessage(eventList, "DetailViewRequested")));
                        }
                        else if (_requestedElements.Where(d => d.Item2 == false).ToList().Count == 1)
                        {
                            // Reached only when this is the single non-pop-up request left. With
                            // requests A, B and C queued, A sees 3 and B sees 2, so they only load
                            // nodes; C sees 1 and sets DetailData, so only the newest selection is
                            // shown.
                            CrossThreadUtility.InvokeAction(() => _parent.DetailData = new DetailViewModel(eventList));
                        }

                        using (_requestLock.Get())
                        {
                            _requestedElements.Remove(eventToTreat);
                            // Stops under the lock, so a request added after this starts a new task.
                            if (_requestedElements.Count == 0)
                            {
                                _getElementsTask = null;
                                return;
                            }
                        }
                    }
                });

                _getElementsTask.Start();
            }
        }

        /// <summary>
        /// Guards _requestedElements and _getElementsTask.
        /// </summary>
        private readonly MpLockHelper _requestLock = new MpLockHelper();
        /// <summary>
        /// Pending requests, each a row and whether its result goes to a pop-up.
        /// </summary>
        private readonly List<Tuple<EventDetailRowViewModel, bool>> _requestedElements = new List<Tuple<EventDetailRowViewModel, bool>>();

        /// <summary>
        /// Loads the nodes of a row and its brothers on the caller's thread, using the same block
        /// reads as the background loader. It only fills Nodes and shows nothing; a null row does
        /// nothing.
        /// </summary>
        public void SetDetailsNodes(EventDetailRowViewModel element)
        {
            if (element == null)
                return;

            var eventList = _parent.GetBrothersForEvent(element);

            var whereNulls = eventList.Where(d => d.Nodes == null).ToList();


            if (whereNulls.Any())
            {
                foreach (var item in whereNulls)
                {
                    if (item.Nodes == null)
                    {
                        var start = item.LookupPosition;
                        var end = GetEndReadPosition(item, _fsread);
                        var length = (int)(end - start);

                        var buffer = new byte[length];
                        _fsread.Position = start;
                        _fsread.Read(buffer, 0, length);
                        using (var reader = new MsgPackStream(buffer))
                        {
                            item.Nodes = reader.Deserialize<List<HighLevelEventDetail>>();
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Closes the read stream, then the write stream, whose DeleteOnClose option removes the
        /// temp file.
        /// </summary>
        public void Dispose()
        {
            _fsread.Dispose();
            _fswrite.Dispose();
        }
    }
}
