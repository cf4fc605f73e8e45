// Stand-in for MPModel.Tools.MpLockHelper of the host's MPModel library: a lock taken with
// "using (helper.Get())".
using System;
using System.Threading;

namespace MPModel.Tools
{
    public class MpLockHelper
    {
        private readonly object _lock = new object();

        /// <summary>
        /// Takes the lock (waiting for it if another thread holds it); disposing the result
        /// releases it.
        /// </summary>
        public IDisposable Get()
        {
            Monitor.Enter(_lock);
            return new Releaser(_lock);
        }

        private sealed class Releaser : IDisposable
        {
            private object _lock;

            public Releaser(object lockObject)
            {
                _lock = lockObject;
            }

            public void Dispose()
            {
                if (_lock != null)
                {
                    Monitor.Exit(_lock);
                    _lock = null;
                }
            }
        }
    }
}
