using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ClientPlugins.Timelines.GoogleCalendar;
using Finkit.ManicTime.Client.ActivityTimelines;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.ObjectBuilding;
using Finkit.ManicTime.Shared.Plugins;
using Google.Apis.Auth.OAuth2.Responses;
using Google.Apis.Util.Store;
using Xunit;

namespace Tests
{
    /// <summary>All tests that set GOOGLE_CALENDAR_DATA (process-wide) live in this one class.</summary>
    public class GoogleCalendarTests
    {
        private const string Type = GoogleCalendarLoaderPlugin.TimelineTypeName;

        /// <summary>
        /// The work calendar holds a cancelled event, an overnight deploy, an all-day event and one
        /// on a later day, so each filtering rule has a case to drop.
        /// </summary>
        private const string Data = @"{
  ""colors"": { ""calendar"": { ""1"": { ""background"": ""#ac725e"" }, ""2"": { ""background"": ""#4986e7"" } } },
  ""calendars"": [
    { ""id"": ""work"", ""summary"": ""Work"", ""colorId"": ""1"", ""backgroundColor"": ""#ac725e"", ""events"": [
      { ""summary"": ""Standup"", ""start"": { ""dateTime"": ""2026-12-14T09:00:00"" }, ""end"": { ""dateTime"": ""2026-12-14T10:00:00"" } },
      { ""summary"": ""Dropped"", ""status"": ""cancelled"", ""start"": { ""dateTime"": ""2026-12-14T11:00:00"" }, ""end"": { ""dateTime"": ""2026-12-14T12:00:00"" } },
      { ""summary"": ""Deploy"", ""start"": { ""dateTime"": ""2026-12-13T22:00:00"" }, ""end"": { ""dateTime"": ""2026-12-14T01:30:00"" } },
      { ""summary"": ""Holiday"", ""start"": { ""date"": ""2026-12-14"" }, ""end"": { ""date"": ""2026-12-15"" } },
      { ""summary"": ""Later"", ""start"": { ""dateTime"": ""2026-12-16T10:00:00"" }, ""end"": { ""dateTime"": ""2026-12-16T11:00:00"" } },
      { ""summary"": ""Review"", ""start"": { ""dateTime"": ""2026-12-14T14:00:00"" }, ""end"": { ""dateTime"": ""2026-12-14T15:30:00"" } } ] },
    { ""id"": ""home"", ""summary"": ""Home"", ""colorId"": ""2"", ""backgroundColor"": ""#4986e7"", ""events"": [
      { ""summary"": ""Dinner"", ""start"": { ""dateTime"": ""2026-12-14T18:00:00"" }, ""end"": { ""dateTime"": ""2026-12-14T19:00:00"" } },
      { ""summary"": ""Gym"", ""start"": { ""dateTime"": ""2026-12-15T08:00:00"" }, ""end"": { ""dateTime"": ""2026-12-15T09:00:00"" } } ] } ]
}";

        private static readonly DateTime Day = new DateTime(2026, 12, 14);

