// Stand-in for the host client: the members only the Exchange calendar plug-in (part 001)
// calls. Plain, not the real host.
using System;

namespace Finkit.ManicTime.Plugins.Activities
{
    public static class DateTimeShiftExtensions
    {
        /// <summary>The time moved by the day start shift.</summary>
        public static DateTime GetTimeWithShift(this DateTime time, TimeSpan dayStartShift) => time.Add(dayStartShift);
    }
}
