using System;
using Veldevik.Syntax;

namespace Veldevik.Syntax.Parsers.TypeScript
{
    /// <summary>
    /// Represents FormatCodeOptions ​​event data.​
    /// </summary>
    public class FormattingOptionsEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the FormattingOptionsEventArgs class.
        /// </summary>
        /// <param name="options">The options.</param>
        public FormattingOptionsEventArgs(Common.TypeScript.Types.FormatCodeOptions options)
        {
            // The options are stored as given, with no null check, so handlers may receive null if
            // the raiser passes null.
            Options = options;
        }

        /// <summary>
        /// Gets or sets the options.
        /// </summary>
        /// <value>The options.</value>
        public Common.TypeScript.Types.FormatCodeOptions Options
        {
            // The setter is public, so any handler can assign a different options instance.
            get;
            set;
        }
    }
}
