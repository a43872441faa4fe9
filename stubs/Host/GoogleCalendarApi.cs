// Stand-in for the Google Calendar API client (package Google.Apis.Calendar.v3, not served):
// only the members the Google Calendar plug-in calls. Each request is answered from the JSON data
// file named by the GOOGLE_CALENDAR_DATA environment variable (format: README), read afresh for
// every request; nothing goes over the network. Own code, not the real client.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Google.Apis.Calendar.v3.Data;
using Google.Apis.Services;
using Newtonsoft.Json;

namespace Google.Apis.Calendar.v3
{
    public class CalendarService
    {
        public const string DataFileVariable = "GOOGLE_CALENDAR_DATA";

        public CalendarService(BaseClientService.Initializer initializer)
        {
            Colors = new ColorsResource();
            CalendarList = new CalendarListResource();
            Events = new EventsResource();
        }

        public ColorsResource Colors { get; }
        public CalendarListResource CalendarList { get; }
        public EventsResource Events { get; }

        public static class Scope
        {
            public const string CalendarReadonly = "https://www.googleapis.com/auth/calendar.readonly";
        }

        /// <summary>The data file: the colour palette and the calendars with their events.</summary>
        internal static CalendarData ReadData()
        {
            var path = Environment.GetEnvironmentVariable(DataFileVariable);
            if (string.IsNullOrEmpty(path))
                throw new InvalidOperationException($"{DataFileVariable} names no calendar data file.");
            return JsonConvert.DeserializeObject<CalendarData>(File.ReadAllText(path),
                new JsonSerializerSettings { DateTimeZoneHandling = DateTimeZoneHandling.Local }) ?? new CalendarData();
        }
    }

    internal class CalendarData
    {
        public Colors Colors { get; set; } = new Colors();
        public List<CalendarData.Calendar> Calendars { get; set; } = new List<CalendarData.Calendar>();

        internal class Calendar : CalendarListEntry
        {
            public List<Event> Events { get; set; } = new List<Event>();
        }
    }

    public class ColorsResource
    {
        public GetRequest Get() => new GetRequest();

        public class GetRequest
        {
            public Task<Colors> ExecuteAsync() => Task.FromResult(CalendarService.ReadData().Colors);
        }
    }

    public class CalendarListResource
    {
        public ListRequest List() => new ListRequest();

        public class ListRequest
        {
            public Task<CalendarList> ExecuteAsync() =>
                Task.FromResult(new CalendarList { Items = CalendarService.ReadData().Calendars.ToList<CalendarListEntry>() });
        }
    }

    public class EventsResource
    {
        public ListRequest List(string calendarId) => new ListRequest(calendarId);

        /// <summary>
        /// The events of one calendar that end after TimeMin and start before TimeMax; cancelled
        /// events only when ShowDeleted is true.
        /// </summary>
        public class ListRequest
        {
            private readonly string calendarId;

            public ListRequest(string calendarId)
            {
                this.calendarId = calendarId;
            }

            public DateTime? TimeMin { get; set; }
            public DateTime? TimeMax { get; set; }
            public bool? ShowDeleted { get; set; }

            public Task<Events> ExecuteAsync()
            {
                var calendar = CalendarService.ReadData().Calendars.FirstOrDefault(c => c.Id == calendarId)
                               ?? throw new InvalidOperationException($"Calendar {calendarId} not found.");
                var items = calendar.Events.Where(e =>
                    (ShowDeleted == true || e.Status != "cancelled")
                    && (TimeMin == null || Instant(e.End) > TimeMin.Value.ToUniversalTime())
                    && (TimeMax == null || Instant(e.Start) < TimeMax.Value.ToUniversalTime()));
                return Task.FromResult(new Events { Items = items.ToList() });
            }

            /// <summary>A timed event's time, or an all-day event's date at local midnight.</summary>
            private static DateTime Instant(EventDateTime time) =>
                (time.DateTime ?? DateTime.Parse(time.Date, CultureInfo.InvariantCulture)).ToUniversalTime();
        }
    }
}

namespace Google.Apis.Calendar.v3.Data
{
    public class ColorDefinition
    {
        public string Background { get; set; }
    }

    public class Colors
    {
        /// <summary>The calendar palette, by colour id.</summary>
        public IDictionary<string, ColorDefinition> Calendar { get; set; } = new Dictionary<string, ColorDefinition>();
    }

    public class CalendarListEntry
    {
        public string Id { get; set; }
        public string Summary { get; set; }
        public string Description { get; set; }
        public string ColorId { get; set; }
        public string BackgroundColor { get; set; }
    }

    public class CalendarList
    {
        public IList<CalendarListEntry> Items { get; set; }
    }

    /// <summary>A timed event has DateTime (local time); an all-day event only Date (yyyy-MM-dd).</summary>
    public class EventDateTime
    {
        public DateTime? DateTime { get; set; }
        public string Date { get; set; }
    }

    public class Event
    {
        public string Id { get; set; }
        public string Status { get; set; }
        public string Summary { get; set; }
        public string Description { get; set; }
        public string Location { get; set; }
        public EventDateTime Start { get; set; }
        public EventDateTime End { get; set; }
    }

    public class Events
    {
        public IList<Event> Items { get; set; }
    }
}
