using System.Windows;
using Veldevik.ExtensibilityStudio.ProjectConverter.Errors;

namespace Veldevik.ExtensibilityStudio.ProjectConverter
{
    /// <summary>
    /// The converter's start: from here on an exception left unhandled on the UI thread is reported
    /// as a fatal error (UnhandledExceptionsReporter).
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            UnhandledExceptionsReporter.Setup();
        }
    }
}
