#if NETFRAMEWORK
using System.Drawing;
using System.Windows.Forms;

namespace Veldevik.Common
{
    /// <summary>
    /// Applies display scaling to WinForms controls.
    /// </summary>
    public static class DisplayScalingHelper
    {
        /// <summary>
        /// Gives the control the font; WinForms font scaling then sizes the layout for the display.
        /// </summary>
        public static void SetFont(Control control, Font font)
        {
            control.Font = font;
        }

        /// <summary>
        /// Tool strip images are drawn at their own (already display-scaled) size.
        /// </summary>
        public static void SetToolStripImageScaling(ToolStrip toolStrip)
        {
            toolStrip.ImageScalingSize = DisplayScaling.AutoScale(new Size(16, 16));
            foreach (ToolStripItem item in toolStrip.Items)
                item.ImageScaling = ToolStripItemImageScaling.None;
        }

        /// <summary>
        /// Whether Windows Forms resizes for high dpi itself: the application's configuration file sets
        /// DpiAwareness PerMonitorV2 in its System.Windows.Forms.ApplicationConfigurationSection.
        /// </summary>
        public static bool IsWindowsFormsHighDpiAutoResizingEnabled()
        {
            var configFile = System.AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
            if (string.IsNullOrEmpty(configFile) || !System.IO.File.Exists(configFile))
                return false;
            try
            {
                var document = System.Xml.Linq.XDocument.Load(configFile);
                foreach (var add in System.Xml.Linq.Extensions.Elements(document.Descendants("System.Windows.Forms.ApplicationConfigurationSection"), "add"))
                {
                    if ((string)add.Attribute("key") == "DpiAwareness")
                        return string.Equals((string)add.Attribute("value"), "PerMonitorV2", System.StringComparison.OrdinalIgnoreCase);
                }
            }
            catch (System.Xml.XmlException)
            {
            }

            return false;
        }
    }
}
#endif
