using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Finkit.ManicTime.Client.Timelines.Messaging;
using Finkit.ManicTime.Plugins.Timelines;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
	public class Office365CalendarService
	{
		private readonly Office365Authentication authentication;
		private readonly Office365Credentials globalCredentials;
		private readonly TimelinesMessageClient timelinesMessageClient;

		/// <summary>
		/// Initializes new instance of <see cref="Office365CalendarService"/>.
		/// </summary>
		/// <param name="globalCredentials">Global credentials.</param>
		/// <param name="authentication">Authentication cache.</param>
		/// <param name="timelinesMessageClient">Messages client.</param>
		public Office365CalendarService(Office365Credentials globalCredentials, Office365Authentication authentication,
			TimelinesMessageClient timelinesMessageClient)
		{
			this.globalCredentials = globalCredentials;
			this.authentication = authentication;
			this.timelinesMessageClient = timelinesMessageClient;
		}

		/// <summary>
		/// Someone is signed in once the credentials hold an access token, expired or not: a request
		/// renews it first.
		/// </summary>
		public bool IsUserLoggedIn() => !string.IsNullOrEmpty(globalCredentials.AccessToken);

		/// <summary>
		/// The events between two instants. The credentials are the shared ones this service signs in with.
		/// </summary>
		public async Task<Office365CalendarEvent[]> GetCalendarEvents(Office365Credentials credentials, DateTimeOffset from, DateTimeOffset to,
			CancellationToken cancellationToken)
		{
			var items = await GetCalendarItems(from.UtcDateTime, to.UtcDateTime).WaitAsync(cancellationToken).ConfigureAwait(false);
			return items.Select(item => new Office365CalendarEvent(item)).ToArray();
		}

		/// <summary>
		/// The events between two times, for the importer; credentials renewed on the way are saved on the timeline.
		/// </summary>
		public Office365CalendarEvent[] GetEvents(DateTime from, DateTime to, ExchangeCalendarTimeline timeline) =>
			GetCalendarItems(from, to, timeline).GetAwaiter().GetResult().Select(item => new Office365CalendarEvent(item)).ToArray();

		public async Task<Office365CalendarItem[]> GetCalendarItems(DateTime from, DateTime to, ExchangeCalendarTimeline timeline = null)
		{
			// request new token if expired first
			await RefreshAccessToken(timeline).ConfigureAwait(false);

			var authorization = new AuthenticationHeaderValue(StringTable.GetString(21268), globalCredentials.AccessToken);
			string content;

			using (var httpClient = new HttpClient())
			{
				httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue(StringTable.GetString(21261)));
				httpClient.DefaultRequestHeaders.Add(StringTable.GetString(21225), StringTable.GetString(21143));
				httpClient.DefaultRequestHeaders.Authorization = authorization;

				// request list of calendar events
				var response = await httpClient.GetAsync(
					$"{StringTable.GetString(21308)}{from.ToString(StringTable.GetString(21244))}{StringTable.GetString(21246)}{to.ToString(StringTable.GetString(21244))}{StringTable.GetString(21231)}")
					.ConfigureAwait(false);

				// The body is read before the status check so that a failure message can include
				// the server's response.
				content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

				if (!response.IsSuccessStatusCode)
					throw new Exception($"{StringTable.GetString(21134)}{response.StatusCode}{StringTable.GetString(21087)}{content}");
			}

			// Only the array under a single top-level property is deserialized; a missing property
			// or a body that is not JSON throws here.
			var result = JsonConvert.DeserializeObject<Office365CalendarItem[]>(
				JObject.Parse(content)[StringTable.GetString(21074)].ToString(),
				new JsonSerializerSettings());
			return result;
		}

		/// <summary>
		/// Requests a new token when the current one is about to expire.
		/// </summary>
		/// <param name="timeline">Instance to update.</param>
		private async Task RefreshAccessToken(ExchangeCalendarTimeline timeline)
		{
			TimeSpan margin = TimeSpan.FromMinutes(EmbeddedData.DoubleAt(0));

			// Renews when the token has already expired or will expire within the margin, so a
			// token cannot lapse between this check and the request below.
			if (globalCredentials.ValidUntilUtc < DateTime.UtcNow.Add(margin))
			{
				// Without a token cache there is nothing to renew silently, so a full token
				// request is made instead.
				if (globalCredentials.SerializedTokenCache == null)
					await authentication.AuthenticateAsync().ConfigureAwait(false);
				else
					await authentication.RefreshTokenSilentlyAsync(false).ConfigureAwait(false);

				// Credentials are copied onto the timeline only after a renewal and only when a
				// timeline was passed in; callers without a timeline just get the refreshed global
				// credentials.
				if (timeline != null)
					UpdateTimeline(timeline);
			}
		}

		/// <summary>
		/// Copies the current credentials to the timeline and stores it.
		/// </summary>
		/// <param name="timeline">Instance to update.</param>
		private void UpdateTimeline(ExchangeCalendarTimeline timeline)
		{
			globalCredentials.CopyToTimeline(timeline);

			// Blocks on the update so the saved version is known before returning.
			Timeline savedTimeline = timelinesMessageClient.UpdateTimelineAsync(timeline, CancellationToken.None).Result;
			// Takes the version the service assigned, so the next update of this instance carries
			// the current version.
			timeline.Version = savedTimeline.Version;
		}
	}
}
