/*
 * Named stopwatch for timing logs; it starts when it is created.
 */
using System.Diagnostics;

namespace RenraVo.SimpleUi.Util
{
    public class StopwatchV2
    {
        private readonly string name;
        private readonly Stopwatch stopwatch = Stopwatch.StartNew();

        public StopwatchV2(string name)
        {
            this.name = name;
        }

        public string ElapsedMillisecondsString {
            get { return stopwatch.ElapsedMilliseconds + "ms"; }
        }

        public override string ToString()
        {
            return name + ": " + ElapsedMillisecondsString;
        }
    }
}
