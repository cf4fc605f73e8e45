// Stand-in for MPModel.Tools.Benchmark.Watchlog of the host's MPModel library: named stopwatches
// whose elapsed time is written to the debug output on Stop.
using System.Collections.Concurrent;
using System.Diagnostics;

namespace MPModel.Tools.Benchmark
{
    public static class Watchlog
    {
        private static readonly ConcurrentDictionary<string, Stopwatch> _watches = new ConcurrentDictionary<string, Stopwatch>();

        /// <summary>Starts (or restarts) the stopwatch of that name.</summary>
        public static void Start(string name)
        {
            _watches[name] = Stopwatch.StartNew();
        }

        /// <summary>Stops the stopwatch of that name and logs its time; an unknown name is ignored.</summary>
        public static void Stop(string name)
        {
            Stopwatch watch;
            if (_watches.TryRemove(name, out watch))
            {
                watch.Stop();
                Debug.WriteLine("Watchlog " + name + ": " + watch.ElapsedMilliseconds + " ms");
            }
        }
    }
}
