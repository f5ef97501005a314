/*
 * Host item that exposes one non-null object to the script under a required name, with options
 * defaulting to None.
 */
using System;

namespace Veldevik.Common.TypeScript.HostObjects {
    public class ObjectHostItem : HostItem {
        /// <summary>
        /// Initializes a new instance of the <see cref="ObjectHostItem"/> class.<see cref="ObjectHostItem"/> 
        /// class with the specified name for the specified value.
        /// </summary>
        /// <param name="name">The name by which the value is exposed to the script.</param>
        /// <param name="value">The value to expose to the script.</param>
        /// <param name="options">The options that dictate how the value is exposed to the script.</param>
        public ObjectHostItem(string name, object value, HostItemOptions options = HostItemOptions.None)
            : base(name, options) {
            // The base constructor has already stored name when these checks run, but the
            // exception still aborts construction. A built item therefore always has both a name
            // and a value.
            if (name == null) {
                throw new ArgumentNullException("name");
            }

            if (value == null) {
                throw new ArgumentNullException("value");
            }

            Value = value;
        }

        /// <summary>
        /// Only the constructor assigns this, after the null check, so it stays non-null for the
        /// item's lifetime.
        /// </summary>
        public object Value { get; private set; }
    }
}
