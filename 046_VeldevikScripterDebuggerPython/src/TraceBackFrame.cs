/*
 * Wraps a Python frame object through dynamic access and reads its file name, line number, code
 * name and locals anew on each property get.
 */
using System.Collections.Generic;
using System.Linq;

using Python.Runtime;

namespace Veldevik.Scripter.Debugger.Python
{
    internal class TraceBackFrame
    {
        public TraceBackFrame(object frame)
        {
            Frame = frame;
        }

        public dynamic Frame { get; }

        public string FileName => Frame.f_code.co_filename;

        public int LineNumber => (int)Frame.f_lineno;

        public string Name => Frame.f_code.co_name;

        public IDictionary<string, PyObject> Locals
        {
            get
            {
                var dict = new PyDict(Frame.f_locals);
                // Keys are converted to .NET strings, while values stay as PyObject instances
                // looked up in the dict.
                return dict.Keys().ToDictionary(x => x.As<string>(), x => dict[x]);
            }
        }
    }
}
