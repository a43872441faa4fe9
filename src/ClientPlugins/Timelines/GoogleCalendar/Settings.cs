using System;
using Finkit.ManicTime.Shared.AppSettings;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    /// <summary>
    /// The OAuth client the plug-in signs in to Google with. The user provides its id and secret
    /// in the environment variables GOOGLE_CALENDAR_CLIENT_ID and GOOGLE_CALENDAR_CLIENT_SECRET.
    /// </summary>
    public static class Settings
    {
        public const string ApplicationName = "ClientPlugins.Timelines.GoogleCalendar";

        public static SettingValue<string> UserName => new SettingValue<string>(Environment.GetEnvironmentVariable("GOOGLE_CALENDAR_CLIENT_ID"));

        public static SettingValue<string> Password => new SettingValue<string>(Environment.GetEnvironmentVariable("GOOGLE_CALENDAR_CLIENT_SECRET"));
    }
}
