using System.Collections.Generic;
using System.Linq;
#if IMPORT_PYTHON
using Python.Runtime;
#endif

namespace Veldevik.Scripter.Debugger.Python
{
    internal class TraceBackFrame
    {
        public TraceBackFrame(dynamic frame)
        {
            this.Frame = frame;
        }

        public dynamic Frame { get; }

        public string FileName => Frame.f_code.co_filename;

        public int LineNumber => Frame.f_lineno;

        public string Name => Frame.f_code.co_name;

        public IDictionary<string, PyObject> Locals
        {
            get
            {
                PyDict dict = new PyDict(Frame.f_locals);
                return dict.Keys().ToDictionary(
                    x => x.As<string>(),
                    x => (PyObject)dict[x]);
            }
        }
    }
}
