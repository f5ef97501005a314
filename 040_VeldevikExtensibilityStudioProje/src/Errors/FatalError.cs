/*
 * Shows a modal fatal-error box with an OK button and a hand icon, then ends the process with exit
 * code -1.
 */
using System;

namespace Veldevik.ExtensibilityStudio.ProjectConverter.Errors
{
    internal static class FatalError
    {
        public static void Report(string message)
        {
            System.Windows.MessageBox.Show(
                "Fatal error: " + message,
                "VeldeVik Studio Project Converter Fatal Error",
                System.Windows.MessageBoxButton.OK,
                System.Windows.MessageBoxImage.Hand);
            // Show blocks until the box is dismissed, so the process exits only after that.
            Environment.Exit(-1);
        }
    }
}
