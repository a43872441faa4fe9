/*
 * Obtains Office 365 calendar read tokens through MSAL, either silently from a previously
 * serialized token cache or through an interactive sign-in, and hands each result to a shared
 * Office365Credentials object. The tokenCache field links the steps. RefreshTokenSilentlyAsync
 * seeds it from the credentials, the before-access callback loads it into MSAL, and the
 * after-access callback writes changed caches back into it, so it is current when
 * SetGlobalCredentials copies it. A silent attempt that needs the user falls through to
 * interactive sign-in, while other errors are logged rather than rethrown.
 */
namespace ClientPlugins.Timelines.ExchangeCalendar
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    using Microsoft.Identity.Client;

    public class Office365Authentication
    {
        /// <summary>
        /// Global credentials from Office365
        /// </summary>
        private readonly Office365Credentials globalCredentials;

        /// <summary>
        /// Serialized MSAL cache bytes shared by both callbacks and passed on to the credentials;
        /// null until seeded or until MSAL reports a changed cache.
        /// </summary>
        private byte[] tokenCache;

        /// <summary>
        /// Creates new instance of Authentication object.
        /// </summary>
        public Office365Authentication(Office365Credentials globalCredentials)
        {
            this.globalCredentials = globalCredentials;
        }

        /// <summary>
        /// Authenticates the user and stores the received credentials.
        /// </summary>
        /// <returns></returns>
        public async Task AuthenticateAsync()
        {
            var client = PublicClientApplicationBuilder
                .Create(ExchangeCalendarConstants.ExchangeCalendarClientId)
                .WithTenantId(ExchangeCalendarConstants.Organizations)
                .WithDefaultRedirectUri()
                .Build();

            // The callback is attached before the token request, so the cache MSAL writes during
            // sign-in reaches tokenCache before it is handed to the credentials below.
            client.UserTokenCache.SetAfterAccess(this.AfterAccessNotification);

            string[] scopes = new string[] { "Calendars.ReadBasic" };

            // Nothing in this method catches failures or a cancelled prompt, so they propagate to
            // the caller.
            AuthenticationResult authenticationResult = await client.AcquireTokenInteractive(scopes).ExecuteAsync();

            this.globalCredentials.SetGlobalCredentials(
                authenticationResult,
                this.tokenCache,
                ExchangeCalendarConstants.TokenCacheSerializerVersion);
        }

        /// <summary>
        /// Refreshes token silently.
        /// </summary>
        public async Task RefreshTokenSilentlyAsync(bool shouldAuthenticate)
        {
            try
            {
                // Seeding happens first so the before-access callback has bytes to load; these
                // same bytes reach SetGlobalCredentials if MSAL reports no cache change.
                this.tokenCache = this.globalCredentials.SerializedTokenCache;

                if (shouldAuthenticate)
                {
                    await this.AuthenticateAsync().ConfigureAwait(false);
                }
                else
                {
                    var client = PublicClientApplicationBuilder
                        .Create(ExchangeCalendarConstants.ExchangeCalendarClientId)
                        .WithTenantId(ExchangeCalendarConstants.Organizations)
                        .Build();

                    // This must be registered before GetAccountsAsync, the first cache read, or
                    // the account list would come from an empty cache.
                    client.UserTokenCache.SetBeforeAccess(this.BeforeAccessNotification);

                    /* Try getting existing user's account. */
                    IEnumerable<IAccount> accounts = await client.GetAccountsAsync().ConfigureAwait(false);

                    // Attached here so the refreshed tokens written by the silent request are
                    // copied back into tokenCache.
                    client.UserTokenCache.SetAfterAccess(this.AfterAccessNotification);

                    string[] scopes = new string[] { "Calendars.ReadBasic" };

                    // With no cached account FirstOrDefault yields null, which MSAL answers with
                    // MsalUiRequiredException, so the catch below starts an interactive sign-in.
                    AuthenticationResult result = await client.AcquireTokenSilent(scopes, accounts.FirstOrDefault()).ExecuteAsync();

                    this.globalCredentials.SetGlobalCredentials(result, this.tokenCache, ExchangeCalendarConstants.TokenCacheSerializerVersion);
                }
            }
            catch (Exception e)
            {
                /* Authorized user is not available, needs authentication. */
                if (e is MsalUiRequiredException)
                {
                    // This call runs outside the try, so its exceptions reach the caller.
                    await this.AuthenticateAsync().ConfigureAwait(false);
                }
                else
                {
                    ErrorLogger.TrackException(e);
                }
            }
        }

        /// <summary>
        /// Stores token cache information after access when it has changed.
        /// </summary>
        private void AfterAccessNotification(TokenCacheNotificationArgs args)
        {
            // A read-only access leaves the previously stored bytes in place.
            if (args.HasStateChanged)
            {
                this.tokenCache = args.TokenCache.SerializeMsalV3();
            }
        }

        /// <summary>
        /// Loads stored token cache information before access.
        /// </summary>
        private void BeforeAccessNotification(TokenCacheNotificationArgs args)
        {
            // Null means nothing is stored, so MSAL starts from an empty cache.
            if (this.tokenCache != null)
            {
                try
                {
                    // The bytes are read as MSAL v3 format first; false keeps existing in-memory
                    // entries instead of clearing them.
                    args.TokenCache.DeserializeMsalV3(this.tokenCache, false);
                }
                catch (Exception ex)
                {
                    ErrorLogger.TrackException(ex);

                    try
                    {
                        // As a fallback the same bytes are tried in the older v2 format; if that
                        // also fails the cache stays as MSAL had it.
                        args.TokenCache.DeserializeMsalV2(this.tokenCache);
                    }
                    catch (Exception e)
                    {
                        ErrorLogger.TrackException(e);
                    }
                }
            }
        }
    }
}
