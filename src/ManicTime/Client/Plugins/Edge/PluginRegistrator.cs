/*
 * When constructed, registers one Edge document retriever, built with the logger factory, and one
 * Edge application status provider as single instances in the given service registry.
 */
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Finkit.ManicTime.Shared.Plugins;
using Microsoft.Extensions.Logging;

namespace ManicTime.Client.Plugins.Edge
{
    [Plugin]
    public class PluginRegistrator
    {
        public PluginRegistrator(IServiceRegistry serviceRegistry, ILoggerFactory loggerFactory)
        {
            serviceRegistry.RegisterInstance<IDocumentRetreiver>(new EdgeDocumentRetreiver(loggerFactory));
            serviceRegistry.RegisterInstance<IApplicationStatusProvider>(new EdgeApplicationStatusProvider());
        }
    }
}
