using System;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public static class ExchangeCalendarConstants
    {
        /// <summary>
        /// The application (client) id registered for the sign-in, from the
        /// EXCHANGE_CALENDAR_CLIENT_ID environment variable the user sets; none is kept here.
        /// </summary>
        public static string ExchangeCalendarClientId => Environment.GetEnvironmentVariable("EXCHANGE_CALENDAR_CLIENT_ID");

        /// <summary>The sign-in accepts work and school accounts of any organization.</summary>
        public const string Organizations = "organizations";

        /// <summary>The format the token cache is serialized in (SerializeMsalV3).</summary>
        public const string TokenCacheSerializerVersion = "MsalV3";
    }
}
