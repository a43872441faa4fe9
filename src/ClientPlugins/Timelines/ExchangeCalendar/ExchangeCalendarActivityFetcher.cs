/*
 * Turns calendar events in a range of days into activities for one timeline. Enumerate requests
 * the events, sorts them by event id, and gives each one a new group and an activity. The
 * activity's name and tag depend on whether the event is a study session, a meeting or call, or an
 * all-day or out-of-office item. The activities are then yielded with the newest start first. The
 * service and factory come through the constructor and are held for the fetcher's lifetime.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Common.Logging;
using Finkit.ManicTime.Common.Servers.Repositories;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Folders;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.AppSettings;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    /// <summary>
    /// Builds tagged activities for one timeline from the user's calendar events between two
    /// day numbers.
    /// </summary>
    public class ExchangeCalendarActivityFetcher : IActivityFetcher
    {
        /// <summary>
        /// The factory creates every Group and Activity, each from the timeline passed to
        /// Enumerate.
        /// </summary>
        private readonly ITimelineEntityFactory _timelineEntityFactory;
        private readonly Office365Credentials _credentials;
        private readonly Office365CalendarService _office365CalendarService;
        private readonly IPE _ipe;
        private readonly GlobalAppSettings _globalAppSettings;

        public ExchangeCalendarActivityFetcher(ITimelineEntityFactory timelineEntityFactory, Office365Credentials credentials,
            Office365CalendarService office365CalendarService, IPE ipe, GlobalAppSettings globalAppSettings)
        {
            _timelineEntityFactory = timelineEntityFactory;
            _credentials = credentials;
            _office365CalendarService = office365CalendarService;
            _ipe = ipe;
            _globalAppSettings = globalAppSettings;
        }


        /// <summary>
        /// Because this is an iterator, nothing runs until enumeration begins; the service is
        /// called then, and again on each new enumeration. For startDate 19000 and endDate 19001,
        /// the request spans UnixEpoch plus 19000 days up to UnixEpoch plus 19002 days.
        /// </summary>
        public IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string? query, bool matchAdditionalData)
        {
            // Blocks the calling thread until the calendar request finishes. Bounds are day numbers
            // since 1970-01-01 (UTC), both days included, as for every activity fetcher.
            var calendarItems = _office365CalendarService.GetCalendarEvents(_credentials, DateTimeOffset.UnixEpoch.AddDays(startDate), DateTimeOffset.UnixEpoch.AddDays(endDate + 1), CancellationToken.None).ConfigureAwait(false).GetAwaiter().GetResult();

            Func<Group> groupCreator = () =>
            {
                return _timelineEntityFactory.Create<Group>(timeline);
            };

            Func<Activity> activityCreator = () =>
            {
                return _timelineEntityFactory.Create<Activity>(timeline);
            };

            var activities = new List<Activity>();

            var orderedCalendarItems = calendarItems.OrderByDescending(i => i.EventId, StringComparer.Ordinal).ToArray();
            var orderedCalendarItemsCount = orderedCalendarItems.Length;

            for (var orderedCalendarItemIndex = 0; orderedCalendarItemIndex < orderedCalendarItemsCount; orderedCalendarItemIndex++)
            {
                var calendarItem = orderedCalendarItems[orderedCalendarItemIndex];

                // A study session is named "Class". Otherwise the meeting or call text is
                // lower-cased, and "Event" is used when that text is null; for example "Phone
                // Call" becomes "phone call".
                var displayName = (calendarItem.IsStudySession ? "Class" : null) ??
                                  (calendarItem.FormatAsMeetingOrCallFromTheUsersPerspective() == null ? "Event" : calendarItem.FormatAsMeetingOrCallFromTheUsersPerspective()!.ToLowerInvariant());
                // The duration is truncated to whole seconds: 09:00 to 10:30 gives 5400.
                var totalSeconds = (long)(calendarItem.End - calendarItem.Start).TotalSeconds;
                var group = groupCreator();
                group.Name = displayName;

                // The checks run in this order, so an item that is both a study session and
                // all-day gets "Study". An all-day item with no meeting or call text is named
                // "Event" but tagged "Out".
                if (calendarItem.IsStudySession)
                    activities.Add((Activity)activityCreator().Set(calendarItem.Start.ToUnixTimeSeconds(), totalSeconds, group, displayName, "Study"));

                else if (calendarItem.FormatAsMeetingOrCallFromTheUsersPerspective() != null)
                    activities.Add((Activity)activityCreator().Set(calendarItem.Start.ToUnixTimeSeconds(), totalSeconds, group, displayName, "Call"));

                else if (calendarItem.IsAllDayOrOutOfOffice)
                    activities.Add((Activity)activityCreator().Set(calendarItem.Start.ToUnixTimeSeconds(), totalSeconds, group, displayName, "Out"));

                else
                    activities.Add((Activity)activityCreator().Set(calendarItem.Start.ToUnixTimeSeconds(), totalSeconds, group, displayName, "Calendar"));

            }

            // OrderByDescending is stable, so activities starting in the same second keep the
            // descending event-id order from the earlier sort.
            foreach (var activity in activities.OrderByDescending(i => i.UtcStartTime))
                yield return activity;
        }
    }
}
