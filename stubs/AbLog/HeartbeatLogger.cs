// Stand-in for HeartbeatLogger of the maker's AbLog library: progress lines for a long loop, at most
// one per interval.
using System;
using System.Diagnostics;

namespace AbLog.Commons.Interfaces
{
    public class HeartbeatLogger
    {
        private readonly IAbLog _log;
        private readonly long _intervalMilliseconds;
        private readonly string _prefix;
        private readonly Stopwatch _stopwatch = Stopwatch.StartNew();
        private long _lastLineAt;

        private HeartbeatLogger(IAbLog log, int intervalMilliseconds, string prefix)
        {
            _log = log;
            _intervalMilliseconds = intervalMilliseconds;
            _prefix = prefix;
        }

        /// <summary>Number of Check calls.</summary>
        public int Count { get; private set; }

        /// <summary>Time since StartNew.</summary>
        public TimeSpan TotalElapsed => _stopwatch.Elapsed;

        public static HeartbeatLogger StartNew(IAbLog log, int intervalMilliseconds, string prefix = "")
        {
            return new HeartbeatLogger(log, intervalMilliseconds, prefix);
        }

        /// <summary>
        /// Counts the call; once the interval has passed since the start or the last line, logs
        /// <paramref name="format"/> with the count as {0}.
        /// </summary>
        public void Check(string format)
        {
            Count++;
            var now = _stopwatch.ElapsedMilliseconds;
            if (now - _lastLineAt < _intervalMilliseconds)
            {
                return;
            }
            _lastLineAt = now;
            _log?.Info(_prefix + string.Format(format, Count));
        }
    }
}
