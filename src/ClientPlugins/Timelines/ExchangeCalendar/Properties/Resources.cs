using System.Resources;

namespace ClientPlugins.Timelines.ExchangeCalendar.Properties
{
    /// <summary>The plug-in's own strings, kept in Resources.resx beside this file.</summary>
    internal class Resources
    {
        internal static ResourceManager ResourceManager { get; } = new ResourceManager(typeof(Resources));
    }
}
