using System;

namespace ClientPlugins.Timelines.OutlookCalendar.Query
{
    /// <summary>
    /// Day bounds for search, whose days are counted from 1970-01-01.
    /// </summary>
    public static class OutlookCalendarTimeInterval
    {
        /// <summary>
        /// The start of the given day, shifted by the interval; day 0 with 1:00 is 1970-01-01 01:00.
        /// </summary>
        public static DateTime Day(int day, TimeSpan interval)
        {
            return new DateTime(1970, 1, 1).AddDays(day).Add(interval);
        }
    }
}
