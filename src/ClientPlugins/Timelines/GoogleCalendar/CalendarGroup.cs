/*
 * Holds one calendar's id, title, numeric color and fetched events, which the importer reads.
 */
namespace ClientPlugins.Timelines.GoogleCalendar
{
    /// <summary>
    /// Google Calendar Calendar.
    /// </summary>
    public class CalendarGroup
    {
        public string Id { get; set; }

        public string Title { get; set; }

        public int Color { get; set; }

        public CalendarEvent[] CalendarEvents { get; set; }
    }
}
