/*
 * Semantic model for Python.NET (pythonnet) scripts: besides Python modules on the search
 * paths, an import of a .NET namespace ('from System.Text import StringBuilder') loads the
 * namespace's types by reflection, as 'import clr' scripts do. Dotted .NET names in code
 * ('System.Windows.Forms.Button()') bind as in the IronPython model, which this one extends.
 */
namespace Veldevik.Syntax.Parsers.Python.SemanticModel
{
    public class PythonNETSemanticModel : IronPythonSemanticModel
    {
        /// <summary>
        /// Python modules first; otherwise a .NET namespace that holds types, or the clr module.
        /// </summary>
        protected override IPythonModuleSymbol LoadModule(string moduleName)
        {
            var module = PythonModuleLoader.LoadModule(CodeEnvironment, moduleName);
            if (module != null || string.IsNullOrEmpty(moduleName))
                return module;
            if (moduleName == "clr" || IronPythonTypeResolver.GetTypes(moduleName, CodeEnvironment).Count > 0)
                return IronPythonModuleSymbol.CreateFrom(string.Empty, moduleName, CodeEnvironment);
            return null;
        }
    }
}
