namespace Veldevik.Scripter.Debugger.UI.MitaVo
{
    /// <summary>
    /// Contains strings for the debugger.
    /// </summary>
    public static class DebuggerStrings
    {
        /// <summary>
        /// Code column caption.
        /// </summary>
        public static string ErrorsPanelColumnCode = "Code";

        /// <summary>
        /// Description column caption.
        /// </summary>
        public static string ErrorsPanelColumnDescription = "Description";

        /// <summary>
        /// File column caption.
        /// </summary>
        public static string ErrorsPanelColumnFile = "File";

        /// <summary>
        /// Line column caption.
        /// </summary>
        public static string ErrorsPanelColumnLine = "Line";

        /// <summary>
        /// Errors button caption.
        /// </summary>
        public static string ErrorsPanelButtonErrors = "Errors";

        /// <summary>
        /// Warnings button caption.
        /// </summary>
        public static string ErrorsPanelButtonWarnings = "Warnings";
    }
}
