// Stand-in for the host client: the timeline's sync token, which the Outlook calendar wizard
// clears when the chosen calendars change. Plain, not the real host.
namespace Finkit.ManicTime.Plugins.Timelines
{
    public partial class Timeline
    {
        /// <summary>Where the next refresh goes on from; empty starts over.</summary>
        public string SyncToken { get; set; }
    }
}
