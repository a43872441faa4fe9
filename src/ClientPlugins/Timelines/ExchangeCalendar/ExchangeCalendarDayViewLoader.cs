/*
 * Loads calendar events for a local-time range and builds a separate set of activities for each
 * timeline for the day view. BeginLoad returns at once and does the work on a thread-pool task
 * that ends by calling onLoadComplete. The result is null for each timeline when a date is
 * missing, the user is not logged in, or the task faults. Otherwise each timeline gets its own
 * activities and an empty folder list. Every event gets its own group and activity for every
 * timeline, named and tagged by the same study, call, out-of-office and calendar rules.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Common.Logging;
using Finkit.ManicTime.Common.Servers.Repositories;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Folders;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public class ExchangeCalendarDayViewLoader : IDayViewLoader
    {
        private readonly ITimelineEntityFactory _timelineEntityFactory;
        private readonly Office365Credentials _credentials;
        private readonly Office365CalendarService _office365CalendarService;
        private readonly IPE _ipe;
        private readonly GlobalAppSettings _globalAppSettings;

        public ExchangeCalendarDayViewLoader(ITimelineEntityFactory timelineEntityFactory, Office365Credentials credentials,
            Office365CalendarService office365CalendarService, IPE ipe, GlobalAppSettings globalAppSettings)
        {
            _timelineEntityFactory = timelineEntityFactory;
            _credentials = credentials;
            _office365CalendarService = office365CalendarService;
            _ipe = ipe;
            _globalAppSettings = globalAppSettings;
        }

        /// <summary>
        /// onLoadComplete is invoked on a thread-pool thread, not on the thread that called
        /// BeginLoad.
        /// </summary>
        public void BeginLoad(
            Dictionary<Timeline, object> timelinesWithTimestamps,
            DateTime fromLocalTime,
            DateTime toLocalTime,
            Action<Dictionary<Timeline, DayViewLoadResult>, Exception?> onLoadComplete)
        {
            // Task.Run returns before any work is done. The OnlyOnFaulted continuation is skipped
            // when the body completes without throwing, and it passes the first inner exception,
            // unwrapped from the task's AggregateException.
            Task.Run(() =>
            {
                // Return null if dates missing
                if (fromLocalTime == default || toLocalTime == default)
                {
                    // Every timeline key still gets an entry, with a null value, so the caller can
                    // look up each timeline it asked for.
                    onLoadComplete(
                        timelinesWithTimestamps.Keys.ToDictionary(i => i, i => null as DayViewLoadResult),
                        null);
                    return;
                }

                // Return null if user not log-on
                if (!this._office365CalendarService.IsUserLoggedIn())
                {
                    onLoadComplete(
                        timelinesWithTimestamps.Keys.ToDictionary(i => i, i => null as DayViewLoadResult),
                        null);
                    return;
                }

                // new DateTimeOffset(DateTime) uses the local offset for Local or Unspecified
                // kinds and zero for Utc. An exception here reaches onLoadComplete through the
                // continuation below, with a null result for every timeline.
                var calendarItems = _office365CalendarService.GetCalendarEvents(_credentials, new DateTimeOffset(fromLocalTime), new DateTimeOffset(toLocalTime), CancellationToken.None).ConfigureAwait(false).GetAwaiter().GetResult();

                Func<Timeline, Group> groupCreator = (timeline) =>
                {
                    return _timelineEntityFactory.Create<Group>(timeline);
                };

                Func<Timeline, Activity> activityCreator = (timeline) =>
                {
                    return _timelineEntityFactory.Create<Activity>(timeline);
                };

                var activities = new List<(Timeline Timeline, Activity Activity)>();


                // No later sort by start time follows, so each timeline's list keeps this
                // descending event-id order; Where preserves it when the results are split per
                // timeline.
                foreach (var calendarItem in calendarItems.OrderByDescending(i => i.EventId, StringComparer.Ordinal))
                {
                    var displayName = (calendarItem.IsStudySession ? "Class" : null) ??
                                      (calendarItem.FormatAsMeetingOrCallFromTheUsersPerspective() == null ? "Event" : calendarItem.FormatAsMeetingOrCallFromTheUsersPerspective()!.ToLowerInvariant());
                    var totalSeconds = (long)(calendarItem.End - calendarItem.Start).TotalSeconds;

                    // The tag checks follow the same order as the name: study first, then meeting
                    // or call, then all-day or out-of-office, with "Calendar" otherwise. An
                    // all-day item without meeting text is named "Event" and tagged "Out".
                    var tagName = "Calendar";
                    if (calendarItem.IsStudySession)
                        tagName = "Study";
                    else if (calendarItem.FormatAsMeetingOrCallFromTheUsersPerspective() != null)
                        tagName = "Call";
                    else if (calendarItem.IsAllDayOrOutOfOffice)
                        tagName = "Out";


                    // A separate Group and Activity are created from the factory for each
                    // timeline. With 2 timelines, one event yields 2 activities sharing the same
                    // start, duration, name and tag. ToArray runs this creation at once for the
                    // current event.
                    var activitiesPerTimelineDictionary = timelinesWithTimestamps.Keys.Select(timeline =>
                    {
                        var activity = activityCreator(timeline);
                        var group = groupCreator(timeline);
                        group.Name = displayName;
                        // Splitting on ';' gives a one-element array here, because none of the
                        // four tag names contains a semicolon: "Call" becomes ["Call"].
                        var tags = tagName.Split(';');
                        return (timeline, (Activity)activity.Set(calendarItem.Start.ToUnixTimeSeconds(), totalSeconds, group, displayName, tags));
                    })
                    .ToArray();
                    activities.AddRange(activitiesPerTimelineDictionary);
                }

                // Each timeline receives only the activities created for it. With 3 events and 2
                // timelines, each result has 3 activities.
                onLoadComplete(
                    timelinesWithTimestamps.Keys
                    .ToDictionary(timeline => timeline, timeline => new DayViewLoadResult(activities.Where(a => a.Timeline == timeline).Select(a => a.Activity).ToArray(), new Folder[0], null))
                    , null);
            }).ContinueWith(task => onLoadComplete(
                timelinesWithTimestamps.Keys.ToDictionary(timeline => timeline, _ => null as DayViewLoadResult), task.Exception!.InnerException),
                TaskContinuationOptions.OnlyOnFaulted);
        }

    }
}
