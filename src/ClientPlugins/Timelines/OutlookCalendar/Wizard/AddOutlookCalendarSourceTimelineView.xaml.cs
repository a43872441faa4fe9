/*
 * Code-behind for the wizard view that adds a calendar source timeline; it only loads its XAML.
 */
using Finkit.ManicTime.Client.Main.Views;

namespace ClientPlugins.Timelines.OutlookCalendar.Wizard
{
  public partial class AddOutlookCalendarSourceTimelineView : ViewControl
  {
    public AddOutlookCalendarSourceTimelineView()
    {
      InitializeComponent();
    }
  }
}
