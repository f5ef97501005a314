/*
 * Extends a Python module context with a code environment. Names that the script itself doesn't
 * declare fall back to .NET types, and the environment's global objects become module-level
 * variables. The environment may be null; then no globals are added, and type lookup gets the
 * default dictionary.
 */
using System;
using System.Drawing;

namespace Veldevik.Syntax.Parsers.Python.SemanticModel
{
    public class IronPythonModuleContext : PythonModuleContext
    {
        Common.Python.ICodeEnvironment codeEnvironment;

        public IronPythonModuleContext(IPythonSemanticModel model, ISyntaxNode node, IPythonModuleSymbol moduleSymbol, Common.Python.ICodeEnvironment codeEnvironment)
            : base(model, node, moduleSymbol)
        {
            this.codeEnvironment = codeEnvironment;
        }

        public override IPythonSymbol FindDeclaration(ISyntaxNode reference, Point position)
        {
            // Script declarations take precedence; a .NET type is looked up only when the base
            // search finds nothing.
            IPythonSymbol symbol = base.FindDeclaration(reference, position);
            if (symbol != null)
                return symbol;

            // The reference name must exactly match a full type name, or a short name from an
            // imported namespace.
            Type type = IronPythonTypeResolver.FindType(reference.Name, codeEnvironment);
            if (type != null)
                return IronPythonTypeSymbol.CreateFrom(type);

            return null;
        }

        protected override void LoadDeclarations()
        {
            base.LoadDeclarations();
            LoadGlobalitems();
        }

        /// <summary>
        /// Runs after base.LoadDeclarations, so globals are added after the module's own members.
        /// Each global is typed by the runtime type of its object; a null object leaves
        /// VariableType unset.
        /// </summary>
        protected virtual void LoadGlobalitems()
        {
            var moduleSymbol = Symbol as IPythonModuleSymbol;
            if (moduleSymbol == null)
                return;
            var globalItems = codeEnvironment?.GlobalItems;
            if (globalItems != null)
            {
                foreach (Common.Python.IScriptGlobalItem item in globalItems)
                {
                    var variableSymbol = new PythonLocalVariableSymbol(item.Name, moduleSymbol);
                    if (item.Obj != null)
                        variableSymbol.VariableType = IronPythonTypeSymbol.CreateFrom(item.Obj.GetType());
                    moduleSymbol.Members.Add(variableSymbol);
                }
            }
        }
    }
}
