// Stand-in for the host client: timelines, their entities, and the registries that keep the
// timeline types, factories, day-view loaders and activity fetchers plug-ins register. Plain,
// not the real host; registries keep what is registered and hand it back by type name.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Folders;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Plugins;

namespace Finkit.ManicTime.Plugins.Timelines
{
    public class TimelineType
    {
        public TimelineType(string pluginName, string typeName, Func<string> getDisplayName, bool canBeAssigned = false)
        {
            TypeName = typeName;
        }

        public TimelineType(PluginContext pluginContext, string typeName, Func<string> getDisplayName)
            : this(pluginContext.Name, typeName, getDisplayName)
        {
        }

        public string TypeName { get; }
        public bool HasReports { get; set; }
    }

    /// <summary>A timeline; its settings live in Properties under string keys.</summary>
    public class Timeline
    {
        public Timeline(TimelineType timelineType, string typeName, string genericTypeName, Func<Timeline, string> getDefaultDisplayName)
        {
            TypeName = typeName;
        }

        public Dictionary<string, object> Properties { get; } = new Dictionary<string, object>();
        public string Key { get; set; } = Guid.NewGuid().ToString();
        public string TypeName { get; set; }
        public string Name { get; set; }
        public string Title { get => Name; set => Name = value; }
        public string Description { get; set; }
        public TimeSpan UpdateInterval { get; set; }
        public long Version { get; set; }
        /// <summary>Where the next refresh goes on from; empty starts over.</summary>
        public string SyncToken { get; set; }

        public T GetPropertyValueOrDefault<T>(string key) =>
            Properties.TryGetValue(key, out var value) && value is T typed ? typed : default;

        public void SetPropertyValue(string key, object value) => Properties[key] = value;
    }

    public interface ITimelineTypeRegistry
    {
        void RegisterTimelineType(TimelineType timelineType, bool visible);
        void RegisterTimelineFactory(string typeName, Func<Timeline> factory);
        void RegisterTimelineFactory<T>(string typeName, Func<T> factory) where T : Timeline;
        void RegisterTimelineEntityFactory<T>(string typeName, Func<T> factory) where T : class;
        void RegisterLoaderFactory(TimelineType timelineType, IDayViewLoader loader);
    }

    public class TimelineTypeRegistry : ITimelineTypeRegistry
    {
        private readonly Dictionary<string, Func<Timeline>> timelineFactories = new Dictionary<string, Func<Timeline>>();
        private readonly Dictionary<string, Func<object>> entityFactories = new Dictionary<string, Func<object>>();
        private readonly Dictionary<string, IDayViewLoader> loaders = new Dictionary<string, IDayViewLoader>();

        public void RegisterTimelineType(TimelineType timelineType, bool visible)
        {
            RegistrationLog.Add($"timeline type {timelineType.TypeName}");
        }

        public void RegisterTimelineFactory(string typeName, Func<Timeline> factory)
        {
            timelineFactories[typeName] = factory;
            RegistrationLog.Add($"timeline factory {typeName}");
        }

        public void RegisterTimelineFactory<T>(string typeName, Func<T> factory) where T : Timeline =>
            RegisterTimelineFactory(typeName, () => (Timeline)factory());

        public void RegisterTimelineEntityFactory<T>(string typeName, Func<T> factory) where T : class
        {
            entityFactories[typeName] = factory;
            RegistrationLog.Add($"entity factory {typeName}: {typeof(T).Name}");
        }

        public void RegisterLoaderFactory(TimelineType timelineType, IDayViewLoader loader) => AddLoader(timelineType.TypeName, loader);

        public Timeline CreateTimeline(string typeName) =>
            timelineFactories.TryGetValue(typeName, out var factory) ? factory() : throw new KeyNotFoundException($"No timeline factory for {typeName}.");

        public object CreateEntity(string typeName) =>
            entityFactories.TryGetValue(typeName, out var factory) ? factory() : throw new KeyNotFoundException($"No entity factory for {typeName}.");

        public IDayViewLoader GetLoader(string typeName) => loaders.GetValueOrDefault(typeName);

        internal void AddLoader(string typeName, IDayViewLoader loader)
        {
            loaders[typeName] = loader;
            RegistrationLog.Add($"day-view loader {typeName}: {loader.GetType().Name}");
        }
    }
}

namespace Finkit.ManicTime.Plugins
{
    public interface ITimelineEntityFactory
    {
        T Create<T>(Timeline timeline) where T : class;
    }

