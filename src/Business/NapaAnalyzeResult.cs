/*
 * Holds the outcome of analysing a recorded exchange: a time-ordered list of decoded blocks, a
 * list of EMV elements with their own time spans, and transaction flags, times and check results.
 * UpdateBlockNamesFromEmv joins the two lists by labelling each base-band block with the name of
 * the EMV element whose time span contains it. It must run after both lists are filled.
 */
using System;
using System.Collections.Generic;
using DecoderISO14443_3;
using MPModel.Tools.ExtensionMethods;

namespace SymeRex.Business
{
    public class NapaAnalyzeResult
    {
        public List<NapaBlockElement> BlockElements { get; private set; }
        public List<NapaBlockElement> EmvElements { get; private set; }
        public double TotalCardResponseTime { get; set; }
        public Boolean TransactionError { get; set; }
        public double StartDateTransactionDetected { get; set; }
        public double EndDateTransactionDetected { get; set; }
        public Boolean TransactionFound { get; set; }
        public String TypeTransaction { get; set; }
        public Boolean DataCheckStatusWord { get; set; }
        public String DataCheckDetailStatusWord { get; set; }

        public Boolean DataCheckAllData { get; set; }
        public String DataCheckDetailAllData { get; set; }

        public NapaAnalyzeResult()
        {
            this.BlockElements = new List<NapaBlockElement>();
            this.EmvElements = new List<NapaBlockElement>();
            this.TotalCardResponseTime = 0;
            this.TransactionError = false;
            this.StartDateTransactionDetected = 0;
            this.EndDateTransactionDetected = 0;
            this.TransactionFound = false;
            this.TypeTransaction = "";
            // Both data checks start as passed, with empty detail text.
            this.DataCheckStatusWord = true;
            this.DataCheckDetailStatusWord = string.Empty;
            this.DataCheckAllData = true;
            this.DataCheckDetailAllData = string.Empty;
        }

        /// <summary>
        /// Does one forward pass over BlockElements with a single EMV index that only moves
        /// forward. Blocks that are not base-band, or that lie outside the current element's span,
        /// are skipped without moving the index. For example, with element "X" spanning 10–30 and
        /// blocks 10–15 and 16–30, the blocks become "X (Part 1)" and "X (Part 2)", and the next
        /// block is matched against the next element.
        /// </summary>
        public void UpdateBlockNamesFromEmv()
        {
            int emvElementIndex = 0;
            int duplicatedBlockCounter = 1;

            foreach(var block in this.BlockElements)
            {
                // Once every EMV element is used, the remaining blocks keep their names. This
                // check also keeps the index inside the list.
                if (this.EmvElements.Count == emvElementIndex) break;
                if ((block.BlockType == C14443Type.Get14443TypeLabel(C14443Type.E14443Type.BaseBand))
                    && (block.StartDate >= this.EmvElements[emvElementIndex].StartDate)
                    && (block.EndDate <= this.EmvElements[emvElementIndex].EndDate))
                {
                    // A lone block gets the plain name only if it ends exactly where the element
                    // ends. Otherwise it is numbered as part 1.
                    if (duplicatedBlockCounter == 1 )
                    {
                        if (this.EmvElements[emvElementIndex].EndDate.MpEqual10DigitsPrecision(block.EndDate))
                        {
                            block.Name = this.EmvElements[emvElementIndex].Name;
                        }
                        else
                        {
                            block.Name = this.EmvElements[emvElementIndex].Name + " (Part " + duplicatedBlockCounter + ")";
                            duplicatedBlockCounter++;
                        }
                        
                    }
                    else
                    {
                        block.Name = this.EmvElements[emvElementIndex].Name + " (Part " + duplicatedBlockCounter + ")";
                        duplicatedBlockCounter++;
                    }

                    // Moves to the next element only when a block reaches the element's end time.
                    // The part counter resets so that the next element starts again at part 1.
                    if (this.EmvElements[emvElementIndex].EndDate.MpEqual10DigitsPrecision(block.EndDate))
                    {
                        emvElementIndex++;
                        duplicatedBlockCounter = 1;
                    }
                }

            }
        }
    }
    public class NapaBlockElement
    {
        public String Name { get; set; }
        public String BlockType { get; set; }
        public double StartDate { get; set; }
        public double EndDate { get; set; }
        public double Fdt { get; set; }
    }
}
