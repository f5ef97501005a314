using System.Diagnostics.CodeAnalysis;
using System.Windows.Data;

namespace Veldevik.Scripter.Debugger.UI.Wpf
{
    /// <summary>
    /// DebuggerControlThemeBinding class.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable", Justification = "Do not dispose System.Windows.Data.Binding")]
    public class ThemeBinding : Binding
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ThemeBinding"/> class.
        /// DebuggerControlThemeBinding class constructor.
        /// </summary>
        /// <param name="name">DebuggerControl Theme name.</param>
        public ThemeBinding(string name) => Path = new System.Windows.PropertyPath(
            "CurrentTheme[" + name + "]");
    }
}
