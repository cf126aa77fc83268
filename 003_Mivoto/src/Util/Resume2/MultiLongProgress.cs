/*
 * Sums the latest value reported under each key and passes the total to reportSum. A key replaces
 * its own entry: with a=10 and b=5, a later a=20 reports 25, not 35. The callback runs inside the
 * lock, so totals reach it one at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Mivoto.Util.Resume2
{
    public class MultiLongProgress
    {
        private readonly Action<long> reportSum;
        private readonly SortedDictionary<string, long> progress = new SortedDictionary<string, long>();

        public MultiLongProgress(Action<long> reportSum)
        {
            this.reportSum = reportSum;
        }

        public Action<long> GetReporterFor(string key)
        {
            return (newValue) =>
            {
                lock (progress)
                {
                    progress[key] = newValue;
                    reportSum.Invoke(progress.Values.Sum());
                }
            };
        }
    }
}
