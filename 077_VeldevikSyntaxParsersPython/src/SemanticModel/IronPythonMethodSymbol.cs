/*
 * Wraps a reflected method or constructor as a Python method symbol; its return type, parameters
 * and description are filled once, in the constructor.
 */
using System;
using System.Reflection;

namespace Veldevik.Syntax.Parsers.Python.SemanticModel
{
    public class IronPythonMethodSymbol : PythonMethodSymbol
    {
        MethodBase method;

        public IronPythonMethodSymbol(string name, IPythonSymbol containingSymbol, MethodBase method)
            : base(name, containingSymbol)
        {
            this.method = method;
            LoadSymbol();
        }

        public override PythonScope Scope => method != null && method.IsStatic ? PythonScope.Static : PythonScope.Instance;

        public override bool IsConstructor => method is ConstructorInfo;

        protected virtual void LoadSymbol()
        {
            // For a constructor, the declaring type serves as the return type. For example, a
            // StringBuilder constructor returns System.Text.StringBuilder.
            Type returnType = (method as MethodInfo)?.ReturnType;
            if (returnType == null)
                returnType = (method as ConstructorInfo).DeclaringType;
            if (returnType != null)
                ReturnType = IronPythonTypeSymbol.CreateFrom(returnType);

            // Parameters are added in declaration order, and each one is typed and described from
            // its ParameterInfo.
            foreach (ParameterInfo pinfo in method.GetParameters())
            {
                var parameter = new PythonParameterSymbol(pinfo.Name, this);
                parameter.ParameterType = IronPythonTypeSymbol.CreateFrom(pinfo.ParameterType);
                parameter.Description = DescriptionHelper.GetDescription(pinfo);
                Parameters.Add(parameter);
            }

            Description = DescriptionHelper.GetDescription(method);
        }
    }
}
