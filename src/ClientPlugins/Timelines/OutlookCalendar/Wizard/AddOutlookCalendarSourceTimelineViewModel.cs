/*
 * Wizard page for choosing Outlook calendar folders, a title, an update interval and whether to
 * use categories, then creating a new Outlook calendar timeline or editing the one held in the
 * wizard state. OnViewLoaded fills the folder list and, when editing, restores the timeline's
 * saved choices. CanMoveToNextPage starts TestConnection on a worker task, which hands the work
 * back to the UI dispatcher. There the interval is checked, and CommitChangesSafe does a test read
 * of the selected calendars before writing any settings. On success the timeline is queued in
 * NewTimelines or UpdatedTimelines; on failure the error and connection status are shown.
 */
using Finkit.ManicTime.Calendar;
using Finkit.ManicTime.Client.Plugin;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Common.Core;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Extensions;
using Finkit.ManicTime.Shared.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace ClientPlugins.Timelines.OutlookCalendar.Wizard
{
    public class AddOutlookCalendarSourceTimelineViewModel : WizardModel<TimelineEditorWizardState>
    {
        private readonly ITimelineFactory _timelineFactory;
        /// <summary>
        /// Supplies the factories for the Group and Activity objects built during the test read,
        /// each tied to the timeline being set up.
        /// </summary>
        private readonly ITimelineEntityFactory _timelineEntityFactory;
        private readonly GlobalAppSettings _globalAppSettings;

        #region Bindable properties

        /// <summary>
        /// Interval in whole minutes, kept as text for binding; a value that is not an integer is
        /// reset to the default before it is committed.
        /// </summary>
        private string _updateInterval;
        public string UpdateInterval
        {
            get { return _updateInterval; }
            set
            {
                if (_updateInterval == value)
                    return;

                _updateInterval = value;
                OnPropertyChanged(nameof(UpdateInterval));
            }
        }

        private string _title;
        public string Title
        {
            get { return _title; }
            set
            {
                if (_title == value)
                    return;

                _title = value;
                OnPropertyChanged(nameof(Title));
            }
        }

        private List<OutlookCalendarModelItem> _outlookCalendars;
        public List<OutlookCalendarModelItem> OutlookCalendars
        {
            get { return _outlookCalendars; }
            set
            {
                if (_outlookCalendars == value)
                    return;

                _outlookCalendars = value;
                OnPropertyChanged(nameof(OutlookCalendars));
            }
        }

        private bool _connectionStatusVisible;
        public bool ConnectionStatusVisible
        {
            get { return _connectionStatusVisible; }
            set
            {
                if (_connectionStatusVisible == value)
                    return;

                _connectionStatusVisible = value;
                OnPropertyChanged(nameof(ConnectionStatusVisible));
            }
        }

        /// <summary>
        /// Holds the exception from a failed commit so the view can show it.
        /// </summary>
        private Exception _error;
        public Exception Error
        {
            get { return _error; }
            set
            {
                if (_error == value)
                    return;

                _error = value;
                OnPropertyChanged(nameof(Error));
            }
        }

        /// <summary>
        /// Computed with no setter, so OnViewLoaded raises its change notice after the list is
        /// replaced.
        /// </summary>
        public bool MultipleCalendars
        {
            get { return OutlookCalendars != null && OutlookCalendars.Count > 1; }
        }

        private bool _useCategories;
        public bool UseCategories
        {
            get { return _useCategories; }
            set
            {
                if (_useCategories == value)
                    return;

                _useCategories = value;
                OnPropertyChanged(nameof(UseCategories));
            }
        }
        #endregion

        public AddOutlookCalendarSourceTimelineViewModel(
            ITimelineFactory timelineFactory, 
            ITimelineEntityFactory timelineEntityFactory,
            GlobalAppSettings globalAppSettings)
        {
            _timelineFactory = timelineFactory;
            _timelineEntityFactory = timelineEntityFactory;
            _globalAppSettings = globalAppSettings;

            this.UpdateInterval = TimelineFactory.DefaultUpdateInterval.ToLocalizedString();
            this.Title = L.T(nameof(Strings.AddNewTimeline));
            this.WindowTitle = L.T(nameof(Strings.OutlookCalendar));
            this.HelpUrl = WebTopics.HelpAddOutlookTimeline;
            this.UseCategories = true;
        }

        public override void OnViewLoaded(bool isReloaded)
        {
            base.OnViewLoaded(isReloaded);

            // Each installed folder is wrapped in a model item, which starts unchecked.
            var outlookCalendars = OutlookCalendarTimeline.GetInstalledCalendars()
                .Select(folder => new OutlookCalendarModelItem { OutlookCalendarFolder = folder })
                .ToList();

            this.OutlookCalendars = outlookCalendars;

            // When only one calendar is installed it is preselected, so the user does not have to
            // tick it.
            if (this.OutlookCalendars.Count == 1)
                this.OutlookCalendars[0].IsChecked = true;

            // A current timeline means an edit: the checkboxes and fields are filled from its
            // saved settings.
            if (this.CurrentWizardState.CurrentTimeline != null)
            {
                this.OutlookCalendars
                    .Where(OutlookCalendarIsConfigured)
                    .Each(calendar => calendar.IsChecked = true);

                // An empty or null saved title falls back to the localized calendar name.
                this.Title = this.CurrentWizardState.CurrentTimeline.Title.NullIfEmpty() ?? L.T(nameof(Strings.OutlookCalendar));

                var updateIntervalTimeSpan = this.CurrentWizardState.CurrentTimeline.UpdateInterval;
                // TotalMinutes is a double, so 15 minutes gives "15", while 90 seconds gives 1.5,
                // which later fails int.TryParse and is replaced by the default.
                this.UpdateInterval = updateIntervalTimeSpan.TotalMinutes.ToString();
                this.UseCategories = ((OutlookCalendarTimeline)this.CurrentWizardState.CurrentTimeline).UseCategories;
            }

            OnPropertyChanged(nameof(MultipleCalendars));
        }

        public override Task<bool> CanMoveToNextPage()
        {
            // The task itself only switches back to the UI thread in TestConnection, so the page
            // can be awaited without blocking the caller.
            return Task.Run(() => TestConnection());
        }

        #region Private / Helper Methods
        /// <summary>
        /// Gives the saved Placement of a calendar id in the timeline being edited, or int.MaxValue
        /// for a new timeline or an id it does not have yet; duplicate ids make SingleOrDefault
        /// throw, which the catch in CommitChangesSafe turns into Error.
        /// </summary>
        private int GetPlacement(string id)
        {
            var currentTimeline = (OutlookCalendarTimeline)this.CurrentWizardState.CurrentTimeline;
            var outlookCalendar = currentTimeline?.OutlookCalendars.SingleOrDefault(calendar => calendar.OutlookCalendarId == id);

            if (outlookCalendar != null)
                return outlookCalendar.Placement;

            return int.MaxValue;
        }

        private bool CommitChangesSafe()
        {
            try
            {
                var selectedCalendars = this.OutlookCalendars
                    .Where(c => c.IsChecked)
                    .Select(SelectionFromModel)
                    .ToList();

                // With nothing checked this returns false without setting Error, so only the
                // connection status appears.
                if (selectedCalendars.Count == 0)
                {
                    return false;
                }

                OutlookCalendarTimeline timeline;
                if (this.CurrentWizardState.CurrentTimeline == null)
                {
                    timeline = (OutlookCalendarTimeline)_timelineFactory.AddNew(OutlookCalendarLoaderPlugin.TimelineTypeName, OutlookCalendarLoaderPlugin.TimelineTypeName);
                    timeline.TypeName = OutlookCalendarLoaderPlugin.TimelineTypeName;
                }
                else
                {
                    // An existing timeline is changed in place, only after the test read succeeds.
                    timeline = (OutlookCalendarTimeline)this.CurrentWizardState.CurrentTimeline;
                }

                // Test read of the window from now to one day ahead; the result is not kept, and
                // any exception skips every setting below and lands in the catch.
                OutlookCalendarTimeline.GetActivities(
                    selectedCalendars,
                    UseCategories,
                    () => _timelineEntityFactory.Create<Group>(timeline),
                    () => _timelineEntityFactory.Create<Activity>(timeline),
                    new DateTimeOffset(Clock.Now).DateTime,
                    new DateTimeOffset(Clock.Now).AddDays(1).DateTime,
                    _globalAppSettings.GetSettings(null, false).Value);

                timeline.Title = !this.Title.IsEmpty() ? Title : L.T(nameof(Strings.OutlookCalendar));
                // An empty interval means 5 minutes; a non-integer has already been replaced in
                // TestConnectionInternal, so int.Parse here expects digits.
                timeline.UpdateInterval = (this.UpdateInterval.IsEmpty() ? 5 : int.Parse(UpdateInterval)).MinutesTimeSpan();

                timeline.OutlookCalendars = selectedCalendars;

                timeline.UseCategories = this.UseCategories;
                // The sync token is cleared on every successful commit, for new and edited
                // timelines alike.
                timeline.SyncToken = "";

                if (this.CurrentWizardState.CurrentTimeline == null)
                    this.CurrentWizardState.NewTimelines.Add(timeline);
                else
                    this.CurrentWizardState.UpdatedTimelines.Add(timeline);

                return true;
            }
            catch (Exception e)
            {
                this.Error = e;
                return false;
            }
        }

        /// <summary>
        /// This is the only page of the wizard, so there is no next page and IsLastPage is true.
        /// </summary>
        public override WizardModel<TimelineEditorWizardState> GetNextPage()
        {
            return null;
        }

        public override bool IsLastPage
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// A folder counts as configured when its Id matches a saved calendar's OutlookCalendarId.
        /// </summary>
        private bool OutlookCalendarIsConfigured(OutlookCalendarModelItem a)
        {
            return ((OutlookCalendarTimeline)this.CurrentWizardState.CurrentTimeline).OutlookCalendars.Any(cal => cal.OutlookCalendarId == a.OutlookCalendarFolder.Id);
        }

        private bool TestConnection()
        {
            // Invoke blocks the worker until the UI thread has finished, because the steps read
            // and set bound properties.
            return Application.Current.Dispatcher.Invoke(new Func<bool>(TestConnectionInternal));
        }

        private bool TestConnectionInternal()
        {
            // Empty or non-numeric input is reset to the default interval, so the commit can parse
            // it.
            if (this.UpdateInterval.IsEmpty() || !int.TryParse(this.UpdateInterval, out _))
                this.UpdateInterval = TimelineFactory.DefaultUpdateInterval.ToLocalizedString();

            if (CommitChangesSafe())
                return true;

            this.ConnectionStatusVisible = true;

            return false;
        }

        /// <summary>
        /// Builds the stored calendar entry from a checked folder, keeping its existing Placement
        /// when editing.
        /// </summary>
        private OutlookCalendar SelectionFromModel(OutlookCalendarModelItem selection)
        {
            return new OutlookCalendar
            {
                Name = selection.OutlookCalendarFolder.Name,
                OutlookCalendarId = selection.OutlookCalendarFolder.Id,
                Placement = GetPlacement(selection.OutlookCalendarFolder.Id),
            };
        }
        #endregion
    }
}