    /// <summary>Creates groups plainly and activities through the factory registered for the timeline's type.</summary>
    public class TimelineEntityFactory : ITimelineEntityFactory
    {
        private readonly TimelineTypeRegistry registry;

        public TimelineEntityFactory(TimelineTypeRegistry registry)
        {
            this.registry = registry;
        }

        public T Create<T>(Timeline timeline) where T : class
        {
            if (typeof(T) == typeof(Group))
                return (T)(object)new Group();
            return (T)registry.CreateEntity(timeline.TypeName);
        }
    }

    public static class EntityExtensions
    {
        /// <summary>Sets the property the expression names, and hands the entity back.</summary>
        public static T Set<T, TValue>(this T entity, Expression<Func<T, TValue>> property, TValue value) where T : class
        {
            var member = (PropertyInfo)((MemberExpression)property.Body).Member;
            member.SetValue(entity, value);
            return entity;
        }
    }
}

namespace Finkit.ManicTime.Plugins.Groups
{
    public class Group
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public Finkit.ManicTime.Plugins.Icons.Icon Icon { get; set; }
        public int ColorArgb { get; set; }
        public string ExternalKeyOrName { get; set; }
        public string ParentExternalKeyOrName { get; set; }
    }
}

namespace Finkit.ManicTime.Plugins.Icons
{
    public class Icon
    {
        public static Icon MakeColored(double hue) => new Icon();
    }
}

namespace Finkit.ManicTime.Plugins.Folders
{
    public class Folder
    {
        public string Name { get; set; }
    }
}

namespace Finkit.ManicTime.Plugins.Activities
{
    /// <summary>An activity on a timeline; Start and End are the local start and end times.</summary>
    public partial class Activity
    {
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public DateTime Start { get => StartTime; set => StartTime = value; }
        public DateTime End { get => EndTime; set => EndTime = value; }
        public DateTime LocalStartTime => StartTime;
        public DateTime UtcStartTime => StartTime.ToUniversalTime();
        public string Name { get; set; }
        public string Title { get; set; }
        public string Details { get; set; }
        public string Comment { get; set; }
        public string Notes { get; set; }
        public string TagKeywords { get; set; }
        public string[] Tags { get; set; }
        public Group Group { get; set; }
        public bool FillGapOnly { get; set; }
        public bool IsAllDay { get; set; }
        public string ExternalKeyOrName { get; set; }
        public string Note { get => Notes; set => Notes = value; }

        public void SetGroup(Group group) => Group = group;

        /// <summary>Sets start (Unix seconds), duration, group, name and tags at once.</summary>
        public Activity Set(long startUnixSeconds, long durationSeconds, Group group, string name, params string[] tags)
        {
            StartTime = DateTimeOffset.FromUnixTimeSeconds(startUnixSeconds).LocalDateTime;
            EndTime = StartTime.AddSeconds(durationSeconds);
            Group = group;
            Name = name;
            Tags = tags;
            return this;
        }
    }

    /// <summary>A plain activity; the name selector it is given is not kept.</summary>
    public class SingleGroupActivity : Activity
    {
        public SingleGroupActivity(Func<Activity, string> getName)
        {
        }
    }
}

namespace Finkit.ManicTime.Client.Views.DayView
{
    public class DayViewLoadResult
    {
        public DayViewLoadResult(Activity[] activities, Folder[] folders, object timestamp)
        {
            Activities = activities;
        }

        public Activity[] Activities { get; }
    }

    public interface IDayViewLoader
    {
        void BeginLoad(Dictionary<Timeline, object> timelinesWithTimestamps, DateTime fromLocalTime, DateTime toLocalTime,
            Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete);
    }
}

namespace Finkit.ManicTime.Client.Plugins
{
    /// <summary>Search: the activities of a timeline over days counted from 1970-01-01.</summary>
    public interface IActivityFetcher
    {
        IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string query, bool matchAdditionalData);
    }
}

namespace Finkit.ManicTime.Client.ActivityTimelines
{
    /// <summary>A kind of source the user can add a timeline from, with its help link.</summary>
    public class SourceType
    {
        public SourceType(string typeName, Func<string> getDisplayName, int order)
        {
            TypeName = typeName;
        }

        public SourceType(string typeName, Func<string> getDisplayName, bool isHidden)
            : this(typeName, getDisplayName, 0)
        {
        }

