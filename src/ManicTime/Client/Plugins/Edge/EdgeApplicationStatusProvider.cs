/*
 * Classifies a window only when its process name contains the TextMatcher marker, and otherwise
 * returns null.
 */
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace ManicTime.Client.Plugins.Edge
{
    public partial class EdgeApplicationStatusProvider : IApplicationStatusProvider
    {
        public ApplicationStatus? GetApplicationStatus(ActiveProcess process, System.IntPtr windowHandle)
        {
            bool foundEdgeCandidate = TextMatcher.ContainsMarker(process.ProcessName);

            if (!foundEdgeCandidate)
                return null;

            // An IsInPrivate result of true maps to Focused, and false maps to UnFocused.
            return IsInPrivate(windowHandle) ? ApplicationStatus.Focused : ApplicationStatus.UnFocused;
        }
    }
}
