// Stand-in for the host client: the date helpers the calendar plug-ins call. Plain, not the
// real host.
using System;

namespace Finkit.ManicTime.Plugins.Activities
{
    public static class DateTimeShiftExtensions
    {
        /// <summary>The time moved by the day start shift.</summary>
        public static DateTime GetTimeWithShift(this DateTime time, TimeSpan dayStartShift) => time.Add(dayStartShift);
    }
}

namespace Finkit.ManicTime.Plugins
{
    public static class DayNumberExtensions
    {
        /// <summary>Day number counted from 1970-01-01 to that date, at midnight UTC.</summary>
        public static DateTime ToDateTimeOffsetDateFrom19700101UtcDate(this int dayNumber) => DateTime.UnixEpoch.AddDays(dayNumber);
    }
}
