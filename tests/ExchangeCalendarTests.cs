using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using ClientPlugins.Timelines.ExchangeCalendar;
using Finkit.ManicTime.Client.ActivityTimelines;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.ObjectBuilding;
using Finkit.ManicTime.Shared.Plugins;
using Xunit;

namespace Tests
{
    public class ExchangeCalendarTests
    {
        private const string Type = ExchangeCalendarLoaderPluginConstants.TimelineTypeName;

        private static ObjectBuilder LoadPlugin()
        {
            var host = PluginHost.Create(Path.Combine(Path.GetTempPath(), "exchange-" + Guid.NewGuid()));
            PluginHost.Load(host, typeof(ExchangeCalendarLoaderPlugin));
            return host;
        }

        /// <summary>
        /// Reads a non-public property by reflection, because the credentials expose these values
        /// only internally.
        /// </summary>
        private static object Internal(object credentials, string name) =>
            typeof(Office365Credentials).GetProperty(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(credentials);

        [Fact]
        public void PluginRegistersLoaderFetcherSourceTypeAndServices()
        {
            var host = LoadPlugin();

            var timelineTypes = host.GetInstance<TimelineTypeRegistry>();
            var sourceTypes = host.GetInstance<SourceTypeRegistry>();
            Assert.IsType<ExchangeCalendarTimeline>(timelineTypes.CreateTimeline(Type));
            Assert.IsType<ExchangeCalendarDayViewLoader>(timelineTypes.GetLoader(Type));
            Assert.IsType<ExchangeCalendarActivityFetcher>(sourceTypes.GetFetcher(Type));
            Assert.Equal(WebTopics.HelpAddExchangeTimeline, sourceTypes.SourceTypes.Single(s => s.TypeName == Type).HelpTopic);
        }

        [Fact]
        public async Task DayViewAnswersEveryTimelineWithNullWhenNoOneIsSignedInOrADateIsMissingAndWithTheErrorWhenTheRequestFails()
        {
            var host = LoadPlugin();
            var registry = host.GetInstance<TimelineTypeRegistry>();
            // Two timelines, so the test can check that the callback answers every one, not just
            // the first.
            var timelines = new Dictionary<Timeline, object> { { registry.CreateTimeline(Type), null }, { registry.CreateTimeline(Type), null } };

            async Task<Exception> Load(DateTime from)
            {
                var done = new TaskCompletionSource<(Dictionary<Timeline, DayViewLoadResult>, Exception)>();
                // SetResult throws on a second call, so the loader must call back exactly once per
                // load.
                registry.GetLoader(Type).BeginLoad(timelines, from, new DateTime(2026, 12, 15), (results, error) => done.SetResult((results, error)));
                // Fails after 30 seconds instead of hanging when no callback comes.
                var (results, error) = await done.Task.WaitAsync(TimeSpan.FromSeconds(30));

                // Every timeline passed in is answered, in the same order.
                Assert.Equal(timelines.Keys.ToArray(), results.Keys.ToArray());
                Assert.All(results.Values, Assert.Null);
                return error;
            }

            Assert.Null(await Load(new DateTime(2026, 12, 14)));
            // A default from date counts as missing and gives no error either.
            Assert.Null(await Load(default));

            // Signed in, the request stops at the first hidden value; the callback still comes, with that error.
            var timeline = (ExchangeCalendarTimeline)timelines.Keys.First();
            timeline.ValidUntilUtc = "2026-12-14T10:00:00+00:00";
            timeline.AccessToken = "token";
            timeline.SerializedTokenCache = new[] { 1 };
            host.GetInstance<Office365Credentials>().SetGlobalCredentialsFromTimelineOptions(timeline);
            // GetBaseException unwraps to the innermost exception, whatever wraps it on the way.
            Assert.IsType<NotSupportedException>((await Load(new DateTime(2026, 12, 14))).GetBaseException());
        }

        [Fact]
        public void CredentialsReloadFromTheTimeline()
        {
            var host = LoadPlugin();
            var timeline = (ExchangeCalendarTimeline)host.GetInstance<TimelineTypeRegistry>().CreateTimeline(Type);
            timeline.ValidUntilUtc = "2026-12-14T10:00:00+00:00";
            timeline.AccessToken = "token";
            // 1, 127 and 255 cover the low, middle and top of the byte range, so the int-to-byte
            // conversion is checked at both ends.
            timeline.SerializedTokenCache = new[] { 1, 127, 255 };
            timeline.SerializedTokenCacheFormat = ExchangeCalendarConstants.TokenCacheSerializerVersion;
            var credentials = host.GetInstance<Office365Credentials>();
            Assert.False(host.GetInstance<Office365CalendarService>().IsUserLoggedIn());

            credentials.SetGlobalCredentialsFromTimelineOptions(timeline);

            Assert.True(host.GetInstance<Office365CalendarService>().IsUserLoggedIn());
            // The ISO string with its offset becomes 10:00 UTC.
            Assert.Equal(new DateTimeOffset(2026, 12, 14, 10, 0, 0, TimeSpan.Zero), Internal(credentials, "ValidUntilUtc"));
            Assert.Equal(new byte[] { 1, 127, 255 }, Internal(credentials, "SerializedTokenCache"));
            Assert.Equal("MsalV3", Internal(credentials, "TokenCacheFormat"));

            // An unparsable date does not throw; it gives DateTimeOffset.MinValue.
            timeline.ValidUntilUtc = "not a date";
            credentials.SetGlobalCredentialsFromTimelineOptions(timeline);
            Assert.Equal(DateTimeOffset.MinValue, Internal(credentials, "ValidUntilUtc"));
        }

        private static Office365CalendarEvent Event(List<object> categories = null, List<object> attendees = null, object meetingUrl = null,
            bool allDay = false, string showAs = "busy") =>
            new Office365CalendarEvent(new Office365CalendarItem
            {
                categories = categories, attendees = attendees, onlineMeetingUrl = meetingUrl, isAllDay = allDay, showAs = showAs,
                start = new Office365CalendarItem.Start { dateTime = new DateTime(2026, 12, 14, 9, 0, 0), timeZone = "Pacific Standard Time" },
                end = new Office365CalendarItem.End { dateTime = new DateTime(2026, 12, 14, 17, 30, 0), timeZone = "UTC" },
            });

        [Fact]
        public void EventTimesAreTheWallClockOfTheirTimeZone()
        {
            var calendarEvent = Event();

            // 09:00 Pacific Standard Time is UTC-8 in December, so 17:00 UTC. The end, 17:30 UTC,
            // is 30 minutes later.
            Assert.Equal(new DateTimeOffset(2026, 12, 14, 17, 0, 0, TimeSpan.Zero), calendarEvent.Start);
            Assert.Equal(TimeSpan.FromMinutes(30), calendarEvent.End - calendarEvent.Start);
        }

        [Fact]
        public void StudyComesFromTheCategoryAndOutFromAllDayOrOutOfOffice()
        {
            // One category of "study" among others is enough.
            Assert.True(Event(categories: new List<object> { "Work", "study" }).IsStudySession);
            Assert.False(Event(categories: new List<object> { "Work" }).IsStudySession);
            Assert.False(Event().IsStudySession);

            Assert.True(Event(allDay: true).IsAllDayOrOutOfOffice);
            Assert.True(Event(showAs: "oof").IsAllDayOrOutOfOffice);
            Assert.False(Event().IsAllDayOrOutOfOffice);
        }

        [Fact]
        public void AnEventWithAttendeesIsACallOnlineAndAMeetingOtherwise()
        {
            var attendees = new List<object> { "attendee" };

            Assert.Null(Event().FormatAsMeetingOrCallFromTheUsersPerspective());
            // An empty attendee list is neither a meeting nor a call, even with a meeting URL.
            Assert.Null(Event(attendees: new List<object>(), meetingUrl: "https://meet").FormatAsMeetingOrCallFromTheUsersPerspective());
            Assert.Equal("Meeting", Event(attendees: attendees).FormatAsMeetingOrCallFromTheUsersPerspective());
            Assert.Equal("Call", Event(attendees: attendees, meetingUrl: "https://meet").FormatAsMeetingOrCallFromTheUsersPerspective());
        }
    }
}
