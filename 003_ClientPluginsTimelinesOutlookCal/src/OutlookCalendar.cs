using System;
using System.Collections.Generic;
using Finkit.ManicTime.Plugins.Timelines;

namespace ClientPlugins.Timelines.OutlookCalendar;

/// <summary>
/// One chosen calendar; OutlookCalendarId identifies it in the calendar source.
/// </summary>
public class OutlookCalendar
{
    public string Name { get; set; }
    public int Color { get; set; }
    public string OutlookCalendarId { get; set; }
}

public class OutlookCalendarTimeline : Timeline
{
    public List<OutlookCalendar> OutlookCalendars
    {
        // When nothing is stored yet, a new empty list is stored and returned, so callers can add
        // to it and the change is kept in the timeline's properties.
        get => GetPropertyValueOrDefault<List<OutlookCalendar>>
                   ( nameof
                         (
                           OutlookCalendars
                         ) ) ?? ( OutlookCalendars = new() );

        set => SetPropertyValue( nameof( OutlookCalendars ), value );
    }

    public bool UseCategories
    {
        get
        {
            bool? useCategories = GetPropertyValueOrDefault<bool?>( nameof( UseCategories ) );
            // A missing value is written back as false, so later reads find it stored.
            return useCategories ?? ( UseCategories = false );
        }

        set => SetPropertyValue( nameof( UseCategories ), value );
    }

    public
    OutlookCalendarTimeline( TimelineType timelineType, string typeName, string genericTypeName,
                             Func<Timeline, string> getDefaultDisplayName ) : base( timelineType, typeName,
        genericTypeName, getDefaultDisplayName ) {}
}
