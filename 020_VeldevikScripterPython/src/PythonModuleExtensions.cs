/*
 * Converts any value to a Python object, returning Python's None for null before using the typed
 * converter.
 */
namespace Veldevik.Scripter.Python
{
    using global::Python.Runtime;

    internal static partial class PythonModuleExtensions
    {
        public static PyObject ToPythonAs<T>(this T o)
        {
            if (o == null)
                return Runtime.None;
            return ConverterExtension.ToPythonAs<T>(o);
        }
    }
}
