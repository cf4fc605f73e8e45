/*
 * Event arguments carrying the ProtocolConfiguration that an event concerns.
 */
using System;
using MPLogDrawer;

namespace SymeRex.Model
{
    public class ProtocoleventArgs : EventArgs
    {
        public ProtocolConfiguration Protocol { get; set; }
    }
}
