/*
 * Holds the stored settings of a timeline that imports calendar events: the chosen calendars, each
 * with name, color, id and placement, and a flag for using categories. Both settings live in the
 * timeline's property store and get a default the first time they are read. Event queries for a
 * date range go to OutlookCalendarImporter together with factories for new groups and activities
 * and a day-start shift. The instance path uses the timeline's own settings and a shift from the
 * caller. The static path takes the calendars and flag as arguments and derives the shift from
 * global app settings.
 */
using System;
using System.Collections.Generic;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;

namespace ClientPlugins.Timelines.OutlookCalendar;

public class OutlookCalendar
{
    public string Name { get; set; }
    public int Color { get; set; }
    public string OutlookCalendarId { get; set; }
    public int Placement { get; set; }
}

public class OutlookCalendarTimeline : Timeline
{
    public List<OutlookCalendar> OutlookCalendars
    {
        // When the store yields null, a new empty list is assigned through the setter and that
        // same list is returned, so later reads find a stored value.
        get => GetPropertyValueOrDefault<List<OutlookCalendar>>( nameof( OutlookCalendars ) ) ?? ( OutlookCalendars = new() );

        set => SetPropertyValue( nameof( OutlookCalendars ), value );
    }

    public bool UseCategories
    {
        get
        {
            bool? useCategories = GetPropertyValueOrDefault<bool?>( nameof( UseCategories ) );
            // A missing value is stored as false on first read, then false is returned.
            return useCategories ?? ( UseCategories = false );
        }

        set => SetPropertyValue( nameof( UseCategories ), value );
    }

    public OutlookCalendarTimeline( TimelineType timelineType, string typeName, string genericTypeName,
                                    Func<Timeline, string> getDefaultDisplayName )
        : base( timelineType, typeName, genericTypeName, getDefaultDisplayName ) {}

    /// <summary>
    /// The day-start shift: the settings' default duration threshold ("h:m"), one hour when unset.
    /// </summary>
    public static TimeSpan IntervalForSettings( IGlobalAppSettingsSnapshot settings ) =>
        TimeSpan.Parse( settings.Get<string>( nameof( GlobalAppSettings.DefaultDurationThreshold ) ) ?? "1:0" );

    /// <summary>
    /// Reads OutlookCalendars and UseCategories at call time, so it reflects the latest saved
    /// selection.
    /// </summary>
    public Activity[] Query( Func<Group> getNewGroup, Func<Activity> getNewActivity, DateTime from, DateTime to,
                             TimeSpan dayStartShift ) =>
        OutlookCalendarImporter.GetEvents( OutlookCalendars, UseCategories, getNewGroup, getNewActivity, from, to,
                                           dayStartShift );

    public static List<OutlookCalendarFolder> GetInstalledCalendars() => OutlookCalendarImporter.GetAllCalendarFolders();

    /// <summary>
    /// Needs no timeline instance, so calendars can be queried before any timeline is saved.
    /// </summary>
    public static Activity[] GetActivities( List<OutlookCalendar> outlookCalendars, bool useCategories,
                                            Func<Group> getNewGroup, Func<Activity> getNewActivity, DateTime from,
                                            DateTime to, IGlobalAppSettingsSnapshot settings ) =>
        OutlookCalendarImporter.GetEvents( outlookCalendars, useCategories, getNewGroup, getNewActivity, from, to,
                                           IntervalForSettings( settings ) );
}
