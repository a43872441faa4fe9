using System;
using System.IO;
using System.Linq;
using ClientPlugins.Timelines.OutlookCalendar;
using ClientPlugins.Timelines.OutlookCalendar.Query;
using Finkit.ManicTime.Client.ActivityTimelines;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Plugins;
using Xunit;

namespace Tests
{
    public class OutlookCalendarTests
    {
        private const string Type = OutlookCalendarLoaderPlugin.TimelineTypeName;

        private static string NewFolder() => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "outlook-" + Guid.NewGuid())).FullName;

        [Fact]
        public void PluginRegistersLoaderFetcherEntitiesAndSourceTypeUnderItsTypeName()
        {
            var host = PluginHost.Create(NewFolder());
            PluginHost.Load(host, typeof(OutlookCalendarLoaderPlugin));

            var timelineTypes = host.GetInstance<TimelineTypeRegistry>();
            var sourceTypes = host.GetInstance<SourceTypeRegistry>();
            Assert.IsType<OutlookCalendarDayViewLoader>(timelineTypes.GetLoader(Type));
            Assert.IsType<SingleGroupActivity>(timelineTypes.CreateEntity(Type));
            Assert.IsType<OutlookCalendarActivityFetcher>(sourceTypes.GetFetcher(Type));
            Assert.Equal(WebTopics.HelpAddOutlookTimeline, sourceTypes.SourceTypes.Single(s => s.TypeName == Type).HelpTopic);
        }

        [Fact]
        public void GroupsKeepOneDefaultAndTheFirstCategoryDecides()
        {
            var work = new Group { Name = "Work" };
            var firstCalendar = new Group { Name = "Calendar" };
            var secondCalendar = new Group { Name = "Shared/Calendar" };
            var groups = new OutlookGroups { work };
            // A second default replaces the first, so only one default group is in the collection.
            groups.SetDefaultGroup(firstCalendar);
            groups.SetDefaultGroup(secondCalendar);

            Assert.Equal(new[] { work, secondCalendar }, groups);
            Assert.Same(work, groups.GetGroup("Work; Travel"));
            // Only the first category counts. Travel has no group, so the default is used even
            // though Work follows.
            Assert.Same(secondCalendar, groups.GetGroup("Travel; Work"));
            // A blank or null category list falls back to the default group.
            Assert.Same(secondCalendar, groups.GetGroup(" "));
            Assert.Same(secondCalendar, groups.GetGroup(null));
        }

        [Fact]
        public void GroupLookupWithoutADefaultThrows()
        {
            var groups = new OutlookGroups { new Group { Name = "Work" } };

            // Assert.Throws checks the exact type, so a subclass of Exception would fail this
            // test.
            Assert.Throws<Exception>(() => groups.GetGroup("Work"));
        }

        [Fact]
        public void SearchDaysStartAtTheDayStartOfTheSettings()
        {
            var folder = NewFolder();
            // A threshold of 4:30 makes each search day start at 04:30.
            File.WriteAllText(Path.Combine(folder, "settings.json"), "{\"DefaultDurationThreshold\":\"4:30\"}");

            var interval = OutlookCalendarTimeline.IntervalForSettings(new GlobalAppSettings(folder));

            // Day 20801 since the Unix epoch is 2026-12-14, so the day starts at 04:30 that date.
            Assert.Equal(new DateTime(2026, 12, 14, 4, 30, 0), OutlookCalendarTimeInterval.Day(20801, interval));
            // Without a settings file, the day start defaults to one hour.
            Assert.Equal(TimeSpan.FromHours(1), OutlookCalendarTimeline.IntervalForSettings(new GlobalAppSettings(NewFolder())));
        }
    }
}
