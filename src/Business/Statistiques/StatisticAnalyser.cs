/*
 * Turns decoded protocol events into timing and error statistics. ProcessDataBlock walks the
 * events of a block. For each event it records a per-event row with its FDT, EGT, SoF, EoF, TR0,
 * TR1, tFSOFF and performance timings, and gathers the error statuses of the event's node tree
 * into ProtocolErrors. It then folds the timings into one aggregate row per event type and sender.
 * CalculStatistic refreshes the minimum, maximum, mean, median, variance and standard deviation of
 * every aggregate row. The per-event rows, the aggregate rows and ProtocolErrors grow across calls
 * and this class never clears them, so blocks are fed in order. FilterEventDate reuses the
 * per-event rows to build a separate set of aggregates for a time window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DecodeUtils.Common;
using DecodeUtils.Enums;
using DecodeUtils.Events;
using DecodersHandler;
using SymeRex.Model.Statistiques;
using SymeRex.ViewModel.Statistiques;
using WPFControls.Collection;

namespace SymeRex.Business.Statistiques
{
    /// <summary>
    /// Results are not returned by ProcessDataBlock. After feeding blocks, callers read
    /// StatisticRowViewModels, EventStatisticRowViewModels and ProtocolErrors.
    /// </summary>
    public class StatisticAnalyser
    {
        /// <summary>
        /// Keys looked up in an event's TimingsDetails. The EGT constants are matched as prefixes,
        /// so any key beginning with one of them counts. The others must match a key exactly.
        /// </summary>
        private const string FDT_PCD_PICC = "FDT PCD to PICC";
        private const string FDT_PICC_PCD = "FDT PICC to PCD";
        private const string EGT_PCD = "EGT PCD";
        private const string EGT_PICC = "EGT PICC";
        private const string EGT_POLL = "EGT POLL";
        private const string EGT_LISTEN = "EGT LISTEN";
        private const string EGT_EOF = "EGT before EOF";
        private const string SoF_CarrierLow_PCD = "SoF carrier low PCD";
        private const string SoF_CarrierLow_PICC = "SoF carrier low PICC";
        private const string SoF_CarrierHigh_PCD = "SoF carrier high PCD";
        private const string SoF_CarrierHigh_PICC = "SoF carrier high PICC";
        private const string EoF_PCD = "EoF PCD";
        private const string EoF_PICC = "EoF PICC";
        private const string TR0 = "TR0";
        private const string TR1 = "TR1";
        private const string tFSOFF = "tFSOFF";
        private const string Card_Perf_Measurement = "Card performance measurement";
        private const string Terminal_Perf_Measurement = "Terminal performance measurement";

        /// <summary>
        /// Aggregate rows, one per distinct pair of Event and Sender. Each holds the raw value
        /// lists that CalculStatistic summarises.
        /// </summary>
        private ObservableCollectionExtended<StatisticRowViewModel> _statisticRowViewModels;
        /// <summary>
        /// One row per processed event, in arrival order. It is created on first use in
        /// ProcessDataBlock and never emptied here, so FilterEventDate can rebuild aggregates from
        /// it at any time.
        /// </summary>
        private ObservableCollectionExtended<EventStatisticRowViewModel> _eventStatisticRowViewModels;

        /// <summary>
        /// Error tally shared by every block: the error types, their occurrences, and the counts of
        /// total and invalid frames.
        /// </summary>
        public ErrorsRepository ProtocolErrors { get; private set; }

        public ObservableCollectionExtended<StatisticRowViewModel> StatisticRowViewModels
        {
            get { return _statisticRowViewModels; }
            set { _statisticRowViewModels = value; }
        }

        public ObservableCollectionExtended<EventStatisticRowViewModel> EventStatisticRowViewModels
        {
            get { return _eventStatisticRowViewModels; }
            set { _eventStatisticRowViewModels = value; }
        }

        /// <summary>
        /// Decoder sender of the most recent card-side event; each later card event overwrites it.
        /// </summary>
        public string CardSender { get; set; }

        /// <summary>
        /// Decoder sender of the most recent reader-side event; each later reader event overwrites
        /// it.
        /// </summary>
        public string ReaderSender { get; set; }

        /// <summary>
        /// The per-event collection is left null here and is only created once the first event is
        /// kept.
        /// </summary>
        public StatisticAnalyser()
        {
            ProtocolErrors = new ErrorsRepository();
            _statisticRowViewModels = new ObservableCollectionExtended<StatisticRowViewModel>();
        }

        /// <summary>
        /// Null events and events flagged as not displayed are skipped. After the loop, statistics
        /// are recalculated for all aggregate rows, not only the ones this block touched.
        /// </summary>
        public void ProcessDataBlock(CEventBlock ceventBlock)
        {
            foreach (CEventBase ce in ceventBlock.EventList)
            {
                if (ce != null && !ce.EventShouldNotBeDisplayed)
                {
                    // An event is kept when its direction maps to a non-empty sender, or when it
                    // maps to no technology. It is skipped only when it has a technology but no
                    // sender.
                    string sender = SenderToTechnology.GetSender(ce.Direction);
                    string technology = SenderToTechnology.GetTechnology(ce.Direction);
                    if (!string.IsNullOrEmpty(sender) || string.IsNullOrEmpty(technology))
                    {
                        string EGT;
                        string EGTEnd;
                        // Card events take their EGT from keys beginning with "EGT PICC" or "EGT
                        // LISTEN", and reader events from "EGT PCD" or "EGT POLL". Keys beginning
                        // with "EGT before EOF" count for both.
                        if (ce.IsCard())
                        {
                            CardSender = SenderToTechnology.GetDecoderSender(ce.Direction);
                            EGT = EGT_PICC;
                            EGTEnd = EGT_LISTEN;
                        }
                        else
                        {
                            ReaderSender = SenderToTechnology.GetDecoderSender(ce.Direction);
                            EGT = EGT_PCD;
                            EGTEnd = EGT_POLL;
                        }
                        var eventStatisticRowViewModel = new EventStatisticRowViewModel();
                        eventStatisticRowViewModel.Event = ce.EventType.EventType;
                        eventStatisticRowViewModel.Sender = sender;
                        // Without EventTiming, FDT, EGT and the other timings stay unset. Such an
                        // event raises the row's Count but adds to none of its value lists.
                        if (ce.EventTiming != null)
                        {
                            // An ISO7816_4 event is timed by the ISO7816_3 decoder. The
                            // conditional also assigns the ISO7816_3 label back to ce.DecoderName,
                            // so the event itself changes, and any EventError built below records
                            // the ISO7816_3 label.
                            var decoderLabel = ce.DecoderName == CProtocolLabel.Name(EProtocol.ISO7816_4) ? ce.DecoderName = CProtocolLabel.Name(EProtocol.ISO7816_3) : ce.DecoderName;
                            // The decoder found by label supplies the FDT as a nullable value. A
                            // null result is not added to the row's FDT list.
                            eventStatisticRowViewModel.FDT = CDecodersManager.DecodersManager[decoderLabel].GetFdtTiming(ce);
                            eventStatisticRowViewModel.EGT = new List<double>();
                            // An event may yield several EGT values, one per matching key. For the
                            // single-valued timings, a later matching key overwrites an earlier
                            // one. The card and terminal performance keys both feed Performance,
                            // so if both are present the one met last wins.
                            foreach (var pair in ce.EventTiming.TimingsDetails)
                            {
                                if (pair.Key.StartsWith(EGT) || pair.Key.StartsWith(EGTEnd) || pair.Key.StartsWith(EGT_EOF))
                                {
                                    eventStatisticRowViewModel.EGT.Add(pair.Value.TimingValue);
                                }
                                else if (pair.Key == SoF_CarrierLow_PCD || pair.Key == SoF_CarrierLow_PICC)
                                {
                                    eventStatisticRowViewModel.SoFLOW = pair.Value.TimingValue;
                                }
                                else if (pair.Key == SoF_CarrierHigh_PCD || pair.Key == SoF_CarrierHigh_PICC)
                                {
                                    eventStatisticRowViewModel.SoFHIGH = pair.Value.TimingValue;
                                }
                                else if (pair.Key == EoF_PCD || pair.Key == EoF_PICC)
                                {
                                    eventStatisticRowViewModel.Eof = pair.Value.TimingValue;
                                }
                                else if (pair.Key == TR0)
                                {
                                    eventStatisticRowViewModel.TR0 = pair.Value.TimingValue;
                                }
                                else if (pair.Key == TR1)
                                {
                                    eventStatisticRowViewModel.TR1 = pair.Value.TimingValue;
                                }
                                else if (pair.Key == tFSOFF)
                                {
                                    eventStatisticRowViewModel.tFSOFF = pair.Value.TimingValue;
                                }
                                else if (pair.Key == Card_Perf_Measurement)
                                {
                                    eventStatisticRowViewModel.Performance = pair.Value.TimingValue;
                                }
                                else if (pair.Key == Terminal_Perf_Measurement)
                                {
                                    eventStatisticRowViewModel.Performance = pair.Value.TimingValue;
                                }
                            }
                        }
                        // Start and End are the bounds that FilterEventDate compares with its
                        // window.
                        eventStatisticRowViewModel.Start = ce.EventDate;
                        eventStatisticRowViewModel.End = ce.EventDateEnd;
                        eventStatisticRowViewModel.DirectionIndex = CSenderLabel.DirectionIndex(ce.Direction);
                        if (_eventStatisticRowViewModels == null)
                        {
                            _eventStatisticRowViewModels = new ObservableCollectionExtended<EventStatisticRowViewModel>();
                        }
                        // Every kept event is stored, including those without timings, so
                        // FilterEventDate counts them as well.
                        _eventStatisticRowViewModels.Add(eventStatisticRowViewModel);

                        //teste le type d'erreur
                        var errorList = new Dictionary<string, string>();
                        // Walks the event's node tree and gathers each distinct error name with
                        // the description of its first occurrence.
                        if (ce.ValueNode != null)
                            GetNodeData(ce.ValueNode, ref errorList);
                        if (errorList.Count > 0)
                        {
                            // Each error name is attached to the ErrorType whose Key equals it, or
                            // to a new ErrorType made for it.
                            foreach (var eventError in errorList.Keys)
                            {
                                var errorFound = false;
                                foreach (var error in ProtocolErrors.Errors)
                                {
                                    if (eventError != error.Key) continue;

                                    String description;
                                    errorList.TryGetValue(eventError, out description);
                                    // ErrorValue numbers the occurrences within this error type:
                                    // with two already recorded, the new one gets 3.
                                    error.ErrorsNr.Add(new EventError()
                                    {
                                        ErrorValue = error.ErrorsNr.Count() + 1,
                                        ErrorEventDate = ce.EventDate,
                                        ErrorEventDuration = ce.Duration,
                                        DecoderName = ce.DecoderName,
                                        ErrorDescription = description,
                                        ErrorType = error.Key,
                                        EventType = ce.EventType,
                                        Sender = sender,
                                        IsCard = ce.IsCard(),
                                        DirectionIndex = CSenderLabel.DirectionIndex(ce.Direction)
                                    });
                                    errorFound = true;
                                    break;
                                }
                                if (errorFound) continue;
                                // This is the first occurrence of the name. It starts a new type
                                // with ErrorValue 1 and is appended to ProtocolErrors.Errors, so
                                // the next event with the same name takes the branch above.
                                var errorType = new ErrorType(eventError);
                                errorType.TotalNr += 1;
                                String errorDescription;
                                errorList.TryGetValue(eventError, out errorDescription);
                                errorType.ErrorsNr.Add(new EventError()
                                {
                                    ErrorValue = 1,
                                    ErrorEventDate = ce.EventDate,
                                    ErrorEventDuration = ce.Duration,
                                    DecoderName = ce.DecoderName,
                                    ErrorDescription = errorDescription,
                                    ErrorType = errorType.Key,
                                    EventType = ce.EventType,
                                    Sender = sender,
                                    IsCard = ce.IsCard(),
                                    DirectionIndex = CSenderLabel.DirectionIndex(ce.Direction)
                                });

                                ProtocolErrors.Errors.Add(errorType);
                            }
                            // InvalidFrames rises once per event with errors, however many
                            // distinct errors that event has. An event with three error names adds
                            // three EventErrors but only one invalid frame.
                            ProtocolErrors.InvalidFrames += 1;
                        }

                        // TotalFrames counts every kept event, whether or not it has errors.
                        ProtocolErrors.TotalFrames += 1;

                        if (_statisticRowViewModels == null)
                        {
                            _statisticRowViewModels = new ObservableCollectionExtended<StatisticRowViewModel>();
                        }
                        // The aggregate key is the pair of event type and sender, so the same
                        // event type from two senders gives two rows.
                        var row = _statisticRowViewModels.FirstOrDefault(s => s.Event == eventStatisticRowViewModel.Event && s.Sender == eventStatisticRowViewModel.Sender);

                        // nrError counts, across all error types, the EventErrors whose event type
                        // matches this event, whatever their sender. TotalFrames was raised just
                        // above, so the sum is taken for every event. Example: two error types
                        // holding 2 and 1 such occurrences give 3.
                        var nrError = 0;
                        if (ProtocolErrors.TotalFrames > 0)
                        {
                            nrError = nrError + ProtocolErrors.Errors.Sum(error => error.ErrorsNr.Count(eventError => eventError.EventType != null && eventError.EventType.EventType == eventStatisticRowViewModel.Event));
                        }
                        if (row == null)
                        {
                            // A new row starts with Count 0 and empty lists, so the update below
                            // serves new and existing rows alike.
                            var statisticRowViewModel = new StatisticRowViewModel();
                            statisticRowViewModel.Event = eventStatisticRowViewModel.Event;
                            statisticRowViewModel.Count = 0;
                            statisticRowViewModel.Sender = eventStatisticRowViewModel.Sender;
                            statisticRowViewModel.DirectionIndex = eventStatisticRowViewModel.DirectionIndex;
                            statisticRowViewModel.FDTList = new List<double>();
                            statisticRowViewModel.SoFLOWlist = new List<double>();
                            statisticRowViewModel.SoFHIGHlist = new List<double>();
                            statisticRowViewModel.Eoflist = new List<double>();
                            statisticRowViewModel.TR0list = new List<double>();
                            statisticRowViewModel.TR1list = new List<double>();
                            statisticRowViewModel.tFSOFFlist = new List<double>();
                            statisticRowViewModel.Performancelist = new List<double>();
                            statisticRowViewModel.ErrorCount = nrError;
                            statisticRowViewModel.EGTlist = new List<double>();
                            _statisticRowViewModels.Add(statisticRowViewModel);
                            row = statisticRowViewModel;
                        }
                        // Each nullable timing is appended only when present. The lists can
                        // therefore differ in length from Count and from one another.
                        row.Count += 1;
                        if (eventStatisticRowViewModel.FDT != null)
                        {
                            row.FDTList.Add((double) eventStatisticRowViewModel.FDT);
                        }
                        if (eventStatisticRowViewModel.EGT != null)
                        {
                            // AddRange keeps every EGT value of the event, so EGTlist can hold
                            // several entries per event.
                            row.EGTlist.AddRange(eventStatisticRowViewModel.EGT); 
                        }
                        if (eventStatisticRowViewModel.SoFLOW != null)
                        {
                            row.SoFLOWlist.Add((double) eventStatisticRowViewModel.SoFLOW);
                        }
                        if (eventStatisticRowViewModel.SoFHIGH != null)
                        {
                            row.SoFHIGHlist.Add((double) eventStatisticRowViewModel.SoFHIGH);
                        }
                        if (eventStatisticRowViewModel.Eof != null)
                        {
                            row.Eoflist.Add((double) eventStatisticRowViewModel.Eof);
                        }
                        if (eventStatisticRowViewModel.TR0 != null)
                        {
                            row.TR0list.Add((double) eventStatisticRowViewModel.TR0);
                        }
                        if (eventStatisticRowViewModel.TR1 != null)
                        {
                            row.TR1list.Add((double) eventStatisticRowViewModel.TR1);
                        }
                        if (eventStatisticRowViewModel.tFSOFF != null)
                        {
                            row.tFSOFFlist.Add((double) eventStatisticRowViewModel.tFSOFF);
                        }
                        if (eventStatisticRowViewModel.Performance != null)
                        {
                            row.Performancelist.Add((double) eventStatisticRowViewModel.Performance);
                        }
                        // ErrorCount is replaced, not added to, because nrError is already the
                        // running total for this event type.
                        row.ErrorCount = nrError;
                    }
                    
                }
            }

            // Summaries are recomputed once per block, after all of its events have been folded
            // in.
            CalculStatistic();
        }

        /// <summary>
        /// Recomputes the summaries of each aggregate row from its value lists. Empty lists are
        /// skipped, so their summaries are left untouched. For FDT the average stays unrounded and
        /// the standard deviation is a plain square root. The other timings round the average,
        /// variance and standard deviation to three decimals.
        /// </summary>
        private void CalculStatistic()
        {
            if (_statisticRowViewModels != null)
                foreach (var statistic in _statisticRowViewModels)
                {
                    if (statistic.FDTList.Count > 0)
                    {
                        statistic.FDTMax = statistic.FDTList.Max();
                        statistic.FDTMin = statistic.FDTList.Min();
                        statistic.FDTAverage = statistic.FDTList.Average();
                        statistic.FDTMedian = GetMedian(statistic.FDTList);
                        // The variance uses the average just computed. For the other timings, that
                        // average has already been rounded to three decimals.
                        statistic.FDTVariance = GetVariance(statistic.FDTList, (double)statistic.FDTAverage);
                        statistic.FDTEcartType = Math.Sqrt((double)statistic.FDTVariance);
                    }

                    if (statistic.EGTlist != null && statistic.EGTlist.Count > 0)
                    {
                        statistic.EGTMax = statistic.EGTlist.Max();
                        statistic.EGTMin = statistic.EGTlist.Min();
                        // Example: EGT values 1, 2, 3, 4 give average 2.5 and median 2.5. The
                        // variance is (2.25+0.25+0.25+2.25)/4 = 1.25 and the standard deviation is
                        // 1.118.
                        statistic.EGTAverage = Math.Round(statistic.EGTlist.Average(), 3);
                        statistic.EGTMedian = GetMedian(statistic.EGTlist);
                        statistic.EGTVariance = GetVariance(statistic.EGTlist, (double)statistic.EGTAverage);
                        statistic.EGTEcartType = GetEcartType((double)statistic.EGTVariance);
                    }

                    if (statistic.SoFLOWlist.Count > 0)
                    {
                        statistic.SoFLOWMax = statistic.SoFLOWlist.Max();
                        statistic.SoFLOWMin = statistic.SoFLOWlist.Min();
                        statistic.SoFLOWAverage = Math.Round(statistic.SoFLOWlist.Average(), 3);
                        statistic.SoFLOWMedian = GetMedian(statistic.SoFLOWlist);
                        statistic.SoFLOWVariance = GetVariance(statistic.SoFLOWlist, (double)statistic.SoFLOWAverage);
                        statistic.SoFLOWEcartType = GetEcartType((double)statistic.SoFLOWVariance);
                    }

                    if (statistic.SoFHIGHlist.Count > 0)
                    {
                        statistic.SoFHIGHMax = statistic.SoFHIGHlist.Max();
                        statistic.SoFHIGHMin = statistic.SoFHIGHlist.Min();
                        statistic.SoFHIGHAverage = Math.Round(statistic.SoFHIGHlist.Average(), 3);
                        statistic.SoFHIGHMedian = GetMedian(statistic.SoFHIGHlist);
                        statistic.SoFHIGHVariance = GetVariance(statistic.SoFHIGHlist, (double)statistic.SoFHIGHAverage);
                        statistic.SoFHIGHEcartType = GetEcartType((double)statistic.SoFHIGHVariance);
                    }

                    if (statistic.Eoflist.Count > 0)
                    {
                        statistic.EofMax = statistic.Eoflist.Max();
                        statistic.EofMin = statistic.Eoflist.Min();
                        statistic.EofAverage = Math.Round(statistic.Eoflist.Average(), 3);
                        statistic.EofMedian = GetMedian(statistic.Eoflist);
                        statistic.EofVariance = GetVariance(statistic.Eoflist, (double)statistic.EofAverage);
                        statistic.EofEcartType = GetEcartType((double)statistic.EofVariance);
                    }

                    if (statistic.TR0list.Count > 0)
                    {
                        statistic.TR0Max = statistic.TR0list.Max();
                        statistic.TR0Min = statistic.TR0list.Min();
                        statistic.TR0Average = Math.Round(statistic.TR0list.Average(), 3);
                        statistic.TR0Median = GetMedian(statistic.TR0list);
                        statistic.TR0Variance = GetVariance(statistic.TR0list, (double)statistic.TR0Average);
                        statistic.TR0EcartType = GetEcartType((double)statistic.TR0Variance);
                    }

                    if (statistic.TR1list.Count > 0)
                    {
                        statistic.TR1Max = statistic.TR1list.Max();
                        statistic.TR1Min = statistic.TR1list.Min();
                        statistic.TR1Average = Math.Round(statistic.TR1list.Average(), 3);
                        statistic.TR1Median = GetMedian(statistic.TR1list);
                        statistic.TR1Variance = GetVariance(statistic.TR1list, (double)statistic.TR1Average);
                        statistic.TR1EcartType = GetEcartType((double)statistic.TR1Variance);
                    }

                    if (statistic.tFSOFFlist.Count > 0)
                    {
                        statistic.tFSOFFMax = statistic.tFSOFFlist.Max();
                        statistic.tFSOFFMin = statistic.tFSOFFlist.Min();
                        statistic.tFSOFFAverage = Math.Round(statistic.tFSOFFlist.Average(), 3);
                        statistic.tFSOFFMedian = GetMedian(statistic.tFSOFFlist);
                        statistic.tFSOFFVariance = GetVariance(statistic.tFSOFFlist, (double)statistic.tFSOFFAverage);
                        statistic.tFSOFFEcartType = GetEcartType((double)statistic.tFSOFFVariance);
                    }

                    if (statistic.Performancelist.Count > 0)
                    {
                        statistic.PerformanceMax = statistic.Performancelist.Max();
                        statistic.PerformanceMin = statistic.Performancelist.Min();
                        statistic.PerformanceAverage = Math.Round(statistic.Performancelist.Average(), 3);
                        statistic.PerformanceMedian = GetMedian(statistic.Performancelist);
                        statistic.PerformanceVariance = GetVariance(statistic.Performancelist, (double)statistic.PerformanceAverage);
                        statistic.PerformanceEcartType = GetEcartType((double)statistic.PerformanceVariance);
                    }
                }
        }

        /// <summary>
        /// Rebuilds the aggregated rows from the per-event rows kept by ProcessDataBlock, using
        /// only the events that lie wholly inside [startDate, endDate]. An event that starts before
        /// the window or ends after it is left out, even if it partly overlaps. The per-event rows
        /// and ProtocolErrors are not changed, so the filter can be applied again with a different
        /// window. The filtered rows are returned; StatisticRowViewModels keeps the whole-trace rows,
        /// which later blocks go on filling. With no event processed yet, the whole rows are returned.
        /// </summary>
        public ObservableCollectionExtended<StatisticRowViewModel> FilterEventDate(double startDate, double endDate)
        {
            // wholeRows holds the whole-trace aggregates aside while the field is reused for the
            // window.
            var wholeRows = _statisticRowViewModels;
            if (_eventStatisticRowViewModels != null)
            {
                // The filtered rows are built in a new collection, and the whole rows are put back
                // below once they are computed.
                _statisticRowViewModels = new ObservableCollectionExtended<StatisticRowViewModel>();
                foreach (var eventStatisticRowViewModel in _eventStatisticRowViewModels)
                {
                    // Both bounds are inclusive. With window [10, 20], an event from 10 to 20 is
                    // kept, while one from 9.5 to 15 or from 15 to 20.5 is dropped.
                    if (eventStatisticRowViewModel.Start < startDate || eventStatisticRowViewModel.End > endDate) continue;
                    var row = _statisticRowViewModels.FirstOrDefault(s => s.Event == eventStatisticRowViewModel.Event && s.Sender == eventStatisticRowViewModel.Sender);

                    // ErrorCount comes from ProtocolErrors, which covers the whole trace. It
                    // counts errors of this event type inside and outside the window alike.
                    var nrError = 0;
                    if (ProtocolErrors.TotalFrames > 0)
                    {
                        nrError = nrError + ProtocolErrors.Errors.Sum(error => error.ErrorsNr.Count(eventError => eventError.EventType != null && eventError.EventType.EventType == eventStatisticRowViewModel.Event));
                    }
                    if (row == null)
                    {
                        var statisticRowViewModel = new StatisticRowViewModel();
                        statisticRowViewModel.Event = eventStatisticRowViewModel.Event;
                        statisticRowViewModel.Count = 0;
                        statisticRowViewModel.Sender = eventStatisticRowViewModel.Sender;
                        statisticRowViewModel.DirectionIndex = eventStatisticRowViewModel.DirectionIndex;
                        statisticRowViewModel.FDTList = new List<double>();
                        statisticRowViewModel.SoFLOWlist = new List<double>();
                        statisticRowViewModel.SoFHIGHlist = new List<double>();
                        statisticRowViewModel.Eoflist = new List<double>();
                        statisticRowViewModel.TR0list = new List<double>();
                        statisticRowViewModel.TR1list = new List<double>();
                        statisticRowViewModel.tFSOFFlist = new List<double>();
                        statisticRowViewModel.Performancelist = new List<double>();
                        statisticRowViewModel.ErrorCount = nrError;
                        statisticRowViewModel.EGTlist = new List<double>();
                        _statisticRowViewModels.Add(statisticRowViewModel);
                        row = statisticRowViewModel;
                    }
                    // The rest of the loop repeats the aggregation in ProcessDataBlock. The two
                    // must change together to keep filtered and whole-trace rows consistent.
                    row.Count += 1;
                    if (eventStatisticRowViewModel.FDT != null)
                    {
                        row.FDTList.Add((double)eventStatisticRowViewModel.FDT);
                    }
                    if (eventStatisticRowViewModel.EGT != null)
                    {
                        row.EGTlist.AddRange(eventStatisticRowViewModel.EGT);
                    }
                    if (eventStatisticRowViewModel.SoFLOW != null)
                    {
                        row.SoFLOWlist.Add((double)eventStatisticRowViewModel.SoFLOW);
                    }
                    if (eventStatisticRowViewModel.SoFHIGH != null)
                    {
                        row.SoFHIGHlist.Add((double)eventStatisticRowViewModel.SoFHIGH);
                    }
                    if (eventStatisticRowViewModel.Eof != null)
                    {
                        row.Eoflist.Add((double)eventStatisticRowViewModel.Eof);
                    }
                    if (eventStatisticRowViewModel.TR0 != null)
                    {
                        row.TR0list.Add((double)eventStatisticRowViewModel.TR0);
                    }
                    if (eventStatisticRowViewModel.TR1 != null)
                    {
                        row.TR1list.Add((double)eventStatisticRowViewModel.TR1);
                    }
                    if (eventStatisticRowViewModel.tFSOFF != null)
                    {
                        row.tFSOFFlist.Add((double)eventStatisticRowViewModel.tFSOFF);
                    }
                    if (eventStatisticRowViewModel.Performance != null)
                    {
                        row.Performancelist.Add((double)eventStatisticRowViewModel.Performance);
                    }
                    row.ErrorCount = nrError;
                }
                // CalculStatistic works on the field, which now holds the filtered rows, so the
                // whole-trace rows keep their summaries.
                CalculStatistic();
            }
            var filteredRows = _statisticRowViewModels;
            _statisticRowViewModels = wholeRows;
            return filteredRows;
        }

        /// <summary>
        /// Returns the middle value of the sorted values, or the mean of the two middle values for
        /// an even count; OrderBy leaves the input list in its order. Example: 4, 1, 3, 2 sorts to
        /// 1, 2, 3, 4 with mid 2, and indices 1 and 2 give 2.5. For 5, 1, 3, mid is 1 and the
        /// result is 3. An empty list takes the even branch and Average throws, so callers pass
        /// only non-empty lists.
        /// </summary>
        private double GetMedian(List<double> sourceNumbers)
        {
            var nrCount = sourceNumbers.Count;
            // LINQ to sort the numbers and then skip to the middle value.
            // For an even number of numbers we'll need to get the average
            // of the two middle values, otherwise we can just return the 
            // middle value.
            var mid = nrCount / 2;
            return nrCount % 2 == 0 ? sourceNumbers.OrderBy(v => v).Where((v, i) => i == mid || i == mid - 1).Average() : sourceNumbers.OrderBy(v => v).Where((v, i) => i == mid).FirstOrDefault();
        }
        
        /// <summary>
        /// Population variance: the mean of the squared deviations from the given average, dividing
        /// by the count rather than by count minus one, rounded to three decimals. An empty list
        /// makes Average throw.
        /// </summary>
        private double GetVariance(List<double> sourceNumbers, double average)
        {
            var variance = sourceNumbers.Average(sourceNumber => Math.Pow((sourceNumber - average), 2));
            return Math.Round(variance, 3);
        }

        /// <summary>
        /// The standard deviation is the square root of the variance, rounded to three decimals; a
        /// variance of 2 gives 1.414.
        /// </summary>
        private double GetEcartType(double variance)
        {
            var etype = Math.Sqrt(variance);
            return Math.Round(etype, 3);
        }
      
        /// <summary>
        /// Get all event errors of the node tree in a list.
        /// </summary>
        private void GetNodeData(CEventNode node, ref Dictionary<string, string> errorList)
        {
            // A node without a status name adds nothing itself, but its children are still
            // searched.
            if (node.EventNodeStatus != null && !string.IsNullOrEmpty(node.EventNodeStatus.StatusName))
            {
                //Filter the var name              
                var sName = node.EventNodeStatus.StatusName.Replace('_', ' ').ToLower();

                // The description is the node's short value, a period and a space, and then the
                // status description.
                var description =  string.Format("{0}. {1}", node.ShortValue, node.EventNodeStatus.StatusDescription);

                //remove "_error"
                if (sName.LastIndexOf(' ') > 0 && sName.Substring(sName.LastIndexOf(' ') + 1) == "error")
                {
                    sName = sName.Substring(0, sName.LastIndexOf(' '));
                }

                //First letter in upper case
                var first = sName.Substring(0, 1).ToUpper();
                sName = first + sName.Remove(0, 1);

                // Names are compared case-sensitively. For a name met twice in one tree, only the
                // first description is kept, and Add never meets a duplicate key.
                var duplicate = errorList.Keys.FirstOrDefault(d => string.Equals(d, sName));

                if (duplicate == null)
                {
                    errorList.Add(sName, string.IsNullOrWhiteSpace(description) ? string.Empty : description);
                }                
            }

            // Recursion is depth-first with the parent before its children, so a parent's
            // description wins over a child's with the same name.
            if (node.Nodes == null || node.Nodes.Count <= 0) return;
            foreach (var childNode in node.Nodes)
            {
                GetNodeData(childNode, ref errorList);
            }
        }
    }
}
