/*
 * Wraps a reflected field as a Python field symbol; its type and description are read from
 * reflection once, in the constructor.
 */
using System.Reflection;

namespace Veldevik.Syntax.Parsers.Python.SemanticModel
{
    public class IronPythonFieldSymbol : PythonFieldSymbol
    {
        FieldInfo field;

        public IronPythonFieldSymbol(string name, IPythonSymbol containingSymbol, FieldInfo field)
            : base(name, containingSymbol)
        {
            this.field = field;
            LoadSymbol();
        }

        /// <summary>
        /// A static field shows as Static; instance fields and a null field show as Instance.
        /// </summary>
        public override PythonScope Scope => this.field != null && this.field.IsStatic ? PythonScope.Static : PythonScope.Instance;

        protected virtual void LoadSymbol()
        {
            FieldType = IronPythonTypeSymbol.CreateFrom(field.FieldType);
            Description = DescriptionHelper.GetDescription(field);
        }
    }
}
