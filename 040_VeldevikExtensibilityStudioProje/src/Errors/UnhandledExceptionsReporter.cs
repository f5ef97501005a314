/*
 * Routes exceptions left unhandled on the WPF dispatcher to the fatal-error report, which ends the
 * process.
 */
namespace Veldevik.ExtensibilityStudio.ProjectConverter.Errors
{
    internal static class UnhandledExceptionsReporter
    {
        /// <summary>
        /// Application.Current must already exist, or this line throws.
        /// </summary>
        public static void Setup()
        {
            System.Windows.Application.Current.DispatcherUnhandledException +=
                (o, e) =>
                {
                    FatalError.Report("Unhandled Exception: " + e.Exception);
                };
        }
    }
}
