/*
 * Time helpers: whole seconds since the Unix epoch, taken from local DateTime.Now with no UTC
 * conversion and rounded by Convert.ToInt64, as text or as Int64, plus a busy-wait delay.
 */
using System;
using System.Diagnostics;

namespace CanTest.MyHelperClass
{
    public class TimeHelper
    {
        public string GetTimeStampString()
        {
            return Convert.ToInt64((DateTime.Now - new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalSeconds).ToString();
        }

        public Int64 GetTimeStampInt64()
        {
            return Convert.ToInt64((DateTime.Now - new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalSeconds);
        }

        /// <summary>
        /// Spins on a Stopwatch without yielding, so the calling thread stays busy for ms
        /// milliseconds. Zero or less returns after one check.
        /// </summary>
        public void WaitForMs(int ms)
        {
            Stopwatch stopWatch = Stopwatch.StartNew();
            do
            {
            }
            while (stopWatch.ElapsedMilliseconds < ms);
            stopWatch.Reset();
            stopWatch.Stop();
        }
    }
}
