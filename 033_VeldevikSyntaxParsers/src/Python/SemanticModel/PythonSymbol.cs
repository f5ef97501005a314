/*
 * Base symbol holding a name, description, kind, source location and scope flags; it works out its
 * module from the container chain.
 */
using System.Drawing;
using Veldevik.Common;

namespace Veldevik.Syntax.Parsers.Python.SemanticModel
{
    public class PythonSymbol : IPythonSymbol
    {
        public PythonSymbol(string name, IPythonSymbol containingSymbol)
        {
            Name = name;
            // Description starts as an empty string rather than null.
            Description = string.Empty;
            ContainingSymbol = containingSymbol;
            // The module is the container itself when that is a module, otherwise the container's
            // own module, and null when there is no container. For example, a method inside a
            // class inside module m gets m.
            ContainingModule = containingSymbol as IPythonModuleSymbol ?? containingSymbol?.ContainingModule;
        }

        public string Name { get; set; }
        public string Description { get; set; }
        public PythonSymbolKind SymbolKind { get; set; }
        public IPythonSymbol ContainingSymbol { get; }
        public IPythonModuleSymbol ContainingModule { get; }
        public Point Location { get; set; }
        public virtual PythonScope Scope { get; set; } = PythonScope.Instance;
        /// <summary>
        /// Scope is treated as bit flags, and IsStatic is true only when the Static bit is set.
        /// </summary>
        public bool IsStatic => (Scope & PythonScope.Static) != 0;
        public virtual string GetName()
        {
            return Name;
        }

        public virtual string GetDisplayName()
        {
            return Name;
        }

        public virtual string GetDataType()
        {
            // Returns an empty string unless a subclass overrides it.
            return string.Empty;
        }
    }
}
