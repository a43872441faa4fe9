/*
 * Fetches calendar items from the Office 365 EWS SOAP endpoint for a date range, signing in with a
 * user name and password over HTTPS. Each call builds its own binding, endpoint, client and
 * calendar view, so no state is shared between calls. After the request the channel is closed on
 * success, or aborted before the exception is rethrown.
 */
using System;
using System.Collections.Generic;
using ClientPlugins.Timelines.ExchangeCalendar.Exchange365WS;
using System.ServiceModel;

namespace ClientPlugins.Timelines.ExchangeCalendar.LegacyApi
{
    public class ExchangeCalendarService
    {
        public static IEnumerable<CalendarItemType> GetCalendarItems(string username, string password, DateTime from, DateTime to)
        {

            Uri uri = new Uri("https://outlook.office365.com/ews/exchange.asmx");
            BasicHttpBinding binding = new BasicHttpBinding();
            // Transport mode puts security on TLS, and the Basic credential type sends the user
            // name and password in the HTTP header, so the endpoint must stay https.
            binding.Security.Mode = BasicHttpSecurityMode.Transport;
            binding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Basic;

            EndpointAddress endpointAddress = new EndpointAddress(uri);

            ExchangeServicePortTypeClient client = new ExchangeServicePortTypeClient(binding, endpointAddress);
            client.ClientCredentials.UserName.UserName = username;
            client.ClientCredentials.UserName.Password = password;
            CalendarViewType calendarView = new CalendarViewType();
            calendarView.StartDate = from;
            calendarView.EndDate = to;
            calendarView.MaxEntriesReturned = 40;
            // Without the Specified flag set to true, the serializer leaves out the 40-entry limit
            // from the request.
            calendarView.MaxEntriesReturnedSpecified = true;

            try
            {
                var items = client.GetCalendarItems(calendarView);
                // The items are already in memory, so closing the channel here does not affect the
                // returned result.
                client.Close();
                return items;
            }
            catch
            {
                // A faulted channel cannot be closed, only aborted.
                client.Abort();
                throw;
            }
        }
    }
}
