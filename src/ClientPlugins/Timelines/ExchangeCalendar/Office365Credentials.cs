/*
 * Holds the current Office 365 access token, its UTC expiry, the account name and the serialized
 * MSAL token cache, and moves them between authentication results and a saved
 * ExchangeCalendarTimeline. SetGlobalCredentials fills it from a fresh sign-in,
 * SetGlobalCredentialsFromTimelineOptions restores it from the timeline's stored text and int
 * array, and CopyToTimeline writes it back.
 */
namespace ClientPlugins.Timelines.ExchangeCalendar
{
    using System;
    using System.Linq;

    using Microsoft.Identity.Client;

    public class Office365Credentials
    {
        internal DateTimeOffset ValidUntilUtc { get; private set; }

        internal string AccessToken { get; private set; }

        internal string Email { get; private set; }

        internal byte[] SerializedTokenCache { get; private set; }

        internal string TokenCacheFormat { get; private set; }

        public Office365Credentials(DateTimeOffset validUntilUtc, string accessToken, string email, byte[] serializedTokenCache)
        {
            this.ValidUntilUtc = validUntilUtc;
            this.AccessToken = accessToken;
            this.Email = email;
            // TokenCacheFormat is not taken here and stays null.
            this.SerializedTokenCache = serializedTokenCache;
        }

        public Office365Credentials()
        {
        }

        public void SetGlobalCredentials(AuthenticationResult authResult, byte[] serializedTokenCache, string serializedTokenCacheFormat)
        {
            // Converting to UTC keeps ValidUntilUtc true to its name whatever offset MSAL returns.
            this.ValidUntilUtc = authResult.ExpiresOn.ToUniversalTime();
            this.AccessToken = authResult.AccessToken;
            // The account's user name is kept as Email and later written to the timeline as its
            // AccountId.
            this.Email = authResult.Account.Username;
            this.SerializedTokenCache = serializedTokenCache;
            this.TokenCacheFormat = serializedTokenCacheFormat;
        }

        public void SetGlobalCredentialsFromTimelineOptions(ExchangeCalendarTimeline timeline)
        {
            try
            {
                // Parse reads the current-culture text that ValidUntilUtc.ToString produces in
                // CopyToTimeline.
                this.ValidUntilUtc = DateTimeOffset.Parse(timeline.ValidUntilUtc);
            }
            catch (FormatException)
            { 
                // Unparseable text falls back to the earliest possible expiry.
                this.ValidUntilUtc = DateTimeOffset.MinValue;
            }

            this.AccessToken = timeline.AccessToken;
            // Each int is narrowed back to the byte it was widened from when the timeline was saved.
            this.SerializedTokenCache = timeline.SerializedTokenCache.Select(x => (byte)x).ToArray();
            this.TokenCacheFormat = timeline.SerializedTokenCacheFormat;
        }

        /// <summary>
        /// Copies the token, its expiry and the account onto the timeline; the format is left to the caller.
        /// </summary>
        public void CopyToTimeline(ExchangeCalendarTimeline timeline)
        {
            timeline.AccessToken = this.AccessToken;
            // The default ToString has no fractional seconds, so an expiry of 10:30:00.750 is
            // restored as 10:30:00.
            timeline.ValidUntilUtc = this.ValidUntilUtc.ToString();
            // Each byte is widened for storage on the timeline, for example 0xFF becomes 255.
            timeline.SerializedTokenCache = this.SerializedTokenCache.Select(b => (int)b).ToArray();
            timeline.AccountId = this.Email;
        }
    }
}
