// Stand-in for the host client: the members only the Google Calendar plug-in (part 002) calls.
// Plain, not the real host.
using System;

namespace Finkit.ManicTime.Plugins
{
    public static class DayNumberExtensions
    {
        /// <summary>Day number counted from 1970-01-01 to that date, at midnight UTC.</summary>
        public static DateTime ToDateTimeOffsetDateFrom19700101UtcDate(this int dayNumber) => DateTime.UnixEpoch.AddDays(dayNumber);
    }
}

namespace Finkit.ManicTime.Common
{
    /// <summary>The host's localizer for its own "@Name" resources; the translations are not here, so a name is its text.</summary>
    public static class Localizer
    {
        public static string Value(string key) => Finkit.ManicTime.Client.Plugin.L.T(key.TrimStart('@'));
    }
}