        public string TypeName { get; }
        public string HelpTopic { get; private set; }

        public SourceType SetNavigateButtonAction(string helpTopic)
        {
            HelpTopic = helpTopic;
            return this;
        }

        public SourceType SetHelpAddLink(WebLink link)
        {
            HelpTopic = link.Topic;
            return this;
        }

        public SourceType AddHelpLink(string helpTopic, string text)
        {
            HelpTopic = helpTopic;
            return this;
        }
    }

    public class WebLink
    {
        public WebLink(Func<string> getText, string topic)
        {
            Topic = topic;
        }

        public string Topic { get; }
    }

    public class Logger
    {
        public static readonly Logger Instance = new Logger();

        public void Error(Exception exception) => System.Diagnostics.Trace.WriteLine(exception);
    }

    public partial interface ISourceTypeRegistry
    {
        void Register(string typeName, IDayViewLoader loader);
        void Register(string typeName, IActivityFetcher fetcher);
        void Register(string typeName, Func<object> wizard);
    }

    public partial interface ISourceTypeRegistry
    {
        void RegisterSourceFactory(string typeName, IActivityFetcher fetcher);
        void RegisterImporter(string typeName, IActivityFetcher fetcher);
        void RegisterModalTimelineWizardController(string typeName, Func<object> wizard);
        void RegisterWizard<T>(string typeName, Func<T> wizard) where T : class;
        [Obsolete]
        void RegisterWizardStepFactory(string typeName, IDayViewLoader loader);
        void RegisterWizardButton(SourceType sourceType, string tooltipKey, Func<string> getDescription);
        void RegisterSourceType(SourceType sourceType, object editor);
        void Add(SourceType sourceType);
    }

    public partial class SourceTypeRegistry : ISourceTypeRegistry
    {
        private readonly TimelineTypeRegistry timelineTypeRegistry;
        private readonly Dictionary<string, IActivityFetcher> fetchers = new Dictionary<string, IActivityFetcher>();
        private readonly Dictionary<string, Func<object>> wizards = new Dictionary<string, Func<object>>();

        public SourceTypeRegistry(TimelineTypeRegistry timelineTypeRegistry)
        {
            this.timelineTypeRegistry = timelineTypeRegistry;
        }

        public void Register(string typeName, IDayViewLoader loader) => timelineTypeRegistry.AddLoader(typeName, loader);

        public void Register(string typeName, IActivityFetcher fetcher)
        {
            fetchers[typeName] = fetcher;
            RegistrationLog.Add($"activity fetcher {typeName}: {fetcher.GetType().Name}");
        }

        public void Register(string typeName, Func<object> wizard)
        {
            wizards[typeName] = wizard;
            RegistrationLog.Add($"wizard {typeName}");
        }

        public void RegisterSourceFactory(string typeName, IActivityFetcher fetcher) => Register(typeName, fetcher);

        public void RegisterImporter(string typeName, IActivityFetcher fetcher) => Register(typeName, fetcher);

        public void RegisterModalTimelineWizardController(string typeName, Func<object> wizard) => Register(typeName, wizard);

        public void RegisterWizard<T>(string typeName, Func<T> wizard) where T : class => Register(typeName, () => wizard());

        /// <summary>Hands the host the day-view loader of the type.</summary>
        [Obsolete]
        public void RegisterWizardStepFactory(string typeName, IDayViewLoader loader) => Register(typeName, loader);

        public void RegisterWizardButton(SourceType sourceType, string tooltipKey, Func<string> getDescription) => Add(sourceType);

        public void RegisterSourceType(SourceType sourceType, object editor) => Add(sourceType);

        public void Add(SourceType sourceType)
        {
            SourceTypes.Add(sourceType);
            RegistrationLog.Add($"source type {sourceType.TypeName}{(sourceType.HelpTopic == null ? "" : ", help " + sourceType.HelpTopic)}");
        }

        public List<SourceType> SourceTypes { get; } = new List<SourceType>();

        public IActivityFetcher GetFetcher(string typeName) => fetchers.GetValueOrDefault(typeName);
    }
}

namespace Finkit.ManicTime.Client.Plugins.ImportDataWizardSteps
{
    /// <summary>The editor of a source type that runs its add-timeline wizard.</summary>
    public class RunWizardSourceTypeEditor
    {
        public RunWizardSourceTypeEditor(Func<string> getDescription, Func<string> getName)
        {
        }
    }
}
