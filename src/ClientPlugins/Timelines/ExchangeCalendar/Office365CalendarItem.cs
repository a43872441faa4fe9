/*
 * Holds one calendar event as a plain data object. Each value sits in a private field behind a
 * get/set property that stores and returns it unchanged, with no validation, defaults or
 * cross-field rules. Nested public classes model the grouped parts of an event (response status,
 * body, start and end, organizer, locations), and the top-level class holds references to them. No
 * constructor runs, so reference-typed members stay null and value-typed members stay at their
 * language defaults until something assigns them. Readers must therefore check for null before
 * reaching into any nested object or list.
 */
using System;
using System.Collections.Generic;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public class Office365CalendarItem
    {
        /// <summary>
        /// Until assigned, strings, lists and nested objects are null, the DateTime fields are
        /// DateTime.MinValue, the int is 0 and the flags are false.
        /// </summary>
        private string _id;
        /// <summary>
        /// No time zone is stored with these two timestamps, so whether they mean local or UTC time
        /// depends entirely on whoever assigns them.
        /// </summary>
        private DateTime _createdDateTime;
        private DateTime _lastModifiedDateTime;
        private string _changeKey;
        private List<object> _categories;
        private string _originalStartTimeZone;
        private string _originalEndTimeZone;
        private string _iCalUId;
        /// <summary>
        /// An unset value reads as 0, which looks the same as a reminder at the start time. Nothing
        /// here ties this value to _isReminderOn, so check both.
        /// </summary>
        private int _reminderMinutesBeforeStart;
        private bool _isReminderOn;
        private bool _hasAttachments;
        private string _subject;
        private string _bodyPreview;
        private string _importance;
        private string _sensitivity;
        private bool _isAllDay;
        private bool _isCancelled;
        private bool _isOrganizer;
        private bool _responseRequested;
        /// <summary>
        /// Typed as object, these three fields accept any value. Callers must test the runtime type
        /// before casting, and null is also possible.
        /// </summary>
        private object _seriesMasterId;
        private string _showAs;
        private string _type;
        private string _webLink;
        private object _onlineMeetingUrl;
        private object _recurrence;
        private ResponseStatus _responseStatus;
        private Body _body;
        private Start _start;
        private End _end;
        private Location _location;
        /// <summary>
        /// The single _location and the _locations list are independent. Setting one never updates
        /// the other, so they can disagree.
        /// </summary>
        private List<Location> _locations;
        /// <summary>
        /// Attendees are untyped objects, unlike the organizer, so each entry has to be inspected
        /// before use.
        /// </summary>
        private List<object> _attendees;
        private Organizer _organizer;

        public string id
        {
            get { return _id; }
            set { _id = value; }
        }

        public DateTime createdDateTime
        {
            get { return _createdDateTime; }
            set { _createdDateTime = value; }
        }

        public DateTime lastModifiedDateTime
        {
            get { return _lastModifiedDateTime; }
            set { _lastModifiedDateTime = value; }
        }

        public string changeKey
        {
            get { return _changeKey; }
            set { _changeKey = value; }
        }

        /// <summary>
        /// The getter hands back the stored list itself, not a copy. Adding to or clearing the
        /// returned list changes this item, and the list is null if never set.
        /// </summary>
        public List<object> categories
        {
            get { return _categories; }
            set { _categories = value; }
        }

        public string originalStartTimeZone
        {
            get { return _originalStartTimeZone; }
            set { _originalStartTimeZone = value; }
        }

        public string originalEndTimeZone
        {
            get { return _originalEndTimeZone; }
            set { _originalEndTimeZone = value; }
        }

        public string iCalUId
        {
            get { return _iCalUId; }
            set { _iCalUId = value; }
        }

        public int reminderMinutesBeforeStart
        {
            get { return _reminderMinutesBeforeStart; }
            set { _reminderMinutesBeforeStart = value; }
        }

        public bool isReminderOn
        {
            get { return _isReminderOn; }
            set { _isReminderOn = value; }
        }

        public bool hasAttachments
        {
            get { return _hasAttachments; }
            set { _hasAttachments = value; }
        }

        public string subject
        {
            get { return _subject; }
            set { _subject = value; }
        }

        public string bodyPreview
        {
            get { return _bodyPreview; }
            set { _bodyPreview = value; }
        }

        /// <summary>
        /// Importance, sensitivity, showAs and type are free-form strings. No set of allowed values
        /// is enforced, so comparisons must handle unexpected text and casing themselves.
        /// </summary>
        public string importance
        {
            get { return _importance; }
            set { _importance = value; }
        }

        public string sensitivity
        {
            get { return _sensitivity; }
            set { _sensitivity = value; }
        }

        /// <summary>
        /// Nothing checks this flag against start and end, so an all-day item may carry any times.
        /// </summary>
        public bool isAllDay
        {
            get { return _isAllDay; }
            set { _isAllDay = value; }
        }

        public bool isCancelled
        {
            get { return _isCancelled; }
            set { _isCancelled = value; }
        }

        public bool isOrganizer
        {
            get { return _isOrganizer; }
            set { _isOrganizer = value; }
        }

        public bool responseRequested
        {
            get { return _responseRequested; }
            set { _responseRequested = value; }
        }

        public object seriesMasterId
        {
            get { return _seriesMasterId; }
            set { _seriesMasterId = value; }
        }

        public string showAs
        {
            get { return _showAs; }
            set { _showAs = value; }
        }

        /// <summary>
        /// The property is named type, so it is separate from GetType() and from the nested type
        /// names.
        /// </summary>
        public string type
        {
            get { return _type; }
            set { _type = value; }
        }

        public string webLink
        {
            get { return _webLink; }
            set { _webLink = value; }
        }

        public object onlineMeetingUrl
        {
            get { return _onlineMeetingUrl; }
            set { _onlineMeetingUrl = value; }
        }

        public object recurrence
        {
            get { return _recurrence; }
            set { _recurrence = value; }
        }

        public ResponseStatus responseStatus
        {
            get { return _responseStatus; }
            set { _responseStatus = value; }
        }

        public Body body
        {
            get { return _body; }
            set { _body = value; }
        }

        /// <summary>
        /// Start and End have the same shape but are distinct classes, so one cannot be assigned
        /// where the other is expected. No rule keeps end after start.
        /// </summary>
        public Start start
        {
            get { return _start; }
            set { _start = value; }
        }

        public End end
        {
            get { return _end; }
            set { _end = value; }
        }

        public Location location
        {
            get { return _location; }
            set { _location = value; }
        }

        public List<Location> locations
        {
            get { return _locations; }
            set { _locations = value; }
        }

        public List<object> attendees
        {
            get { return _attendees; }
            set { _attendees = value; }
        }

        public Organizer organizer
        {
            get { return _organizer; }
            set { _organizer = value; }
        }

        // Helper Classes
        public class ResponseStatus
        {
            private string _response;
            private DateTime _time;

            public string response
            {
                get { return _response; }
                set { _response = value; }
            }

            /// <summary>
            /// Reads as DateTime.MinValue when no response time was assigned, so test for that
            /// value before displaying it.
            /// </summary>
            public DateTime time
            {
                get { return _time; }
                set { _time = value; }
            }
        }

        /// <summary>
        /// The body text is kept as given. contentType is only a label next to it; nothing here
        /// parses or converts the content.
        /// </summary>
        public class Body
        {
            private string _contentType;
            private string _content;

            public string contentType
            {
                get { return _contentType; }
                set { _contentType = value; }
            }

            public string content
            {
                get { return _content; }
                set { _content = value; }
            }
        }

        /// <summary>
        /// dateTime is meaningful only together with the timeZone string beside it. Convert using
        /// both, for example 09:00 with a zone name, rather than treating dateTime alone as an
        /// absolute instant.
        /// </summary>
        public class Start
        {
            private DateTime _dateTime;
            private string _timeZone;

            public DateTime dateTime
            {
                get { return _dateTime; }
                set { _dateTime = value; }
            }

            public string timeZone
            {
                get { return _timeZone; }
                set { _timeZone = value; }
            }
        }

        public class End
        {
            private DateTime _dateTime;
            private string _timeZone;

            public DateTime dateTime
            {
                get { return _dateTime; }
                set { _dateTime = value; }
            }

            public string timeZone
            {
                get { return _timeZone; }
                set { _timeZone = value; }
            }
        }

        public class Address
        {
        }

        /// <summary>
        /// EmailAddress is reached only through Organizer here, and both name and address may be
        /// null.
        /// </summary>
        public class EmailAddress
        {

            private string _name;
            private string _address;

            public string name
            {
                get { return _name; }
                set { _name = value; }
            }

            public string address
            {
                get { return _address; }
                set { _address = value; }
            }
        }

        /// <summary>
        /// Organizer only wraps an EmailAddress, so reading a name takes two null checks:
        /// organizer, then emailAddress.
        /// </summary>
        public class Organizer
        {
            private EmailAddress _emailAddress;

            public EmailAddress emailAddress
            {
                get { return _emailAddress; }
                set { _emailAddress = value; }
            }
        }

        /// <summary>
        /// Unset latitude and longitude both read 0, which is a real point on the map. A null
        /// Coordinates reference is the only sign that coordinates are missing.
        /// </summary>
        public class Coordinates
        {
            private double _latitude;
            private double _longitude;

            public double latitude
            {
                get { return _latitude; }
                set { _latitude = value; }
            }

            public double longitude
            {
                get { return _longitude; }
                set { _longitude = value; }
            }
        }

        /// <summary>
        /// The address and coordinates inside a Location are separate objects that stay null until
        /// assigned, independent of displayName.
        /// </summary>
        public class Location
        {
            private string _displayName;
            private string _locationUri;
            private string _locationType;
            private string _uniqueId;
            private string _uniqueIdType;
            private Address _address;
            private Coordinates _coordinates;

            public string displayName
            {
                get { return _displayName; }
                set { _displayName = value; }
            }

            public string locationUri
            {
                get { return _locationUri; }
                set { _locationUri = value; }
            }

            public string locationType
            {
                get { return _locationType; }
                set { _locationType = value; }
            }

            public string uniqueId
            {
                get { return _uniqueId; }
                set { _uniqueId = value; }
            }

            public string uniqueIdType
            {
                get { return _uniqueIdType; }
                set { _uniqueIdType = value; }
            }

            public Address address
            {
                get { return _address; }
                set { _address = value; }
            }

            public Coordinates coordinates
            {
                get { return _coordinates; }
                set { _coordinates = value; }
            }
        }

    }
}
