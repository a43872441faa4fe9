/*
 * Registers the Outlook calendar integration with the host when the plugin is constructed: a
 * timeline type, factories for its timelines and entities, a source type with its editor, an
 * importer, a wizard and a wizard step factory, all keyed by TimelineTypeName. Display names are
 * passed as lambdas over the translator, so they are looked up each time they are needed rather
 * than once here. Nothing else runs after construction.
 */
using ClientPlugins.Timelines.OutlookCalendar.Wizard;
using Finkit.ManicTime.Client.ActivityTimelines;
using Finkit.ManicTime.Client.Plugins.ApplicationEvents;
using Finkit.ManicTime.Client.Plugins.ImportDataWizardSteps;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.Ioc;
using Finkit.ManicTime.Shared.ObjectBuilding;
using Finkit.ManicTime.Shared.Plugins;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    [Finkit.ManicTime.Shared.Plugins.Plugin]
    public class OutlookCalendarLoaderPlugin
    {
        readonly private Finkit.ManicTime.Plugins.ITranslator translator;
        const string NameResourceKey = "ManicTime.Plugin.OutlookCalendar.Name";
        public const string SourceTypeName = "ManicTime/OutlookCalendar";
        public const string TimelineTypeName = "ManicTime/OutlookCalendar";

        public OutlookCalendarLoaderPlugin(IServiceLocator serviceLocator, Finkit.ManicTime.Plugins.ITranslator translator, ITimelineTypeRegistry timelineTypeRegistry,
            ISourceTypeRegistry sourceTypeRegistry, IObjectBuilder objectBuilder, PluginContext pluginContext)
        {
            this.translator = translator;
            TimelineType outlookCalendarTimelineType = new TimelineType(pluginContext, TimelineTypeName, () => this.translator.GetString(NameResourceKey));
            timelineTypeRegistry.RegisterTimelineType(outlookCalendarTimelineType, true);

            // One loader instance is built here and later registered as the wizard step factory
            // for this type.
            OutlookCalendarDayViewLoader outlookCalendarLoader = objectBuilder.Build<OutlookCalendarDayViewLoader>();

            // Each timeline the factory creates shares the single timeline type instance
            // registered above; the final lambda returns the Name of the item it is given.
            timelineTypeRegistry.RegisterTimelineFactory<OutlookCalendarTimeline>(TimelineTypeName, () => new OutlookCalendarTimeline(
                outlookCalendarTimelineType,
                TimelineTypeName,
                StringTable.GetString(27955),
                (t) => t.Name));

            timelineTypeRegistry.RegisterTimelineEntityFactory<SingleGroupActivity>(TimelineTypeName, () => new SingleGroupActivity(null));

            sourceTypeRegistry.RegisterSourceType(
                new SourceType(TimelineTypeName, () => this.translator.GetString("Client.SourceType.Add.Connection.Calendar"), 4)
                    .AddHelpLink(WebTopics.HelpAddOutlookTimeline, translator.GetString("ManicTime.Plugin.OutlookCalendar.Settings.Name")),
                new RunWizardSourceTypeEditor(() => translator.GetString("Client.Views.ActivitySourceEditorScreen.DefaultDescription"), () => translator.GetString("ManicTime.Plugin.OutlookCalendar.Settings.Name")));

            // The importer is built once and the same instance serves every import of this type.
            sourceTypeRegistry.RegisterImporter(TimelineTypeName, objectBuilder.Build<OutlookCalendarActivityFetcher>());

            // The wizard view model is resolved from the service locator on each request rather
            // than built up front.
            sourceTypeRegistry.RegisterWizard<AddOutlookCalendarSourceTimelineViewModel>(TimelineTypeName, () => serviceLocator.GetInstance<AddOutlookCalendarSourceTimelineViewModel>());

#pragma warning disable CS0612
            sourceTypeRegistry.RegisterWizardStepFactory(TimelineTypeName, outlookCalendarLoader);
#pragma warning restore CS0612
        }
    }
}
