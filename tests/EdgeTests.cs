using System;
using System.IO;
using System.Linq;
using Finkit.ManicTime.Shared.Plugins;
using ManicTime.Client.Plugins.Edge;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Xunit;

namespace Tests
{
    public class EdgeTests
    {
        [Fact]
        public void PluginRegistersEdgeRetrieverAndStatusProvider()
        {
            // A fresh data folder per host keeps this test independent of others.
            var host = PluginHost.Create(Path.Combine(Path.GetTempPath(), "edge-tests-" + Guid.NewGuid()));
            PluginHost.Load(host, typeof(ManicTime.Client.Plugins.Edge.PluginRegistrator));

            // Single requires exactly one registration of each kind.
            Assert.IsType<EdgeDocumentRetreiver>(host.GetAll<IDocumentRetreiver>().Single());
            Assert.IsType<EdgeApplicationStatusProvider>(host.GetAll<IApplicationStatusProvider>().Single());
        }
    }
}
