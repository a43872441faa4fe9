/*
 * Connects a new or existing Google Calendar timeline from one wizard page. It gets OAuth
 * credentials through GoogleCalendarService, loads the account's calendar list and, on Next,
 * writes the ticked calendars into a timeline that is added to or updated in the shared wizard
 * state. For an existing timeline, OnViewLoaded loads the calendars under the timeline's stored
 * user id, pre-ticks those it already shows and disables authorizing. For a new one, OnAuthorize
 * requests credentials under a per-instance id and then loads the calendars. Save runs on the UI
 * dispatcher from CanMoveToNextPage and rejects a new timeline without credentials, or any
 * timeline with no ticked calendar.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using ClientPlugins.Timelines.GoogleCalendar.Handlers;
using Finkit.ManicTime.Client.Main.Views;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Shared.Helpers;
using Google.Apis.Auth.OAuth2;

namespace ClientPlugins.Timelines.GoogleCalendar.Wizard
{
    public class AddGoogleCalendarTimelineViewModel : WizardModel<TimelineEditorWizardState>
    {
        private readonly Finkit.ManicTime.Common.Core.ITimelineFactory _timelineFactory;
        private readonly GoogleCalendarService _googleCalendarService;
        private DelegateCommand authorizeCommand;
        private string title;
        private bool connectionStatusVisible;
        private Exception error;
        private GoogleCalendarListItem[] calendarList;
        private bool calendarListVisible;
        private UserCredential _credential;
        private CancellationTokenSource _cts;
        /// <summary>
        /// A fresh id per instance keys the credential request and calendar list for a new
        /// timeline, and Save stores it as the timeline's UserId.
        /// </summary>
        private readonly string _userId = Guid.NewGuid().ToString();

        public DelegateCommand AuthorizeCommand
        {
            get { return authorizeCommand; }
            private set { authorizeCommand = value; }
        }

        public string Title
        {
            get { return title; }
            set
            {
                if (title == value) return;
                title = value;
                OnPropertyChanged(nameof(Title));
            }
        }

        public bool ConnectionStatusVisible
        {
            get { return connectionStatusVisible; }
            set
            {
                if (connectionStatusVisible == value) return;
                connectionStatusVisible = value;
                // Showing or hiding the status panel also re-raises ConnectionSuccessful and
                // Error, so bindings on them re-read their values.
                OnPropertyChanged(nameof(ConnectionStatusVisible));
                OnPropertyChanged(nameof(ConnectionSuccessful));
                OnPropertyChanged(nameof(Error));
            }
        }

        public Exception Error
        {
            get { return error; }
            set
            {
                if (error == value) return;
                error = value;
                // Every change, including clearing to null, is passed to
                // ExceptionSupport.ShowErrorMessage before listeners are notified.
                ExceptionSupport.ShowErrorMessage(GetView(), error);
                OnPropertyChanged(nameof(Error));
            }
        }

        public GoogleCalendarListItem[] CalendarList
        {
            get { return calendarList; }
            set
            {
                if (calendarList == value) return;
                calendarList = value;
                OnPropertyChanged(nameof(CalendarList));
            }
        }

        public bool CalendarListVisible
        {
            get { return calendarListVisible; }
            set
            {
                if (calendarListVisible == value) return;
                calendarListVisible = value;
                OnPropertyChanged(nameof(CalendarListVisible));
            }
        }

        /// <summary>
        /// True when editing an existing timeline or holding a credential, and no error is set; for
        /// example, an edit whose calendar load failed gives false.
        /// </summary>
        public bool ConnectionSuccessful => (State.TimelineToEdit != null || _credential != null) && Error == null;

        public AddGoogleCalendarTimelineViewModel(Finkit.ManicTime.Common.Core.ITimelineFactory timelineFactory, GoogleCalendarService googleCalendarService)
        {
            _timelineFactory = timelineFactory;
            _googleCalendarService = googleCalendarService;
            Caption = Localizer.Value("@Edit");
            Title = Localizer.Value("@Edit");
            Help = Finkit.ManicTime.Common.WebTopics.HelpAddGoogleTimeline;
            AuthorizeCommand = new DelegateCommand(OnAuthorize);
        }

        /// <summary>
        /// Nothing awaits this async void method, so a LoadCalendars failure is caught into Error
        /// here.
        /// </summary>
        public override async void OnViewLoaded(bool isReloaded)
        {
            base.OnViewLoaded(isReloaded);
            bool isNew = State.TimelineToEdit == null;
            if (!isNew)
            {
                Title = string.IsNullOrEmpty(State.TimelineToEdit.Name) ? Localizer.Value("@GoogleCalendarTimeline") : State.TimelineToEdit.Name;
                try
                {
                    await LoadCalendars();
                }
                catch (Exception ex)
                {
                    Error = ex;
                }
            }

            // Only new timelines can authorize; existing ones reuse their stored user id.
            AuthorizeCommand.IsEnabled = isNew;
        }

        private async void OnAuthorize()
        {
            try
            {
                // Navigation stays locked while the browser authorization is pending; the finally
                // block always unlocks it.
                IsNextEnabled = false;
                IsBackEnabled = false;
                // A new attempt starts without the last one's error.
                Error = null;
                // _cts is non-null only while authorization is awaited, which is what OnCancel
                // checks.
                _cts = new CancellationTokenSource();
                await AuthorizeAsync(_cts.Token);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                _credential = null;
                Error = ex;
            }
            finally
            {
                IsBackEnabled = true;
                IsNextEnabled = true;
                _cts = null;
            }

            try
            {
                // Runs even after a cancelled or failed authorization, always asking with this
                // instance's _userId.
                await LoadCalendars();
            }
            catch (Exception ex)
            {
                Error = ex;
            }
            OnPropertyChanged(nameof(Title));
            // Shown after every attempt, so the panel reports ConnectionSuccessful from the
            // credential and Error.
            ConnectionStatusVisible = true;
        }

        private async Task LoadCalendars()
        {
            // TimelineToEdit must be null or a GoogleCalendarTimeline; any other type makes this
            // cast throw.
            var timeline = (GoogleCalendarTimeline)State.TimelineToEdit;
            if (timeline == null)
            {
                CalendarList = await _googleCalendarService.GetCalendarList(_userId);
            }
            else
            {
                CalendarList = await _googleCalendarService.GetCalendarList(timeline.UserId);

                if (timeline.CalendarsToShow != null)
                {
                    // Ticks items whose Id is in the stored CalendarsToShow; other items keep the
                    // IsSelected value the service returned.
                    CalendarList.Each(item =>
                    {
                        if (timeline.CalendarsToShow.Contains(item.Id))
                            item.IsSelected = true;
                    });
                }
            }

            CalendarListVisible = true;
        }

        private async Task<bool> AuthorizeAsync(CancellationToken token)
        {
            var credential = await _googleCalendarService.GetCredentialsAsync(_userId, token);

            _credential = credential;
            // OnAuthorize ignores this result; later checks read _credential instead.
            return _credential != null;
        }

        public override async Task<bool> CanMoveToNextPage()
        {
            // Save changes bound properties, so a thread-pool task marshals it onto the
            // application dispatcher and returns its bool.
            return await Task.Factory.StartNew(() => Application.Current.Dispatcher.Invoke(() => Save()));
        }

        private bool Save()
        {
            // Hidden while validating; it is shown again only when no calendar is ticked.
            ConnectionStatusVisible = false;

            GoogleCalendarTimeline calTimeline;

            if (State.TimelineToEdit == null)
            {
                // Without a credential, a new timeline stays on this page and no error is set.
                if (_credential == null)
                    return false;

                calTimeline = (GoogleCalendarTimeline)_timelineFactory.GetTimelineOfType(GoogleCalendarLoaderPlugin.TimelineTypeName, "Google Calendar");
                calTimeline.TypeName = GoogleCalendarLoaderPlugin.TimelineTypeName;
                // The same id used for authorization is stored, so later edits load calendars
                // under it.
                calTimeline.UserId = _userId;
                calTimeline.Description = "";
            }
            else
            {
                calTimeline = (GoogleCalendarTimeline)State.TimelineToEdit;
            }

            calTimeline.Name = string.IsNullOrEmpty(Title) ? Localizer.Value("@GoogleCalendarTimeline") : Title;
            calTimeline.UpdateInterval = TimeSpan.FromSeconds(60);

            // With no calendar list loaded, no calendar counts as ticked.
            var acceptedCalendars = (CalendarList ?? new GoogleCalendarListItem[0]).Where(c => c.IsSelected).ToArray();

            // For example, three calendars loaded with none ticked gives an empty array, so an
            // error is shown and Next is refused.
            if (!acceptedCalendars.Any())
            {
                Error = new Exception("Error getting calendars.");
                ConnectionStatusVisible = true;
                return false;
            }

            calTimeline.CalendarsToShow = acceptedCalendars.Select(c => c.Id).ToArray();

            // New timelines go to TimelinesToAdd and edited ones to TimelinesToUpdate, always
            // after CalendarsToShow is set.
            if (State.TimelineToEdit == null)
                State.TimelinesToAdd.Add(calTimeline);
            else
                State.TimelinesToUpdate.Add(calTimeline);

            return true;
        }

        public override WizardModel<TimelineEditorWizardState> GetNextPage() => null;
        public override bool IsLastPage => true;

        protected override void OnCancel()
        {
            // Acts only during a pending authorization, cancelling it and closing the wizard with
            // Cancel; outside one, this override does nothing.
            if (_cts != null)
            {
                _cts.Cancel();
                Close(MessageButtons.Cancel);
            }
        }
    }
}
