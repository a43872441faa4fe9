/*
 * Reads a user's Google Calendar data with read-only OAuth access and turns it into the plugin's
 * own models. Every public call first gets a credential from GetCredentialsAsync, keyed by the
 * timeline key and stored in a file-backed token store, then builds a CalendarService around it.
 * GetCalendarEvents loads the colour palette into CalendarColors if it is still null, lists
 * calendars, filters them by id and fetches each one's events to build one CalendarGroup per
 * calendar. GetCalendarList maps calendar entries to unselected list items with colour brushes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media;
using ClientPlugins.Timelines.GoogleCalendar.Wizard;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Calendar.v3;
using Google.Apis.Calendar.v3.Data;
using Google.Apis.Services;
using Google.Apis.Util.Store;

namespace ClientPlugins.Timelines.GoogleCalendar {
	public class GoogleCalendarService {
		/// <summary>
		/// The true flag makes the store treat keyPath as a full folder path, not one relative to
		/// the user's application data folder.
		/// </summary>
		private readonly FileDataStore dataStore;

		private readonly string secret;
		private readonly string clientId;

		/// <summary>
		/// Null until GetColors runs; GetCalendarEvents checks this so the palette is fetched only
		/// while it is still unset.
		/// </summary>
		public IDictionary<string, ColorDefinition> CalendarColors { get; set; }

		public GoogleCalendarService( string keyPath ) {
			secret      = Settings.Password.Value;
			clientId    = Settings.UserName.Value;
			dataStore   = new FileDataStore( keyPath, true );
		}

		public async Task GetColors( string timelineKey ) {
			var credentials = await GetCredentialsAsync( timelineKey, CancellationToken.None );

			var service = new CalendarService( new BaseClientService.Initializer {
				HttpClientInitializer = credentials,
				ApplicationName = Settings.ApplicationName
			} );

			var colors = await service.Colors.Get().ExecuteAsync();
			CalendarColors = colors.Calendar;
		}

		public async Task<UserCredential> GetCredentialsAsync( string timelineKey, CancellationToken cancellationToken ) {
			try {
				var secrets = new ClientSecrets {
					ClientId = clientId,
					ClientSecret = secret
				};

				var scopes = new[] {
					CalendarService.Scope.CalendarReadonly
				};

				// The timeline key is the user key in the store, so each timeline keeps its own
				// saved token.
				return await GoogleWebAuthorizationBroker.AuthorizeAsync( secrets, scopes, timelineKey, cancellationToken, dataStore )
					.ConfigureAwait( false );
			}
			catch( System.ArgumentException ) {
				// An ArgumentException from building secrets or authorizing reaches callers as
				// InvalidOperationException carrying a resource message.
				throw new InvalidOperationException( ClientPlugins_Timelines_GoogleCalendar.Resources.Resources.msgErrorMessage );
			}
		}

		public async Task<CalendarGroup[]> GetCalendarEvents( string timelineKey, DateTime from, DateTime to, string[] calendarIds ) {
			if( CalendarColors == null )
				await GetColors( timelineKey );

			var credential = await GetCredentialsAsync( timelineKey, CancellationToken.None );
			var service = new CalendarService( new BaseClientService.Initializer {
				HttpClientInitializer = credential,
				ApplicationName = Settings.ApplicationName
			} );

			var calendarList = await service.CalendarList.List().ExecuteAsync();
			// A null calendarIds keeps every calendar, while an empty array keeps none.
			var filteredCalendarList = calendarList.Items.Where( calendarEntry => calendarIds?.Contains( calendarEntry.Id ) ?? true );

			var calendarEvents = new List<CalendarGroup>();

			foreach( var calendar in filteredCalendarList ) {
				var eventsRequest = await GetCalendarEvents( service, calendar.Id, from, to );
				var events = eventsRequest.Items;
				// Each calendar's ColorId selects its background colour from the palette loaded
				// earlier.
				var bgColor = CalendarColors[calendar.ColorId].Background;

				var calendarGroup = new CalendarGroup {
					Id = calendar.Id,
					Title = calendar.Summary,
					Color = bgColor.ToRgb(),
					CalendarEvents = events.Select( CalendarEvent.FromGoogleEvent ).ToArray()
				};

				calendarEvents.Add( calendarGroup );
			}

			return calendarEvents.ToArray();
		}

		/// <summary>
		/// Events are bounded by TimeMin and TimeMax, taken from the from and to arguments.
		/// </summary>
		public async Task<Events> GetCalendarEvents( CalendarService service, string calendarId, DateTime from, DateTime to ) {
			var request = service.Events.List( calendarId );
			request.TimeMin = from;
			request.TimeMax = to;
			// Deleted events are left out, so callers receive live entries only.
			request.ShowDeleted = false;

			return await request.ExecuteAsync();
		}

		public async Task<GoogleCalendarListItem[]> GetCalendarList( string timelineKey ) {
			var credential = await GetCredentialsAsync( timelineKey, CancellationToken.None );
			var service = new CalendarService( new BaseClientService.Initializer {
				HttpClientInitializer = credential,
				ApplicationName = Settings.ApplicationName
			} );

			var calendarList = await service.CalendarList.List().ExecuteAsync();

			return calendarList.Items.Select( ConvertToListItem ).ToArray();
		}

		/// <summary>
		/// System.Drawing splits the packed value into channels, so 0xFF3366CC yields A 255, R
		/// 0x33, G 0x66, B 0xCC for the WPF colour.
		/// </summary>
		private Color ConvertColor( int aRGB ) {
			var rColor = System.Drawing.Color.FromArgb( aRGB );
			return Color.FromArgb( rColor.A, rColor.R, rColor.G, rColor.B );
		}

		private GoogleCalendarListItem ConvertToListItem( CalendarListEntry entry ) {
			var item = new GoogleCalendarListItem();
			item.IsSelected = false;
			item.Id = entry.Id;
			item.Name = entry.Summary;
			item.Description = entry.Description;
			item.Color = new SolidColorBrush( ConvertColor( entry.BackgroundColor.ToRgb() ) );
			return item;
		}
	}
}
