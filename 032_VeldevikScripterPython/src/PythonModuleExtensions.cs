using System;
using System.Reflection;
using Python.Runtime;
namespace Veldevik.Scripter.Python
{
    internal static partial class PythonModuleExtensions
    {
        private static readonly MethodInfo ToPythonAsMethod =
            typeof(ConverterExtension).GetMethod(nameof(ConverterExtension.ToPythonAs));

        public static void Set(this PyModule module, string name, object value, Type type)
        {
            // The converted object is released at the end of this method; the module's variable
            // dictionary keeps its own reference.
            using var bufValue = (PyObject)ToPythonAsMethod.MakeGenericMethod(type).Invoke(null, new[] { value });
            SetPyValue(module, name, bufValue);
        }

        private static void SetPyValue(PyModule module, string name,
            PyObject value)
        {
            // Fails fast on a disposed module before touching its variable dictionary.
            Check(module);
            if (name == null)
            {
                throw new ArgumentNullException(nameof(name));
            }

            using var pyKey = new PyString(name);
            using var variables = module.Variables();
            // A Python error raised by the assignment is rethrown as a PythonException.
            variables.SetItem(pyKey, value);
        }

        private static void Check(PyModule module)
        {
            if (module.Handle == IntPtr.Zero)
            {
                throw new ObjectDisposedException(nameof(PyModule));
            }
        }
    }
}
