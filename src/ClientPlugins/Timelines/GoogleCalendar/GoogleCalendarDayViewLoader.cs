/*
 * Loads Google Calendar events for the given local-time range on a background task and reports
 * each timeline separately through onLoadComplete, so the callback can run once per timeline. A
 * timeline that fails is reported with a null result and its exception, and loading then carries
 * on with the remaining timelines. Group and activity entities are created through the timeline
 * entity factory via callbacks passed to the importer.
 */
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Folders;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    /// <summary>
    /// Implementation of <see cref="IDayViewLoader"/> to inject google calendar data into the day view.
    /// </summary>
    public class GoogleCalendarDayViewLoader : IDayViewLoader
    {
        private readonly ITimelineEntityFactory _timelineEntityFactory;
        private readonly GoogleCalendarImporter _googleCalendarImporter;

        public GoogleCalendarDayViewLoader(ITimelineEntityFactory timelineEntityFactory,
            GoogleCalendarImporter googleCalendarImporter)
        {
            _timelineEntityFactory = timelineEntityFactory;
            _googleCalendarImporter = googleCalendarImporter;
        }

        public void BeginLoad(Dictionary<Timeline, object> timelinesWithTimestamps, DateTime fromLocalTime, DateTime toLocalTime, Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete)
        {
            // BeginLoad returns at once, and onLoadComplete is invoked from a thread-pool thread,
            // so callers must marshal any UI work themselves.
            Task.Run(() =>
            {
                try
                {
                    // Only the keys are used; the timestamp values are ignored.
                    foreach (var timeline in timelinesWithTimestamps.Keys)
                    {
                        try
                        {
                            var googleCalendarTimeline = (GoogleCalendarTimeline)timeline;
                            // Each result carries the imported events, an empty folder array and
                            // null for the third argument.
                            var dayViewResult = new DayViewLoadResult(_googleCalendarImporter.GetEvents(googleCalendarTimeline.UserId, () => _timelineEntityFactory.Create<Group>(timeline), () => _timelineEntityFactory.Create<Activity>(timeline), googleCalendarTimeline.CalendarsToShow
                            , fromLocalTime, toLocalTime), new Folder[0], null);

                            onLoadComplete(new[] { timeline }
                                .ToDictionary(a => a, a => dayViewResult), null);
                        }
                        catch (Exception timelineException)
                        {
                            // Isolates the failure to this timeline, reporting a one-entry
                            // dictionary with a null result so the other timelines still load.
                            onLoadComplete(new[] { timeline }
                                .ToDictionary(a => a, a => (DayViewLoadResult)null), timelineException);
                        }
                    }
                }
                catch (Exception e)
                {
                    // Handles exceptions that escape the per-timeline handling, such as one thrown
                    // by onLoadComplete inside the inner catch, and reports every requested
                    // timeline with a null result.
                    onLoadComplete(timelinesWithTimestamps.Keys.ToDictionary(a => a, a => (DayViewLoadResult)null), e);
                }
            });
        }
    }
}
