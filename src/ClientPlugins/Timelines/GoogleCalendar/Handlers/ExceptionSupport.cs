using System;
using System.Windows;

namespace ClientPlugins.Timelines.GoogleCalendar.Handlers
{
    public static class ExceptionSupport
    {
        /// <summary>Shows the error's message in a message box owned by the view's window; no error shows nothing.</summary>
        public static void ShowErrorMessage(object view, Exception error)
        {
            if (error == null)
                return;
            var owner = view is DependencyObject element ? Window.GetWindow(element) : null;
            if (owner != null)
                MessageBox.Show(owner, error.Message, "Google Calendar", MessageBoxButton.OK, MessageBoxImage.Error);
            else
                MessageBox.Show(error.Message, "Google Calendar", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
}
