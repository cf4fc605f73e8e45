// Stand-in for DecodeUtils.CEventToOutputsStrategy of the outside DecodeUtils library: the
// handlers a decoder sends its event blocks to.
using System.Collections.Generic;
using System.Threading;
using DecodeUtils.Events;

namespace DecodeUtils
{
    public class CEventToOutputsStrategy
    {
        public delegate void CEventDecodedHandler(object sender, CEventBlock cEventBlock);

        private readonly List<KeyValuePair<CEventDecodedHandler, bool>> _handlers = new List<KeyValuePair<CEventDecodedHandler, bool>>();
        private readonly bool _asynchronous;

        /// <summary>A strategy that sends nowhere until handlers are added.</summary>
        public CEventToOutputsStrategy()
        {
        }

        /// <param name="sendToHandler">Whether handler receives the blocks.</param>
        /// <param name="asynchronous">Whether handlers run on the thread pool instead of the decoding thread.</param>
        /// <param name="handler">First handler.</param>
        public CEventToOutputsStrategy(bool sendToHandler, bool asynchronous, CEventDecodedHandler handler)
        {
            _asynchronous = asynchronous;
            AddDecodedEvent(handler, sendToHandler);
        }

        /// <summary>Adds a handler, called after the ones already there when send is true.</summary>
        public void AddDecodedEvent(CEventDecodedHandler handler, bool send)
        {
            if (handler == null)
                return;
            lock (_handlers)
                _handlers.Add(new KeyValuePair<CEventDecodedHandler, bool>(handler, send));
        }

        internal void Send(object sender, CEventBlock block)
        {
            List<KeyValuePair<CEventDecodedHandler, bool>> handlers;
            lock (_handlers)
                handlers = new List<KeyValuePair<CEventDecodedHandler, bool>>(_handlers);

            foreach (var pair in handlers)
            {
                if (!pair.Value)
                    continue;
                var handler = pair.Key;
                if (_asynchronous)
                    ThreadPool.QueueUserWorkItem(w => handler(sender, block));
                else
                    handler(sender, block);
            }
        }
    }
}
