/*
 * Turns calendar items for one timeline into activities clipped to the from–to window. The public
 * GetEvents chooses a source: stored username and password go to the legacy Exchange service, and
 * a stored token cache goes to office365CalendarService. If neither is present it throws. Each
 * source's items go to a private overload that makes one group for the whole result, keeps the
 * items that overlap the window, and clamps their start and end to from and to. Legacy item times
 * get dayStartShift applied, while Office 365 items use their local times.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ClientPlugins.Timelines.ExchangeCalendar.Exchange365WS;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public static class ExchangeCalendarImporter
    {
        /// <summary>
        /// Credentials win over a token cache, so a timeline holding both uses the legacy service.
        /// The username is only looked up once a password is found, and both casts to string throw
        /// if either property holds another type.
        /// </summary>
        public static Activity[] GetEvents(
            ExchangeCalendarTimeline timeline,
            Func<Group> getNewGroup,
            Func<Activity> getNewActivity,
            DateTime from,
            DateTime to,
            Office365CalendarService office365CalendarService,
            Func<string, string> decryptPassword,
            TimeSpan dayStartShift)
        {
            if (timeline.Properties.TryGetValue("Password", out object password)
                && timeline.Properties.TryGetValue("Username", out object username))
            {
                // The stored password is passed through decryptPassword before the call, and the
                // returned list is copied to an array for the overload.
                var exchangeCalendarItems = LegacyApi.ExchangeCalendarService.GetCalendarItems((string)username, decryptPassword((string)password), from, to);

                return GetEvents(getNewActivity, getNewGroup, exchangeCalendarItems.ToArray(), from, to, dayStartShift);
            }

            if (timeline.SerializedTokenCache != null)
            {
                var exchangeCalendarItems = office365CalendarService.GetEvents(from, to, timeline);

                return GetEvents(getNewActivity, getNewGroup, exchangeCalendarItems, from, to, dayStartShift);
            }

            // Reached only when the timeline has neither both credential properties nor a token
            // cache.
            throw new Exception("Exchange Calendar, Office 365 CalendarItems could not be loaded");
        }

        private static Activity[] GetEvents(
            Func<Activity> getNewActivity,
            Func<Group> getNewGroup,
            CalendarItemType[] exchangeCalendarItems,
            DateTime from,
            DateTime to,
            TimeSpan dayStartShift)
        {
            var activities = new List<Activity> { };
            // The group is requested before the loop, so empty input still creates and names a
            // group but returns an empty array.
            var group = getNewGroup();

            group.Name = "Exchange";

            for (var i = 0; i < exchangeCalendarItems.Length; i++)
            {
                var calItem = exchangeCalendarItems[i];

                // Overlap test with open ends: for a window of 9:00–17:00, an item from 8:00 to
                // 9:00 is dropped, and an item from 8:00 to 10:00 is kept.
                if (calItem.Start.GetTimeWithShift(dayStartShift) < to && calItem.End.GetTimeWithShift(dayStartShift) > from)
                {
                    var newActivity = getNewActivity();

                    newActivity.Group = group;

                    // A subject "Sync" with required attendees A and B gives "Sync, Attendees: A,
                    // B.". A null or empty attendee array leaves just the subject.
                    newActivity.Title = calItem.Subject + (calItem.ArrayOfRequiredAttendees != null && calItem.ArrayOfRequiredAttendees.Length > 0 ? ", Attendees: "
                                                     + string.Join(", ", calItem.ArrayOfRequiredAttendees) + "." : "");
                    newActivity.TagKeywords = calItem.Subject;
                    newActivity.Notes = calItem.Body;
                    // Clamps to the window, so an 8:00–10:00 item in a 9:00–17:00 window starts at
                    // 9:00. The end is clamped to `to` the same way.
                    newActivity.Start = calItem.Start.GetTimeWithShift(dayStartShift) < from ? from : calItem.Start.GetTimeWithShift(dayStartShift);
                    newActivity.End = calItem.End.GetTimeWithShift(dayStartShift) > to ? to : calItem.End.GetTimeWithShift(dayStartShift);
                    newActivity.FillGapOnly = false;

                    activities.Add(newActivity);
                }
            }

            return activities.ToArray();
        }

        /// <summary>
        /// Same shape as the legacy overload, but the group is named "Exchange 365" and item times
        /// are read through LocalDateTime.
        /// </summary>
        private static Activity[] GetEvents(
            Func<Activity> getNewActivity,
            Func<Group> getNewGroup,
            Office365CalendarEvent[] exchangeCalendarItems,
            DateTime from,
            DateTime to,
            TimeSpan dayStartShift)
        {
            var activities = new List<Activity> { };
            var group = getNewGroup();

            group.Name = "Exchange 365";

            for (var i = 0; i < exchangeCalendarItems.Length; i++)
            {
                var calItem = exchangeCalendarItems[i];

                // Items outside the range are skipped.
                // Office 365 times use local time with no day start shift.
                if (calItem.Start.LocalDateTime >= to || calItem.End.LocalDateTime <= from)
                {
                    continue;
                }

                var newActivity = getNewActivity();

                newActivity.Group = group;

                // A title "Review" with an email E and addresses X and Y gives "Review\n by: E\n\n
                // location: X, Y". Each part is left out when its value is empty or null.
                newActivity.Title = calItem.Title
                                    + (!string.IsNullOrEmpty(calItem.EmailAddress) ? "\n by: " + calItem.EmailAddress + "\n" : "")
                                    + (calItem.Address != null && calItem.Address.Length > 0 ? "\n location: " + string.Join<object>(", ", calItem.Address) : "");

                newActivity.TagKeywords = calItem.Title;
                // Notes hold the organizer email, not an item body.
                newActivity.Notes = calItem.EmailAddress;
                // Clamping works as in the legacy overload: local times before `from` become
                // `from`, and those after `to` become `to`.
                newActivity.Start = calItem.Start.LocalDateTime < from ? from : calItem.Start.LocalDateTime;
                newActivity.End = calItem.End.LocalDateTime > to ? to : calItem.End.LocalDateTime;
                newActivity.FillGapOnly = false;

                activities.Add(newActivity);
            }

            return activities.ToArray();
        }
    }
}
