/*
 * Defines a timeline type whose settings live as named properties on the base Timeline. Each
 * property reads through GetPropertyValueOrDefault and writes through SetPropertyValue under a
 * fixed string key.
 */
using System;
using Finkit.ManicTime.Plugins.Timelines;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class GoogleCalendarTimeline : Timeline
    {
        public int GroupColor
        {
            // The getter and setter must use the same key string, or a value written here would
            // never be read back.
            get => GetPropertyValueOrDefault<int>("GROUP_COLOR");
            set => SetPropertyValue("GROUP_COLOR", value);
        }

        public string[] CalendarsToShow
        {
            get => GetPropertyValueOrDefault<string[]>("CALENDARS_TO_SHOW");
            set => SetPropertyValue("CALENDARS_TO_SHOW", value);
        }

        /// <summary>The key of the account's token in the plug-in's token store.</summary>
        public string UserId
        {
            get => GetPropertyValueOrDefault<string>("USER_ID");
            set => SetPropertyValue("USER_ID", value);
        }

        /// <summary>
        /// Adds no setup of its own; all four arguments go straight to the base constructor.
        /// </summary>
        public GoogleCalendarTimeline(TimelineType timelineType, string typeName, string genericTypeName, Func<Timeline, string> getDefaultDisplayName) :
            base(timelineType, typeName, genericTypeName, getDefaultDisplayName)
        {
        }
    }
}
