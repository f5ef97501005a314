/*
 * Wraps a pythonnet module that serves as the global namespace for executing scripts. It lets
 * callers set variables, import modules, evaluate expressions and extend the import path. Its
 * calls touch live Python objects, so the GIL must be held, for example through ScriptEngine.Gil.
 */
using Python;
using Python.Runtime;
using System;
using Veldevik.Common.Python;

namespace Veldevik.Scripter.Python
{
    public class ScriptScope
    {
        public ScriptScope(PyModule scope)
        {
            Scope = scope;
        }

        public PyModule Scope { get; set; }

        public void Set(string name, object obj)
        {
            Scope.Set(name, obj);
        }

        public void Set(string name, object obj, Type type)
        {
            PythonModuleExtensions.Set(Scope, name, obj, type);
        }

        public void AddModuleSearchPath(string path)
        {
            // sys.path is shared by the whole interpreter, so the path applies to every scope;
            // appending gives it the lowest priority.
            PyList pypath = Scope.Import("sys").GetAttr("path").As<PyList>();
            pypath.Append(path.ToPython());
        }

        public PyObject Import(string name)
        {
            return Scope.Import(name);
        }

        public object Eval(string code)
            => Scope.Eval(code);
    }
}
