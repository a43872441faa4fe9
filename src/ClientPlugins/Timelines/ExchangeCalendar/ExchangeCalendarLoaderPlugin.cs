/*
 * Wires the Exchange calendar timeline into the host from the plugin's constructor. It builds a
 * reportable TimelineType and registers factories for the timeline and its entities under
 * TimelineTypeName. It adds a source type with a help link, then registers a day view loader, an
 * add-source view model factory and an activity fetcher under that same name. Last, it registers
 * the Office 365 credential, authentication and calendar service types. Display names are given as
 * translator lambdas, so text is translated when it is read rather than at registration.
 */
using Finkit.ManicTime.Client.ActivityTimelines;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.ObjectBuilding;
using Finkit.ManicTime.Shared.Plugins;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using Finkit.ManicTime.Shared.Ioc;
using ClientPlugins.Timelines.ExchangeCalendar.Wizard;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    [Finkit.ManicTime.Shared.Plugins.Plugin]
    public class ExchangeCalendarLoaderPlugin
    {
        private readonly ITranslator translator;

        private const string DisplayNameKey = "ManicTime.Plugin.ExchangeCalendar.Name";

        public ExchangeCalendarLoaderPlugin(
            IServiceLocator serviceLocator,
            ITranslator translator,
            ITimelineTypeRegistry timelineTypeRegistry,
            ISourceTypeRegistry sourceTypeRegistry,
            IObjectBuilder objectBuilder,
            PluginContext pluginContext,
            IServiceRegistry serviceRegistry)
        {
            this.translator = translator;

            TimelineType timelineType = new TimelineType(
                pluginContext,
                ExchangeCalendarLoaderPluginConstants.TimelineTypeName,
                () => translator.Translate(DisplayNameKey));

            timelineType.HasReports = true;

            // Every timeline made by this factory shares the one timelineType instance. Its type
            // name and generic name are both TimelineTypeName, and its default display name is the
            // translated name followed by " (ManicTime/ExchangeCalendar)".
            timelineTypeRegistry.RegisterTimelineFactory(
                ExchangeCalendarLoaderPluginConstants.TimelineTypeName,
                ()
                    => new ExchangeCalendarTimeline(
                        timelineType,
                        ExchangeCalendarLoaderPluginConstants.TimelineTypeName,
                        ExchangeCalendarLoaderPluginConstants.TimelineTypeName,
                        timeline => translator.Translate(DisplayNameKey)
                        + " (" + ExchangeCalendarLoaderPluginConstants.SourceTypeName + ")"));

            // Entities for this timeline type are created as SingleGroupActivity instances with
            // null passed to the constructor.
            timelineTypeRegistry.RegisterTimelineEntityFactory(
                ExchangeCalendarLoaderPluginConstants.TimelineTypeName,
                () => new SingleGroupActivity(null));

            SourceType sourceType = new SourceType(
                ExchangeCalendarLoaderPluginConstants.TimelineTypeName,
                () => translator.Translate(DisplayNameKey),
                150);

            sourceTypeRegistry.Add(
                sourceType.SetHelpAddLink(
                    new WebLink(
                        () => translator.Translate("ManicTime.Plugin.ExchangeCalendar.HelpAddExchangeCalendarTimeline"),
                        WebTopics.HelpAddExchangeTimeline)));

            // The day view loader and the activity fetcher are built once here and reused. The
            // view model below is resolved from the service locator each time its lambda runs.
            sourceTypeRegistry.Register(
                ExchangeCalendarLoaderPluginConstants.TimelineTypeName,
                objectBuilder.Build<ExchangeCalendarDayViewLoader>());

            sourceTypeRegistry.Register(
                ExchangeCalendarLoaderPluginConstants.TimelineTypeName,
                () => serviceLocator.GetInstance<AddExchangeCalendarSourceTimelineViewModel>());

            sourceTypeRegistry.Register(
                ExchangeCalendarLoaderPluginConstants.TimelineTypeName,
                objectBuilder.Build<ExchangeCalendarActivityFetcher>());

            // Office365CalendarService, registered here, is the type the importer receives to
            // fetch Office 365 events.
            serviceRegistry.RegisterInstance<Office365Credentials>();
            serviceRegistry.RegisterInstance<Office365Authentication>();
            serviceRegistry.RegisterInstance<Office365CalendarService>();
        }
    }
}
