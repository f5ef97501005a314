using System;
using Veldevik.Scripter.Debugger.UI.MitaVo;

namespace Veldevik.Scripter.Integration.MitaVo
{
    /// <summary>
    /// Provides information about current opened editors.
    /// </summary>
    public class DebugEditRequestedEventArgs : EventArgs
    {
            /// <summary>
            /// Initializes a new instance of the <see cref="DebugEditRequestedEventArgs"/>
            /// class with the specified arguments.
            /// </summary>
            /// <param name="fileName">Script name.</param>
            public DebugEditRequestedEventArgs(string fileName)
            {
                // The name is kept as passed; it is read-only, while DebugEdit stays null until a
                // handler of the request assigns an editor.
                FileName = fileName;
            }

            /// <summary>
            /// Gets the script name.
            /// </summary>
            public string FileName { get;  }

            /// <summary>
            /// Gets or sets the debug editor.
            /// </summary>
            public DebugCodeEdit? DebugEdit { get; set; }

        
    }
}
