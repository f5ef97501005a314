/*
 * Makes WPF popup menus open with standard alignment by writing false into the private static
 * _menuDropAlignment field of SystemParameters whenever the public MenuDropAlignment reports true.
 * Fix looks the field up once, corrects the value at once, and subscribes to StaticPropertyChanged
 * so the value is corrected again after later system parameter changes.
 */
using System.Reflection;
using System.Windows;

namespace Veldevik.Common.Wpf
{
    /// <summary>
    /// This class workarounds the bug with mailformed menus
    /// (non-WinForms but WPF ones) which print odd dark rectangle around
    /// the popup when "Menu drop alignment" accessibility flag is set.
    /// </summary>
    /// <remarks>
    /// See for details https://connect.microsoft.com/VisualStudio/feedback/details/775997/systemparameters-menudropalignment-does-not-track-changes-to-system-setting.
    /// </remarks>
    public static class SystemMenuDropAlignmentFixer
    {
        /// <summary>
        /// A non-null value shows that Fix has already found the field and attached the handler, so
        /// later calls return at once and do not subscribe a second time.
        /// </summary>
        static FieldInfo menuDropAlignmentField;

        public static void Fix()
        {
            // Fast exit if previously field is already obtained
            // and "subscription" is set.
            if (menuDropAlignmentField != null)
                return;

            menuDropAlignmentField = typeof(SystemParameters).GetField(
                "_menuDropAlignment", BindingFlags.NonPublic | BindingFlags.Static);

            EnsureStandardPopupAlignment();
            SystemParameters.StaticPropertyChanged += SystemParameters_StaticPropertyChanged;
        }

        /// <summary>
        /// Runs on a change to any static system parameter, not only the alignment one; the check
        /// inside writes only when alignment reports true.
        /// </summary>
        static void SystemParameters_StaticPropertyChanged(object sender,
            System.ComponentModel.PropertyChangedEventArgs e)
        {
            EnsureStandardPopupAlignment();
        }

        static void EnsureStandardPopupAlignment()
        {
            // If the private field was not found, nothing is written and the public setting stays
            // as the system reports it.
            if (SystemParameters.MenuDropAlignment && menuDropAlignmentField != null)
            {
                // Only way to set it through reflection as 
                // it is not exposed publicly.
                menuDropAlignmentField.SetValue(null, false);
            }
        }
    }
}
