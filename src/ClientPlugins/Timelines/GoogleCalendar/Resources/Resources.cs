namespace ClientPlugins_Timelines_GoogleCalendar.Resources
{
    /// <summary>The plug-in's own texts.</summary>
    public static class Resources
    {
        /// <summary>
        /// Thrown by GetCredentialsAsync when the sign-in broker rejects its arguments.
        /// </summary>
        public const string msgErrorMessage = "Could not sign in to Google Calendar. Check the account and the client id and secret, then sign in again.";
    }
}
