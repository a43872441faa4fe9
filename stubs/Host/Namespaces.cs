// Stand-in for the host client: namespaces the plug-ins import that hold nothing they call.
namespace Finkit.ManicTime.Shared.UserInteraction { internal static class NamespaceMarker { } }
namespace Finkit.ManicTime.Plugins.Activities.Additionaldata { internal static class NamespaceMarker { } }
namespace Finkit.ManicTime.Plugins.Timelines.Settings { internal static class NamespaceMarker { } }
namespace Finkit.ManicTime.Plugins.Colors { internal static class NamespaceMarker { } }
namespace Finkit.ManicTime.Collections { internal static class NamespaceMarker { } }
namespace Finkit.ManicTime.Common.Logging { internal static class NamespaceMarker { } }
namespace Finkit.ManicTime.Client.Plugins.ApplicationEvents { internal static class NamespaceMarker { } }
