using System.Globalization;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public static class StringExtensions
    {
        /// <summary>"#rrggbb" to an opaque packed ARGB int: "#336699" gives 0xFF336699.</summary>
        public static int ToRgb(this string color) =>
            unchecked((int)0xFF000000) | int.Parse(color.TrimStart('#'), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
    }
}
