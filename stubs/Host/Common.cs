// Stand-in for the host client: help topics, constants, the timeline factory, the timeline
// message client, error reporting and small helpers. Plain, not the real host.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Finkit.ManicTime.Plugins.Timelines;

namespace Finkit.ManicTime.Common
{
    /// <summary>Topics of the host's help pages.</summary>
    public static class WebTopics
    {
        public const string HelpAddExchangeTimeline = "help/add-exchange-timeline";
        public const string HelpAddGoogleTimeline = "help/add-google-timeline";
        public const string HelpAddOutlookTimeline = "help/add-outlook-timeline";
    }

    public static class Constants
    {
        public static class Basic
        {
            public const int OneTimeline = 1;
        }
    }
}

namespace Finkit.ManicTime.Common.Core
{
    public interface ITimelineFactory
    {
        Timeline GetTimelineOfType(string typeName, string name);
        Timeline AddNew(string typeName, string name);
    }

    /// <summary>Creates timelines through the factory registered for their type name.</summary>
    public class TimelineFactory : ITimelineFactory
    {
        public static readonly TimeSpan DefaultUpdateInterval = TimeSpan.FromMinutes(5);

        private readonly TimelineTypeRegistry registry;

        public TimelineFactory(TimelineTypeRegistry registry)
        {
            this.registry = registry;
        }

        public Timeline GetTimelineOfType(string typeName, string name)
        {
            var timeline = registry.CreateTimeline(typeName);
            timeline.Name = name;
            return timeline;
        }

        public Timeline AddNew(string typeName, string name) => GetTimelineOfType(typeName, name);
    }
}

namespace Finkit.ManicTime.Common.Servers.Repositories
{
    /// <summary>The host's password protection service; the plug-ins only carry it.</summary>
    public interface IPE
    {
    }

    public class PE : IPE
    {
    }

    public static class Clock
    {
        public static DateTimeOffset Now() => DateTimeOffset.Now;
    }
}

namespace Finkit.ManicTime.Common.ExceptionManagment
{
    public static class ErrorPage
    {
        public static void ShowError(Exception exception) => System.Diagnostics.Trace.WriteLine(exception);
    }
}

namespace Finkit.ManicTime.Client.Timelines.Messaging
{
    /// <summary>Sends timeline changes to the host's store; here the store is the timeline itself.</summary>
    public class TimelinesMessageClient
    {
        public Task<Timeline> UpdateTimelineAsync(Timeline timeline, CancellationToken cancellationToken)
        {
            timeline.Version++;
            return Task.FromResult(timeline);
        }
    }
}

namespace Finkit.ManicTime.Shared.Helpers
{
    public static class EnumerableHelpers
    {
        public static void Each<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
                action(item);
        }
    }
}

namespace Finkit.ManicTime.Shared.Extensions
{
    public static class TextExtensions
    {
        public static bool IsEmpty(this string text) => string.IsNullOrEmpty(text);

        public static string NullIfEmpty(this string text) => string.IsNullOrEmpty(text) ? null : text;

        public static TimeSpan MinutesTimeSpan(this int minutes) => TimeSpan.FromMinutes(minutes);

        /// <summary>Whole minutes, as the wizard's interval field shows them.</summary>
        public static string ToLocalizedString(this TimeSpan interval) =>
            ((int)interval.TotalMinutes).ToString(CultureInfo.CurrentCulture);
    }
}
