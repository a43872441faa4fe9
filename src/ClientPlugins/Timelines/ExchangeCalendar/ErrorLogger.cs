using System;
using Finkit.ManicTime.Shared;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    /// <summary>Hands an exception the plug-in goes on after to the host's log.</summary>
    internal static class ErrorLogger
    {
        public static void TrackException(Exception exception) => ExceptionLogger.LogSilently(exception);
    }
}
