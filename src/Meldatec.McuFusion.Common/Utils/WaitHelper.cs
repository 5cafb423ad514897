/*
 * Busy-waits for a span given in microseconds by spinning on a high-resolution stopwatch instead
 * of sleeping.
 */
using System.Diagnostics;

namespace Meldatec.McuFusion.Common.Utils
{
    public static class WaitHelper
    {
        /// <summary>
        /// Waits the specified amount of microseconds.
        /// </summary>
        /// <param name="microseconds">The microseconds.</param>
        /// <remarks>http://channel9.msdn.com/forums/Coffeehouse/295420-delay-less-than-one-millisecond/</remarks>
        public static void Wait(int microseconds)
        {
            Stopwatch stopwatch = Stopwatch.StartNew();
            while (true)
            {
                // Ticks become microseconds, e.g. 3,000 ticks at 10,000,000 per second gives 300;
                // the loop ends only once more than the requested time has passed.
                if ((1000000L*stopwatch.ElapsedTicks/Stopwatch.Frequency) > microseconds)
                    break;
            }
            stopwatch.Stop();
        }
    }
}
