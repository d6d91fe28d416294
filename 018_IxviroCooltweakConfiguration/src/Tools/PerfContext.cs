/*
 * Captures a label together with the local time in ticks (100-nanosecond units) at the moment of
 * construction.
 */
using System;

namespace Ixviro.Cooltweak.Configuration.Tools {
    public class PerfContext {
        public long StartTime { get; set; }
        public string Context { get; set; }

        public PerfContext(string context) {
            StartTime = DateTime.Now.Ticks;
            Context = context;
        }
    }
}
