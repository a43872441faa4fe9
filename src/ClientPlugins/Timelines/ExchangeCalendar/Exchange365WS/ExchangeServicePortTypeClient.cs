using System;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml.Linq;

namespace ClientPlugins.Timelines.ExchangeCalendar.Exchange365WS
{
    /// <summary>
    /// The two operations of the Exchange web service that reading a calendar takes, sent and
    /// received as SOAP messages.
    /// </summary>
    [ServiceContract(Namespace = ExchangeServicePortTypeClient.Messages)]
    public interface ExchangeServicePortType
    {
        /// <summary>
        /// ReplyAction "*" lets the reply come back as a raw Message whatever action the server
        /// puts on it.
        /// </summary>
        [OperationContract(Action = ExchangeServicePortTypeClient.Messages + "/FindItem", ReplyAction = "*")]
        Message FindItem(Message request);

        [OperationContract(Action = ExchangeServicePortTypeClient.Messages + "/GetItem", ReplyAction = "*")]
        Message GetItem(Message request);
    }

    public class ExchangeServicePortTypeClient : ClientBase<ExchangeServicePortType>
    {
        internal const string Messages = "http://schemas.microsoft.com/exchange/services/2006/messages";
        /// <summary>
        /// Element lookups must use the matching namespace, M for messages and T for types, or
        /// Element and Descendants find nothing.
        /// </summary>
        private static readonly XNamespace M = Messages;
        private static readonly XNamespace T = "http://schemas.microsoft.com/exchange/services/2006/types";

        public ExchangeServicePortTypeClient(Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
        }

        /// <summary>
        /// The items of the mailbox's calendar in the view, a recurring item once per occurrence.
        /// FindItem lists them without body and attendees, so GetItem then reads them whole.
        /// </summary>
        public CalendarItemType[] GetCalendarItems(CalendarViewType calendarView)
        {
            var view = new XElement(M + "CalendarView",
                new XAttribute("StartDate", calendarView.StartDate),
                new XAttribute("EndDate", calendarView.EndDate));
            if (calendarView.MaxEntriesReturnedSpecified)
                view.Add(new XAttribute("MaxEntriesReturned", calendarView.MaxEntriesReturned));

            // Shallow traversal of the calendar folder with IdOnly returns only ItemIds, and
            // Descendants collects every one in the response.
            var itemIds = Call(Channel.FindItem, "FindItem", new XElement(M + "FindItem",
                    new XAttribute("Traversal", "Shallow"),
                    new XElement(M + "ItemShape", new XElement(T + "BaseShape", "IdOnly")),
                    view,
                    new XElement(M + "ParentFolderIds", new XElement(T + "DistinguishedFolderId", new XAttribute("Id", "calendar")))))
                .Descendants(T + "ItemId").ToArray();
            // An empty FindItem result skips the second request entirely.
            if (itemIds.Length == 0)
                return new CalendarItemType[0];

            // The (DateTime) casts throw when Start or End is missing. The string casts give null,
            // and ArrayOfRequiredAttendees is null when there is no RequiredAttendees element.
            return Call(Channel.GetItem, "GetItem", new XElement(M + "GetItem",
                    new XElement(M + "ItemShape", new XElement(T + "BaseShape", "AllProperties"), new XElement(T + "BodyType", "Text")),
                    new XElement(M + "ItemIds", itemIds)))
                .Descendants(T + "CalendarItem")
                .Select(item => new CalendarItemType
                {
                    Subject = (string)item.Element(T + "Subject"),
                    Body = (string)item.Element(T + "Body"),
                    Start = (DateTime)item.Element(T + "Start"),
                    End = (DateTime)item.Element(T + "End"),
                    ArrayOfRequiredAttendees = item.Element(T + "RequiredAttendees")?.Elements(T + "Attendee")
                        .Select(attendee => (string)attendee.Element(T + "Mailbox")?.Element(T + "Name")).ToArray(),
                })
                .ToArray();
        }

        /// <summary>Sends one request and hands back the reply's body; a fault or an error response throws.</summary>
        private XElement Call(Func<Message, Message> operation, string name, XElement request)
        {
            // The message version comes from the binding so the envelope matches the channel. The
            // action is built the same way as the contract's Action.
            using var reply = operation(Message.CreateMessage(Endpoint.Binding.MessageVersion, Messages + "/" + name, request.CreateReader()));
            if (reply.IsFault)
                throw new FaultException(MessageFault.CreateFault(reply, int.MaxValue), reply.Headers.Action);

            // The body is loaded into an XElement here, while the reply is still open. The using
            // disposes the reply when the method returns.
            var body = XElement.Load(reply.GetReaderAtBodyContents().ReadSubtree());
            // Only the first element with ResponseClass "Error" is reported, and one failing item
            // fails the whole call.
            var error = body.Descendants().FirstOrDefault(e => (string)e.Attribute("ResponseClass") == "Error");
            if (error != null)
                throw new InvalidOperationException((string)error.Element(M + "MessageText"));
            return body;
        }
    }

    public class CalendarViewType
    {
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public int MaxEntriesReturned { get; set; }
        /// <summary>Whether MaxEntriesReturned is sent at all.</summary>
        public bool MaxEntriesReturnedSpecified { get; set; }
    }

    public class CalendarItemType
    {
        public string Subject { get; set; }
        public string Body { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        /// <summary>The required attendees' names.</summary>
        public string[] ArrayOfRequiredAttendees { get; set; }
    }
}
