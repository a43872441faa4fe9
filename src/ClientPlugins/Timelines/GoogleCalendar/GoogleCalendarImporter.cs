/*
 * Turns calendar events into activities for a time period. It fetches events for the chosen
 * calendars through the shared service and waits for the result. Each calendar then becomes one
 * group, and each timed event that overlaps the period becomes an activity in that group. The
 * period is first shifted by the app's default timezone offset. Event times are clipped to the
 * shifted period.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Colors;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Icons;
using Finkit.ManicTime.Shared.AppSettings;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    /// <summary>
    /// Imports events from Google Calendar and produces activities.
    /// </summary>
    public class GoogleCalendarImporter
    {
        private readonly GoogleCalendarService googleCalendarService;
        private readonly GlobalAppSettings globalAppSettings;

        public GoogleCalendarImporter(GoogleCalendarService googleCalendarService, GlobalAppSettings globalAppSettings)
        {
            this.googleCalendarService = googleCalendarService;
            this.globalAppSettings = globalAppSettings;
        }

        /// <summary>
        /// Gets events from Google Calendar calendars, from from to to dates.
        /// </summary>
        public Activity[] GetEvents(
            string timelineKey,
            Func<Group> createGroup,
            Func<Activity> createActivity,
            string[] calendarIds,
            DateTime from,
            DateTime to)
        {
            // GetAwaiter().GetResult() blocks the calling thread until the fetch finishes. A
            // failure from the task is rethrown as is, not wrapped in an AggregateException.
            return googleCalendarService
                .GetCalendarEvents(timelineKey, from, to, calendarIds)
                .GetAwaiter().GetResult()
                .SelectMany(CalendarGroupToActivities)
                .ToArray();

            // This is a lazy iterator over the captured from and to values. ToArray above drives
            // it, and a group is created for every calendar, even one with no matching events.
            IEnumerable<Activity> CalendarGroupToActivities(CalendarGroup calendarGroup)
            {
                // The offset is divided by 60 before FromHours, so it is read as minutes. For
                // example, 120 gives 2 hours, which turns a 9:00–17:00 period into 11:00–19:00.
                var timezoneOffset = TimeSpan.FromHours(globalAppSettings.DefaultTimezoneOffset / 60.0);
                var shiftedFrom = from + timezoneOffset;
                var shiftedTo = to + timezoneOffset;

                var group = createGroup();

                group.Set(g => g.Id, calendarGroup.Id);
                group.Set(g => g.Name, calendarGroup.Title);
                // The numeric color is scaled by 1/65535 before it reaches MakeColored. For
                // example, 32767 becomes about 0.5.
                group.Set(g => g.Icon, Icon.MakeColored(calendarGroup.Color / 65535.0));

                // The overlap test is inclusive at both ends. An event ending exactly at
                // shiftedFrom still passes and yields a zero-length activity.
                foreach (var calendarEvent in calendarGroup.CalendarEvents.Where(e => !e.IsAllDay && e.StartTime <= shiftedTo && e.EndTime >= shiftedFrom))
                {
                    var activity = createActivity();

                    activity.Set(a => a.Group, group);
                    activity.Set(a => a.Details, calendarEvent.Summary);
                    // " Location: …" is added only when a location is present. A null description
                    // concatenates as an empty string.
                    activity.Set(a => a.Comment, calendarEvent.Description + (!String.IsNullOrEmpty(calendarEvent.Location) ? " Location: " + calendarEvent.Location : ""));
                    // Times are clipped to the same shifted period: with no offset, an event from
                    // 8:00 to 10:00 in a 9:00–17:00 period becomes 9:00–10:00.
                    activity.Set(a => a.StartTime, shiftedFrom > calendarEvent.StartTime ? shiftedFrom : calendarEvent.StartTime);
                    activity.Set(a => a.EndTime, shiftedTo < calendarEvent.EndTime ? shiftedTo : calendarEvent.EndTime);

                    yield return activity;
                }
            }
        }
    }
}
