/*
 * Turns one Google Calendar API event into a flat record with an id, text fields, an all-day flag
 * and start and end times. Timed events take their times directly. Date-only events get times
 * parsed from their date strings.
 */
using System;
using Google.Apis.Calendar.v3.Data;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    /// <summary>
    /// Event in the Google Calendar group.
    /// </summary>
    public class CalendarEvent
    {
        public string Id { get; set; }

        public DateTime StartTime { get; set; }

        public DateTime EndTime { get; set; }

        public string Summary { get; set; }

        public string Description { get; set; }

        public string Location { get; set; }

        /// <summary>
        /// True exactly when the event's Start.DateTime is null, meaning the start carries only a
        /// date; the importer skips these events.
        /// </summary>
        public bool IsAllDay { get; set; }

        public static CalendarEvent FromGoogleEvent(Event googleEvent)
        {
            var calendarEvent = new CalendarEvent()
            {
                Id = googleEvent.Id,
                Summary = googleEvent.Summary,
                Description = googleEvent.Description,
                Location = googleEvent.Location,
                IsAllDay = googleEvent.Start.DateTime == null
            };

            DateTime? start = googleEvent.Start.DateTime;

            // A date-only start is parsed with the invariant culture, so the result does not
            // depend on the machine's locale and falls at midnight of that date.
            calendarEvent.StartTime = start == null ? DateTime.Parse(googleEvent.Start.Date, System.Globalization.CultureInfo.InvariantCulture) : (DateTime)start;

            DateTime? end = googleEvent.End.DateTime;

            // The end is handled the same way, so a date-only end also becomes midnight of its
            // date.
            calendarEvent.EndTime = end == null ? DateTime.Parse(googleEvent.End.Date, System.Globalization.CultureInfo.InvariantCulture) : (DateTime)end;

            return calendarEvent;
        }
    }
}