        /// <summary>
        /// Lazy runs this once for the whole class. The environment variables are set before the
        /// plugin loads, and every test shares this host.
        /// </summary>
        private static readonly Lazy<ObjectBuilder> Host = new(() =>
        {
            var folder = Path.Combine(Path.GetTempPath(), "google-tests-" + Guid.NewGuid());
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "calendar.json"), Data);
            Environment.SetEnvironmentVariable("GOOGLE_CALENDAR_DATA", Path.Combine(folder, "calendar.json"));
            Environment.SetEnvironmentVariable("GOOGLE_CALENDAR_CLIENT_ID", "test-client");
            Environment.SetEnvironmentVariable("GOOGLE_CALENDAR_CLIENT_SECRET", "test-secret");
            var host = PluginHost.Create(folder);
            PluginHost.Load(host, typeof(GoogleCalendarLoaderPlugin));
            // Stores a token for user "me" under the plugin's folder in the data folder, where the
            // service looks for it. With true, the path is used as given.
            new FileDataStore(Path.Combine(folder, "Plugins", typeof(GoogleCalendarLoaderPlugin).Namespace), true)
                .StoreAsync("me", new TokenResponse { AccessToken = "a", RefreshToken = "r", ExpiresInSeconds = 3600 }).Wait();
            return host;
        });

        private static GoogleCalendarTimeline NewTimeline(string userId, string[] calendars)
        {
            var timeline = (GoogleCalendarTimeline)Host.Value.GetInstance<TimelineTypeRegistry>().CreateTimeline(Type);
            timeline.UserId = userId;
            timeline.CalendarsToShow = calendars;
            return timeline;
        }

        private static (DayViewLoadResult Result, Exception Error) DayView(Timeline timeline, DateTime from, DateTime to)
        {
            var callbacks = new BlockingCollection<(DayViewLoadResult, Exception)>();
            Host.Value.GetInstance<TimelineTypeRegistry>().GetLoader(Type)
                .BeginLoad(new Dictionary<Timeline, object> { { timeline, null } }, from, to, (results, error) => callbacks.Add((results[timeline], error)));
            // Fails the test if no callback arrives within 30 seconds.
            Assert.True(callbacks.TryTake(out var callback, TimeSpan.FromSeconds(30)));
            return callback;
        }

        private static string Text(Activity a) => $"{a.StartTime:dd HH:mm}-{a.EndTime:dd HH:mm} {a.Details} {a.Group.Name}";

        private static Activity[] Import(GlobalAppSettings settings, DateTime from, DateTime to) =>
            new GoogleCalendarImporter(Host.Value.GetInstance<GoogleCalendarService>(), settings)
                .GetEvents("me", () => new Group(), () => new SingleGroupActivity(null), new[] { "work" }, from, to);

        [Fact]
        public void DayViewShowsTheChosenCalendarsTimedEventsClippedToTheRange()
        {
            var (result, error) = DayView(NewTimeline("me", new[] { "work" }), Day, Day.AddDays(1));

            Assert.Null(error);
            // Cancelled, all-day and out-of-range events are dropped. The deploy is clipped to
            // start at midnight, and the calendar's order is kept.
            Assert.Equal(new[] { "14 09:00-14 10:00 Standup Work", "14 00:00-14 01:30 Deploy Work", "14 14:00-14 15:30 Review Work" },
                result.Activities.Select(Text));
        }

        [Fact]
        public void SearchYieldsTheLaterDayFirstAndNewestStartFirstWithinADay()
        {
            var timeline = NewTimeline("me", null);
            // Days since the Unix epoch; 2026-12-14 is day 20801.
            var day = (int)(Day - DateTime.UnixEpoch).TotalDays;

            var activities = Host.Value.GetInstance<SourceTypeRegistry>().GetFetcher(Type).Enumerate(timeline, day, day + 1, null, false);

            // Days run from 01:00 UTC (the default duration threshold), so the deploy starts at 01:00.
            Assert.Equal(new[] { "15 08:00-15 09:00 Gym Home", "14 18:00-14 19:00 Dinner Home", "14 14:00-14 15:30 Review Work",
                "14 09:00-14 10:00 Standup Work", "14 01:00-14 01:30 Deploy Work" }, activities.Select(Text));
        }

        [Fact]
        public void EventsAreClippedAtBothEndsAndAllDayEventsAreSkipped()
        {
            // The range 09:30 to 14:30 clips the standup's start and the review's end. The deploy
            // ended at 01:30, so it is left out.
            var activities = Import(Host.Value.GetInstance<GlobalAppSettings>(), Day.AddHours(9.5), Day.AddHours(14.5));

            Assert.Equal(new[] { "14 09:30-14 10:00 Standup Work", "14 14:00-14 14:30 Review Work" }, activities.Select(Text));
        }

        [Fact]
        public void TheTimeZoneOffsetShiftsThePeriodEventsMustOverlap()
        {
            var folder = Path.Combine(Path.GetTempPath(), "google-settings-" + Guid.NewGuid());
            Directory.CreateDirectory(folder);
            // 120 means two hours, per the comment below.
            File.WriteAllText(Path.Combine(folder, "settings.json"), "{ \"DefaultTimezoneOffset\": 120 }");

            // Shifted by two hours the period starts at 02:00, after the deploy has ended.
            var activities = Import(new GlobalAppSettings(folder), Day, Day.AddDays(1));

            Assert.Equal(new[] { "Standup", "Review" }, activities.Select(a => a.Details));

            // Search passes UTC bounds; east of UTC, the standup starts (09:00 local) after the
            // period's end (08:30 UTC) read as a clock, yet inside the shifted period it is kept and clipped to.
            var zone = Environment.GetEnvironmentVariable("TZ");
            try
            {
                Environment.SetEnvironmentVariable("TZ", "Europe/Berlin");
                // Clearing the cache makes TimeZoneInfo.Local pick up the changed TZ.
                TimeZoneInfo.ClearCachedData();
                var utcDay = DateTime.SpecifyKind(Day, DateTimeKind.Utc);
                Assert.Equal(new[] { "14 09:00-14 10:00 Standup Work" }, Import(new GlobalAppSettings(folder), utcDay, utcDay.AddHours(8.5)).Select(Text));
            }
            finally
            {
                // Restored in finally so a failed assert cannot leave the zone changed for other
                // tests.
                Environment.SetEnvironmentVariable("TZ", zone);
                TimeZoneInfo.ClearCachedData();
            }
        }

        [Fact]
        public async System.Threading.Tasks.Task NoCalendarFilterKeepsEveryCalendarAndAnEmptyOneKeepsNone()
        {
            var service = Host.Value.GetInstance<GoogleCalendarService>();

            // A null filter keeps every calendar, in the order of the data.
            Assert.Equal(new[] { "Work", "Home" }, (await service.GetCalendarEvents("me", Day, Day.AddDays(1), null)).Select(g => g.Title));
            // An empty array is a filter that matches nothing; it is not read as no filter.
            Assert.Empty(await service.GetCalendarEvents("me", Day, Day.AddDays(1), new string[0]));
        }

        [Fact]
        public void WizardRaisesAChangeNoticeForTheStatusPanelsVisibility()
        {
            var page = Host.Value.Build<ClientPlugins.Timelines.GoogleCalendar.Wizard.AddGoogleCalendarTimelineViewModel>();
            var changed = new List<string>();
            page.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);

            page.ConnectionStatusVisible = true;

            Assert.Contains(nameof(page.ConnectionStatusVisible), changed);
        }

        [Fact]
        public void TimelineWithoutUserKeyGetsThePluginsErrorInTheDayViewCallback()
        {
            // A timeline without a user id gets a null result and the plugin's own error message.
            var (result, error) = DayView(NewTimeline(null, null), Day, Day.AddDays(1));

            Assert.Null(result);
            Assert.IsType<InvalidOperationException>(error);
            Assert.Equal(ClientPlugins_Timelines_GoogleCalendar.Resources.Resources.msgErrorMessage, error.Message);
        }
    }
}
