using System.Windows.Media;

namespace ClientPlugins.Timelines.GoogleCalendar.Wizard
{
    /// <summary>A calendar of the account, as the wizard lists it for choosing.</summary>
    public class GoogleCalendarListItem
    {
        public bool IsSelected { get; set; }

        public string Id { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public SolidColorBrush Color { get; set; }
    }
}
