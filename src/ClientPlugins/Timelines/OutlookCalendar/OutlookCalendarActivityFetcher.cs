/*
 * Yields the calendar activities for a timeline one day at a time, from endDate back to startDate,
 * newest first within each day, so the whole sequence runs newest first. Each day is a separate
 * call to the timeline's Query, with factories that create groups and activities bound to that
 * timeline. The interval comes from the global settings once per enumeration.
 */
using System.Collections.Generic;
using System.Linq;
using ClientPlugins.Timelines.OutlookCalendar.Query;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Activities.Additionaldata;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Extensions;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.UserInteraction;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    public class OutlookCalendarActivityFetcher : IActivityFetcher
    {
        private readonly ITimelineEntityFactory timelineEntityFactory;
        private readonly GlobalAppSettings globalAppSettings;

        public OutlookCalendarActivityFetcher(ITimelineEntityFactory timelineEntityFactory, GlobalAppSettings globalAppSettings)
        {
            this.timelineEntityFactory = timelineEntityFactory;
            this.globalAppSettings = globalAppSettings;
        }

        public IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string query, bool matchAdditionalData)
        {
            var interval = OutlookCalendarTimeline.IntervalForSettings(globalAppSettings);

            // Both ends are inclusive, so startDate 10 and endDate 12 queries days 12, 11 and 10;
            // if startDate exceeds endDate, nothing is yielded.
            for (var day = endDate; day >= startDate; day--)
            {
                // Because the method is an iterator, a timeline of another type throws
                // InvalidCastException only when enumeration reaches this line.
                var outlookCalendarTimeline = (OutlookCalendarTimeline) timeline;

                // The bounds are day and day + 1 under the same interval, so each query covers
                // exactly one day.
                var activities = outlookCalendarTimeline.Query(() => timelineEntityFactory.Create<Group>(outlookCalendarTimeline), () => timelineEntityFactory.Create<Activity>(outlookCalendarTimeline), OutlookCalendarTimeInterval.Day(day, interval), OutlookCalendarTimeInterval.Day(day + 1, interval), interval);

                foreach (var activity in activities.OrderByDescending(a => a.LocalStartTime))
                {
                    yield return activity;
                }
            }
        }
    }
}
