/*
 * A timeline whose settings all live in the base Properties dictionary. Each property reads its
 * key through GetPropertyValueOrDefault and writes by assigning that key, so an unset value comes
 * back as the type's default. SerializedTokenCache is what the importer checks to take the Office
 * 365 path.
 */
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins.Timelines;
using System;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public class ExchangeCalendarTimeline : Timeline
    {
        /// <summary>
        /// Stored under the key "ColorName", not "Color", so saved values are looked up by that
        /// key.
        /// </summary>
        public int Color
        {
            get { return this.GetPropertyValueOrDefault<int>("ColorName"); }
            set { this.Properties["ColorName"] = value; }
        }
        public string AccessToken
        {
            get { return this.GetPropertyValueOrDefault<string>("AccessToken"); }
            set { this.Properties["AccessToken"] = value; }
        }
        /// <summary>
        /// Kept as an int array. When it is unset it reads as null, and the importer then skips the
        /// Office 365 source.
        /// </summary>
        public int[] SerializedTokenCache
        {
            get { return this.GetPropertyValueOrDefault<int[]>("SerializedTokenCache"); }
            set { this.Properties["SerializedTokenCache"] = value; }
        }
        public string ValidUntilUtc
        {
            get { return this.GetPropertyValueOrDefault<string>("ValidUntilUtc"); }
            set { this.Properties["ValidUntilUtc"] = value; }
        }
        public string SerializedTokenCacheFormat
        {
            get { return this.GetPropertyValueOrDefault<string>("SerializedTokenCacheFormat"); }
            set { this.Properties["SerializedTokenCacheFormat"] = value; }
        }
        public string ExchangeCalendarId
        {
            get { return this.GetPropertyValueOrDefault<string>("ExchangeCalendarId"); }
            set { this.Properties["ExchangeCalendarId"] = value; }
        }
        public string AccountId
        {
            get { return this.GetPropertyValueOrDefault<string>("AccountId"); }
            set { this.Properties["AccountId"] = value; }
        }
        /// <summary>
        /// One timeline shows one calendar.
        /// </summary>
        public int GetTimelinesTobeCreated() => Constants.Basic.OneTimeline;
        /// <summary>
        /// Passes every argument straight to the base Timeline and adds no state of its own.
        /// </summary>
        public ExchangeCalendarTimeline(
            TimelineType timelineType,
            string typeName,
            string genericTypeName,
            Func<Timeline, string> getDefaultDisplayName)
            : base(
                timelineType,
                typeName,
                genericTypeName,
                getDefaultDisplayName)
        { }
    }
}
