/*
 * Code-behind for the add-timeline wizard view; its constructor only loads the XAML layout through
 * InitializeComponent.
 */
using System.Windows;
using Finkit.ManicTime.Client.Main.Views;

namespace ClientPlugins.Timelines.GoogleCalendar.Wizard
{
    public partial class AddGoogleCalendarTimelineView
    {
        public AddGoogleCalendarTimelineView()
        {
            InitializeComponent();
        }
    }
}
