// Stand-in for MPSDK4.Tools.MpEventAggregator of the outside MPSDK4 library: hands each published
// message, on the publisher's thread and in publishing order, to the handlers subscribed to its
// type.
using System;
using System.Collections.Generic;
using System.Linq;

namespace MPSDK4.Tools
{
    public static class MpEventAggregator
    {
        private sealed class Subscription
        {
            public Type MessageType;
            public Action<object> Handler;
        }

        private static readonly object Lock = new object();

        private static readonly List<Subscription> Subscriptions = new List<Subscription>();

        public static void Publish(object message)
        {
            if (message == null)
            {
                return;
            }

            List<Subscription> subscriptions;
            lock (Lock)
            {
                subscriptions = Subscriptions.Where(s => s.MessageType.IsInstanceOfType(message)).ToList();
            }
            foreach (var subscription in subscriptions)
            {
                subscription.Handler(message);
            }
        }

        /// <summary>Returns what Unsubscribe takes to remove the handler.</summary>
        public static object Subscribe<T>(Action<T> handler)
        {
            var subscription = new Subscription { MessageType = typeof(T), Handler = m => handler((T)m) };
            lock (Lock)
            {
                Subscriptions.Add(subscription);
            }
            return subscription;
        }

        public static void Unsubscribe(object subscription)
        {
            lock (Lock)
            {
                Subscriptions.Remove(subscription as Subscription);
            }
        }
    }
}
