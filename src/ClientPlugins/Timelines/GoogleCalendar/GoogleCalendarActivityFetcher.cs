/*
 * Enumerates the timeline's Google Calendar activities one day at a time, from endDate back to
 * startDate, and yields them newest first. For each day it asks the importer for events in a
 * one-day window shifted by the default duration threshold setting. It also hands the importer
 * factory callbacks that create group and activity entities for this timeline.
 */
using System;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Collections;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using System.Collections.Generic;
using Finkit.ManicTime.Plugins.Activities;
using System.Linq;
using Finkit.ManicTime.Plugins.Groups;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    /// <summary>
    /// Implementation of <see cref="IActivityFetcher"/> to inject google calendar data into the timeline.
    /// </summary>
    public class GoogleCalendarActivityFetcher : IActivityFetcher
    {
        private readonly ITimelineEntityFactory _timelineEntityFactory;
        private readonly GoogleCalendarImporter _googleCalendarImporter;
        private readonly GlobalAppSettings _globalAppSettings;

        public GoogleCalendarActivityFetcher(ITimelineEntityFactory timelineEntityFactory,
            GoogleCalendarImporter googleCalendarImporter, GlobalAppSettings globalAppSettings)
        {
            _timelineEntityFactory = timelineEntityFactory;
            _googleCalendarImporter = googleCalendarImporter;
            _globalAppSettings = globalAppSettings;
        }

        public IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string? query,
            bool matchAdditionalData)
        {
            // A null setting falls back to "1:0", which TimeSpan.Parse reads as one hour; a
            // non-null value that is not a valid TimeSpan makes Parse throw on the first MoveNext.
            var offset = TimeSpan.Parse(_globalAppSettings.DefaultDurationThreshold.Value ?? "1:0");

            // Both ends are inclusive and the loop counts down, so days come out newest first; if
            // startDate is greater than endDate, nothing is yielded.
            for (int date = endDate; date >= startDate; date--)
            {
                // Throws InvalidCastException if the fetcher is given any other kind of timeline.
                var googleCalendarTimeline = (GoogleCalendarTimeline)timeline;
                var activities = _googleCalendarImporter.GetEvents(googleCalendarTimeline.UserId,
                    () => _timelineEntityFactory.Create<Group>(timeline),
                    () => _timelineEntityFactory.Create<Activity>(timeline),
                    googleCalendarTimeline.CalendarsToShow,
                    date.ToDateTimeOffsetDateFrom19700101UtcDate().Add(offset),
                    (date + 1).ToDateTimeOffsetDateFrom19700101UtcDate().Add(offset)
                );

                // Sorting within a day while walking days backwards keeps the whole sequence in
                // descending start-time order.
                foreach (var item in activities.OrderByDescending(a => a.StartTime))
                    yield return item;
            }
        }
    }
}
