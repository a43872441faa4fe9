/*
 * Runs the final wizard page for adding or editing a calendar timeline backed by Office 365. When
 * an existing timeline is edited, OnViewLoaded copies its title, interval and stored credentials
 * into the page and switches to update mode. TestConnection refreshes the token and makes one
 * calendar request to prove access, recording the outcome in IsAuthSuccess. CanMoveToNextPage runs
 * on the UI dispatcher, repairs a bad interval, and commits only after a successful test. The
 * commit writes the title, interval and credentials into timelines queued on the wizard state, so
 * the test must succeed before the wizard can finish.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using Finkit.ManicTime.Client.Main.Views;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Common.Core;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Common.Servers.Repositories;

using Finkit.ManicTime.Common;
using Finkit.ManicTime.Common.ExceptionManagment;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Activities;
using Microsoft.Identity.Client;

namespace ClientPlugins.Timelines.ExchangeCalendar.Wizard
{
    /// <summary>
    ///  Wizard page for adding Exchange calendar
    /// </summary>
    public class AddExchangeCalendarSourceTimelineViewModel : WizardModel<TimelineEditorWizardState>
    {
        #region private fields
        private readonly ITimelineFactory _timelineFactory;
        private readonly ITimelineEntityFactory _timelineEntityFactory;
        private readonly Office365Authentication _authentication;
        private readonly Office365Credentials _credentials;
        private readonly Office365CalendarService _office365CalendarService;
        private readonly IPE _ipe;
        private readonly GlobalAppSettings _globalAppSettings;

        /// <summary>
        /// Assigned only in OnViewLoaded, and only when an existing timeline is edited; it decides
        /// the argument passed to RefreshTokenSilentlyAsync.
        /// </summary>
        private bool _update;
        /// <summary>
        /// Kept as text so the view can bind to it directly; it is parsed into whole minutes on
        /// commit.
        /// </summary>
        private string _updateInterval;
        private string _title;
        private bool _connectionStatusVisible;
        /// <summary>
        /// Gates CanMoveToNextPage, which commits only while this is true.
        /// </summary>
        private bool _isAuthSuccess;
        private Exception _error;
        #endregion


        #region public properties

        public DelegateCommand TestConnectionCommand { get; set; }

        /// <summary>
        ///  Time interval for refreshing timeline (in minutes)
        /// </summary>
        public string UpdateInterval
        {
            get { return _updateInterval; }
            set
            {
                // The equality check keeps PropertyChanged from being raised when the value does
                // not change; the other setters follow the same pattern.
                if (_updateInterval == value) return;
                _updateInterval = value;
                RaisePropertyChanged(nameof(UpdateInterval));
            }
        }

        /// <summary>
        ///  Calendar timeline title
        /// </summary>
        public string Title
        {
            get { return _title; }
            set
            {
                if (_title == value) return;
                _title = value;
                RaisePropertyChanged(nameof(Title));
            }
        }

        public bool ConnectionStatusVisible
        {
            get { return _connectionStatusVisible; }
            set
            {
                if (_connectionStatusVisible == value) return;
                _connectionStatusVisible = value;
                RaisePropertyChanged(nameof(ConnectionStatusVisible));
            }
        }

        public bool IsAuthSuccess
        {
            get { return _isAuthSuccess; }
            set
            {
                if (_isAuthSuccess == value) return;
                _isAuthSuccess = value;
                RaisePropertyChanged(nameof(IsAuthSuccess));
            }
        }

        public Exception Error
        {
            get { return _error; }
            set
            {
                if (_error == value) return;
                _error = value;
                RaisePropertyChanged(nameof(Error));
            }
        }

        #endregion

        #region Constructor

        public AddExchangeCalendarSourceTimelineViewModel
            (
            ITimelineFactory timelineFactory,
            ITimelineEntityFactory timelineEntityFactory,
            Office365Credentials credentials,
            Office365Authentication authentication,
            Office365CalendarService office365CalendarService,
            IPE ipe,
            GlobalAppSettings globalAppSettings
            )
        {
            _timelineFactory = timelineFactory;
            _timelineEntityFactory = timelineEntityFactory;
            _credentials = credentials;
            _authentication = authentication;
            _office365CalendarService = office365CalendarService;
            _ipe = ipe;
            _globalAppSettings = globalAppSettings;

            ViewTitle = Properties.Resources.ResourceManager.GetString("Exchange calendar");
            Title = Properties.Resources.ResourceManager.GetString("Exchange calendar");

            // Matches the fallback that CanMoveToNextPage applies to an empty or non-numeric
            // interval.
            UpdateInterval = "30";

            HelpInfoPage = WebTopics.HelpAddExchangeTimeline;

            IsAuthSuccess = false;

            // Test connection command
            var testConnectionCommand = new DelegateCommand(TestConnection);
            testConnectionCommand.IsEnabled = true;
            TestConnectionCommand = testConnectionCommand;
        }
        #endregion

        public override void OnViewLoaded(bool isReloaded)
        {
            base.OnViewLoaded(isReloaded);

            // A new timeline keeps the defaults set in the constructor.
            if (State.EditedTimeline == null)
                return;

            Title = string.IsNullOrEmpty(State.EditedTimeline.Title)
                ? Properties.Resources.ResourceManager.GetString("Exchange calendar")
                : State.EditedTimeline.Title;

            // Update settings
            TimeSpan interval = State.EditedTimeline.UpdateInterval;
            double minutes = interval.TotalMinutes;
            // A 30-minute interval shows as "30", while a fractional one such as 1.5 minutes fails
            // int.TryParse later, so CanMoveToNextPage resets it to "30".
            UpdateInterval = minutes.ToString();

            // Any edited timeline of another type throws InvalidCastException here.
            var exchangeCalendarTimeline = (ExchangeCalendarTimeline)State.EditedTimeline;

            // Credentials 
            if (exchangeCalendarTimeline.SerializedTokenCache != null)
                _credentials.SetGlobalCredentialsFromTimelineOptions(exchangeCalendarTimeline);

            // Marks the page as editing an existing timeline, which makes TestConnection pass
            // false to RefreshTokenSilentlyAsync.
            _update = true;
            Refresh();
        }

        /// <summary>
        /// Exceptions are caught inside the method, because the command calls it without awaiting.
        /// After ConfigureAwait(false), the rest of the method may continue on a thread-pool
        /// thread.
        /// </summary>
        private async void TestConnection()
        {
            // Clears the result of the previous attempt before trying again.
            Error = null;
            ConnectionStatusVisible = false;

            try
            {
                // Sign in user and request token to acess to api
                await _authentication.RefreshTokenSilentlyAsync(!_update).ConfigureAwait(false);
                // The range runs from now to now, so the call checks access without asking for a
                // span of items.
                await _office365CalendarService.GetCalendarItems(Clock.Now().DateTime, Clock.Now().DateTime, null);

                // Reached only when both the token refresh and the calendar call complete without
                // throwing.
                IsAuthSuccess = true;
            }
            catch (Exception ex)
            {
                Error = ex;
                ConnectionStatusVisible = true;
                IsAuthSuccess = false;
                ErrorPage.ShowError(ex);
            }
        }

        public override Task<bool> CanMoveToNextPage()
        {
            // Task.Run gives the override its Task, and Dispatcher.Invoke moves the work onto the
            // UI thread, where the bound properties are read and set.
            return Task.Run(() =>
                Application.Current.Dispatcher.Invoke(() =>
               {
                   // Values such as "", "abc" or "1.5" become "30", so the int.Parse in
                   // CommitChangesSafe gets text that TryParse has already accepted.
                   if (string.IsNullOrEmpty(UpdateInterval) || !int.TryParse(UpdateInterval, out _))
                       UpdateInterval = "30";

                   if (IsAuthSuccess)
                       return CommitChangesSafe();

                   // Shows the connection status to signal that a successful test is still needed.
                   ConnectionStatusVisible = true;
                   return false;
               }));
        }

        /// <summary>
        /// Returns false instead of throwing, so the wizard stays on this page with the error
        /// shown.
        /// </summary>
        private bool CommitChangesSafe()
        {
            try
            {
                // The count is evaluated again on each pass. When a timeline is edited, every pass
                // reuses the same State.EditedTimeline object.
                for (int i = 0; i < GetNumberOfCalendarsToBeCreated(); i++)
                {
                    // An edited timeline is changed in place; a new one comes from the factory.
                    var timeline = (ExchangeCalendarTimeline)(State.EditedTimeline ?? _timelineFactory.AddNew(
                        ExchangeCalendarLoaderPluginConstants.TimelineTypeName, ExchangeCalendarLoaderPluginConstants.TimelineTypeName));
                    timeline.Title = Title;
                    // For example, "30" becomes a 30-minute TimeSpan.
                    timeline.UpdateInterval = TimeSpan.FromMinutes(int.Parse(UpdateInterval));

                    // Stored under the names SetGlobalCredentialsFromTimelineOptions reads back.
                    _credentials.CopyToTimeline(timeline);
                    timeline.SerializedTokenCacheFormat = _credentials.TokenCacheFormat;

                    // New timelines are queued for adding and edited ones for updating, so the
                    // wizard state receives each timeline in exactly one list.
                    if (State.EditedTimeline == null)
                        State.TimelinesToAdd.Add(timeline);
                    else
                        State.TimelinesToUpdate.Add(timeline);
                }

                return true;
            }
            catch (Exception e)
            {
                Error = e;
                ConnectionStatusVisible = true;
                return false;
            }
        }

        /// <summary>
        /// A new timeline yields the OneTimeline constant; otherwise the count comes from the
        /// edited timeline itself.
        /// </summary>
        private int GetNumberOfCalendarsToBeCreated()
        {
            if (State.EditedTimeline == null)
               return Constants.Basic.OneTimeline;

            return ((ExchangeCalendarTimeline)State.EditedTimeline).GetTimelinesTobeCreated();
        }

        /// <summary>
        /// Returns no next page, which together with IsLastPage makes this page the end of the
        /// wizard.
        /// </summary>
        public override WizardModel<TimelineEditorWizardState> GetNextPage() { return null; }

        public override bool IsLastPage => true;
    }
}
