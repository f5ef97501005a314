using System;
using Python.Runtime;
namespace Veldevik.Scripter.Python
{
    internal static class PythonModuleExtensions
    {
        public static void Set(this PyModule module, string name, object value, Type type)
        {
            // The converted handle is released at the end of this method; the module's variable
            // dictionary keeps its own reference.
            using var bufValue = Converter.ToPython(value, type);
            SetPyValue(module, name, bufValue.Borrow());
        }

        private static void SetPyValue(PyModule module, string name,
            BorrowedReference value)
        {
            // Fails fast on a disposed module before touching its variable dictionary.
            Check(module);
            if (name == null)
            {
                throw new ArgumentNullException(nameof(name));
            }

            using var pyKey = new PyString(name);
            var i = Runtime.PyObject_SetItem(
                module.variables, pyKey.obj, value);
            // A negative result means Python has set an error, which is rethrown as a CLR
            // exception.
            if (i < 0)
            {
                throw PythonException.ThrowLastAsClrException();
            }
        }

        private static void Check(PyModule module)
        {
            if (module.Reference.IsNull)
            {
                throw new ObjectDisposedException(nameof(PyModule));
            }
        }
    }
}
