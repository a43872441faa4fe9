using System;
using System.Linq;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    /// <summary>
    /// One calendar event as the day view, the search and the importer read it, worked out from
    /// the fields of the item the service returned.
    /// </summary>
    public class Office365CalendarEvent
    {
        private readonly Office365CalendarItem item;

        public Office365CalendarEvent(Office365CalendarItem item)
        {
            this.item = item;
        }

        public string EventId => item.id;

        public DateTimeOffset Start => At(item.start.dateTime, item.start.timeZone);

        public DateTimeOffset End => At(item.end.dateTime, item.end.timeZone);

        public string Title => item.subject;

        /// <summary>The organizer's address.</summary>
        public string EmailAddress => item.organizer?.emailAddress?.address;

        /// <summary>The names of the event's locations.</summary>
        public string[] Address => item.locations?.Select(l => l.displayName).ToArray();

        /// <summary>The user put the event in the category "Study".</summary>
        public bool IsStudySession => item.categories?.Any(c => string.Equals(c as string, "Study", StringComparison.OrdinalIgnoreCase)) == true;

        /// <summary>An all-day event, or time the user is shown as out of office.</summary>
        public bool IsAllDayOrOutOfOffice => item.isAllDay || item.showAs == "oof";

        /// <summary>
        /// Null when the user meets no one (the event has no attendees); else "Call" when it is
        /// held online (it has a meeting link) and "Meeting" when it is not.
        /// </summary>
        public string FormatAsMeetingOrCallFromTheUsersPerspective() =>
            item.attendees == null || item.attendees.Count == 0 ? null
            : item.onlineMeetingUrl != null ? "Call"
            : "Meeting";

        /// <summary>A wall-clock time in the named time zone ("UTC" unless the request asked for another).</summary>
        private static DateTimeOffset At(DateTime dateTime, string timeZone)
        {
            var wallClock = DateTime.SpecifyKind(dateTime, DateTimeKind.Unspecified);
            return new DateTimeOffset(wallClock, TimeZoneInfo.FindSystemTimeZoneById(timeZone ?? "UTC").GetUtcOffset(wallClock));
        }
    }
}
