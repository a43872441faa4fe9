/*
 * Loads day view data for calendar timelines on a thread-pool thread, so BeginLoad returns before
 * any loading happens. Each timeline is queried over the requested local range with factories for
 * its groups and activities. The result is wrapped with an empty folder list and sent to the
 * callback separately, so the callback runs once per timeline on a background thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ClientPlugins.Timelines.OutlookCalendar.Query;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Folders;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;

namespace ClientPlugins.Timelines.OutlookCalendar
{
	public class OutlookCalendarDayViewLoader : IDayViewLoader
	{
		private readonly ITimelineEntityFactory timelineEntityFactory;
		private readonly GlobalAppSettings globalAppSettings;

        public OutlookCalendarDayViewLoader(ITimelineEntityFactory timelineEntityFactory, GlobalAppSettings globalAppSettings)
        {
            this.timelineEntityFactory = timelineEntityFactory;
            this.globalAppSettings = globalAppSettings;
        }

        public void BeginLoad(Dictionary<Timeline, object> timelinesWithTimestamps, DateTime fromLocalTime, DateTime toLocalTime, Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete)
		{
			System.Threading.ThreadPool.QueueUserWorkItem(delegate
				{
					try
					{
						foreach (var timeline in timelinesWithTimestamps.Keys)
						{
                            // A per-timeline catch lets one failing timeline report a null result
                            // with its exception while the remaining timelines still load.
                            try
                            {
                                var outlookCalendarTimeline = (OutlookCalendarTimeline) timeline;
                                onLoadComplete(new[] { timeline }.ToDictionary(t => t, t => new DayViewLoadResult(outlookCalendarTimeline.Query(() => timelineEntityFactory.Create<Group>(outlookCalendarTimeline),
                                    () => timelineEntityFactory.Create<Activity>(outlookCalendarTimeline), fromLocalTime, toLocalTime, OutlookCalendarTimeline.IntervalForSettings(globalAppSettings)), new Folder[]{}, null)), null);
                            }
                            catch (Exception ex)
                            {
                                onLoadComplete(new[] { timeline }.ToDictionary(t => t, t => (DayViewLoadResult)null), ex);
                            }
						}
					}
					catch (Exception ex)
					{
						// This also catches a callback that throws from the inner catch; it then
						// reports every timeline as null, including ones already delivered.
						onLoadComplete(timelinesWithTimestamps.Keys.ToDictionary(t => t, t => (DayViewLoadResult) null), ex);
					}
				});
		}
	}
}
