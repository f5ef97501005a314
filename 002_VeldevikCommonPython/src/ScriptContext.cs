using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Veldevik.Common.Python
{
    /// <summary>
    /// Contains global script-related data.
    /// </summary>
    public class ScriptContext
    {
        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="ScriptContext"/> class.
        /// </summary>
        public ScriptContext(IEnumerable<string> scriptFilePaths)
        {
            // The paths are copied into an array so later changes to the source sequence do not
            // affect lookups.
            ScriptFilePaths = scriptFilePaths.ToArray();
        }

        /// <summary>
        /// Gets all script file paths used when executing scripts in a scripting session.
        /// </summary>
        public string[] ScriptFilePaths { get; private set; }

        /// <summary>
        /// Gets or sets the current culture.
        /// </summary>
        public CultureInfo? CurrentCulture { get; set; }
    }
}
