/*
 * Describes one node in a tree of event details, with a value, a byte count, its own error text
 * and its children's error text. Cleanup clears a whole subtree.
 */
using System;
using System.Collections.Generic;

namespace SymeRex.Model
{
    [Serializable]
    public class HighLevelEventDetail
    {
        public HighLevelEventDetail()
        {
        }

        public HighLevelEventDetail(string value, int nbBytes, string error, string childError)
        {
            Value = value;
            NbBytes = nbBytes;
            Error = error;
            ChildError = childError;
        }

        public string Value { get; set; }
        public int NbBytes { get; set; }
        public string ChildError { get; set; }
        public string Error { get; set; }
        public List<HighLevelEventDetail> Nodes { get; set; }

        /// <summary>
        /// Cleans up each child before the Nodes list is dropped, so every node below this one is
        /// cleared too. A null Nodes list is skipped.
        /// </summary>
        public void Cleanup()
        {
            Value = null;
            ChildError = null;
            Error = null;
            if (Nodes != null)
                foreach (var childHighLevelEventDetail in Nodes)
                    childHighLevelEventDetail.Cleanup();
            Nodes = null;
        }
    }
}
