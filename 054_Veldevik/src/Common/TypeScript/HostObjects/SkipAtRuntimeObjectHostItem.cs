/*
 * Object host item that differs from ObjectHostItem only by its type. The constructor passes name,
 * value and options straight through, so the same non-null checks apply and options default to
 * None.
 */
namespace Veldevik.Common.TypeScript.HostObjects {
    public class SkipAtRuntimeObjectHostItem : ObjectHostItem {
        /// <summary>
        /// Initializes a new instance of the <see cref="SkipAtRuntimeObjectHostItem"/> 
        /// class with the specified name for the specified value.
        /// </summary>
        /// <param name="name">The name by which the value is exposed to the script.</param>
        /// <param name="value">The value to expose to the script.</param>
        /// <param name="options">The options that dictate how the value is exposed to the script.</param>
        public SkipAtRuntimeObjectHostItem(string name, object value, HostItemOptions options = HostItemOptions.None)
            : base(name, value, options) {
        }
    }
}
