/*
 * Wires the Google Calendar timeline into the host, all inside the plugin constructor. It creates
 * and registers the shared calendar service and the importer, and builds a day-view loader. It
 * defines the timeline type and registers factories for timelines and entities. It also registers
 * the activity fetcher, the add-timeline wizard and the new-source button. The service and
 * importer are registered before the object builder builds the loader and the fetcher.
 */
using Finkit.ManicTime.Client.ActivityTimelines;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Plugins.Timelines.Settings;
using Finkit.ManicTime.Shared.Ioc;
using Finkit.ManicTime.Shared.ObjectBuilding;
using Finkit.ManicTime.Shared.Plugins;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using Finkit.ManicTime.Common;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    [Plugin]
    public class GoogleCalendarLoaderPlugin
    {
        /// <summary>
        /// The source and timeline type names are the same string. Every registration below keys on
        /// TimelineTypeName.
        /// </summary>
        public const string SourceTypeName = "ManicTime/GoogleCalendar";
        public const string TimelineTypeName = "ManicTime/GoogleCalendar";
        private const string PluginName = "ManicTime.Plugin.GoogleCalendar.Name";

        public GoogleCalendarLoaderPlugin(IServiceLocator serviceLocator,
            ITranslator translator,
            ITimelineTypeRegistry timelineTypeRegistry,
            ISourceTypeRegistry sourceTypeRegistry,
            IObjectBuilder objectBuilder,
            PluginContext pluginContext,
            IServiceRegistry serviceRegistry)
        {
            // A single service instance is built with the plugin's data folder as its token store
            // and registered at once, so the importer and the other consumers share it.
            var googleCalendarService = new GoogleCalendarService(pluginContext.DataFolder);
            serviceRegistry.RegisterInstance(googleCalendarService);
            serviceRegistry.RegisterInstance<GoogleCalendarImporter>();
            var dayViewLoader = objectBuilder.Build<GoogleCalendarDayViewLoader>();

            // The display name is a delegate, so it is translated each time it is requested rather
            // than once at startup.
            var timelineType = new TimelineType(pluginContext.Name, TimelineTypeName, () =>
            {
                return TranslatorExtensions.Get(translator, "GoogleCalendarTimelineName");
            }, canBeAssigned: true);

            timelineTypeRegistry.RegisterTimelineFactory(TimelineTypeName, () =>
            {
                // Each factory call creates a new timeline that shares the single timelineType
                // instance built above.
                return new GoogleCalendarTimeline(timelineType, TimelineTypeName, "GoogleCalendarTimelineDescription", timeline => timeline.Key);
            });

            // Timeline entities are created as SingleGroupActivity instances with a null argument.
            timelineTypeRegistry.RegisterTimelineEntityFactory(TimelineTypeName, () => new SingleGroupActivity(null));

            // One fetcher instance is built here and handed to the registry for every source of
            // this type.
            sourceTypeRegistry.RegisterSourceFactory(TimelineTypeName, objectBuilder.Build<GoogleCalendarActivityFetcher>());

            // The view model is passed as a method group, so the locator resolves an instance each
            // time the registry invokes the delegate.
            sourceTypeRegistry.RegisterModalTimelineWizardController(TimelineTypeName, serviceLocator.GetInstance<Wizard.AddGoogleCalendarTimelineViewModel>);

            // The button's label and description are translated lazily through delegates. Its
            // navigate action points at the help topic for adding a Google timeline.
            sourceTypeRegistry.RegisterWizardButton(
                new SourceType(TimelineTypeName, () => TranslatorExtensions.Get(translator, "GoogleCalendarSourceNewButtonName"), false)
                .SetNavigateButtonAction(WebTopics.HelpAddGoogleTimeline), "TimelineSourceNewButtonTooltip",
                () => TranslatorExtensions.Get(translator, "GoogleCalendarSourceNewButtonDescription")
            );

            // The day-view loader built earlier is tied to the same timelineType object that the
            // timeline factory uses.
            timelineTypeRegistry.RegisterLoaderFactory(timelineType, dayViewLoader);
        }
    }
}
