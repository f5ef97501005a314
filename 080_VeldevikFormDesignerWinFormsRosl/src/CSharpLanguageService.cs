/*
 * Registers a C# implementation of the designer's language service and supplies the C#-specific
 * pieces: a parser, a CodeDOM provider, an event binding service wired to the data source's user
 * code callbacks, and project and resource naming rules. The static constructor calls Init, which
 * registers an instance under the language name "CSharp" with extension ".cs". That happens once,
 * before the type is first used. Most members forward to C# helpers. Only the project file reading
 * and the "internal" text patch are done here.
 */
namespace Veldevik.FormDesigner.WinForms.Roslyn
{
    using Microsoft.CSharp;
    using System;
    using System.CodeDom.Compiler;
    using System.Collections.Generic;
    using System.ComponentModel.Design;
    using System.Linq;
    using System.Xml;

    /// <summary>
    /// Represents a service containing methods that are required for C#
    /// source files.
    /// </summary>
    public class CSharpLanguageService : LanguageService
    {
        private const string CSharpProjectFileExtension = ".csproj";
        private const string CompiledResourcesFileExtension = ".resources";

        public CSharpLanguageService(Language language)
            : base(language)
        {
        }

        /// <summary>
        /// Init is also public and can be called directly; each call passes a new instance to
        /// LanguageServices.AddService.
        /// </summary>
        static CSharpLanguageService()
        {
            Init();
        }

        public static void Init()
        {
            Language language = new Language("CSharp", ".cs");
            LanguageServices.AddService(language, new CSharpLanguageService(language));
        }

        /// <inheritdoc/>
        public override Parser CreateParser(IServiceProvider serviceProvider, DesignerReferencedAssemblies referencedAssemblies, IEnumerable<DesignerAssemblyResources> assemblyResources, DesignerImportedNamespaces importedNamespaces, IDesignedComponentAssemblyProvider designedComponentAssembly)
        {
            return new CSharpParser(referencedAssemblies, assemblyResources, designedComponentAssembly);
        }

        /// <inheritdoc/>
        public override CodeDomProvider CreateCodeProvider(IServiceProvider serviceProvider)
        {
            return new CSharpCodeProvider();
        }

        /// <inheritdoc/>
        public override IEventBindingServiceExtended CreateEventBindingService(IServiceContainer serviceContainer, IFormDesignerDataSource source, Func<NavigateToUserMethodRequestedEventArgs, bool> showUserCodeFunc)
        {
            if (source == null)
            {
                // Without a data source, the service gets no insertion callback, no user code
                // stream, no file name and no class name; only the navigation callback is kept.
                return new EventBindingServiceCSharp(serviceContainer, null, null, null, null, showUserCodeFunc);
            }

            return new EventBindingServiceCSharp(serviceContainer, source.InsertTextIntoUserCode, source.OpenUserCodeStreamForReading, source.UserCodeFileName, source.DesignedClassFullName, showUserCodeFunc);
        }

        /// <inheritdoc/>
        public override void SaveDifferencesInCode(IFormDesignerDataSource source, IFormDesignerLoader designerLoader, IFormDesignerControl designer)
        {
            SourceDifferencesUtility.SaveDifferencesInCode(source, designerLoader, designer);
        }

        /// <inheritdoc/>
        public override string GetDesignedClassName(string userCodeFileName)
        {
            return CodeSemanticsHelperCSharp.GetDesignedClassName(userCodeFileName);
        }

        /// <inheritdoc/>
        public override string PatchSourceCode(string code)
        {
            // This is a plain text replacement of every "internal " occurrence, wherever it
            // appears in the code; for example "internal class Form1" becomes "public class
            // Form1".
            return code.Replace("internal ", "public ");
        }

        /// <inheritdoc/>
        public override int StripHeaderComment(string code)
        {
            return CodeSemanticsHelperCSharp.GetCodeHeaderCommentEndOffset(code);
        }

        /// <inheritdoc/>
        public override void GetAssemblyResourcesParameters(out string resourcesDirectoryName, out string projectFileExtension)
        {
            // These are the C# conventions handed back to the caller: resources sit in the
            // "Properties" folder, and project files use ".csproj".
            resourcesDirectoryName = "Properties";
            projectFileExtension = CSharpProjectFileExtension;
        }

        /// <inheritdoc/>
        public override string GetResourceFileName(string resourcesClassName, string rootNamespace)
        {
            // The name depends only on the resources class name; for example
            // "MyApp.Properties.Resources" gives "MyApp.Properties.Resources.resources".
            return resourcesClassName + CompiledResourcesFileExtension;
        }

        /// <inheritdoc/>
        public override string GetRootNamespaceFromProjectFile(string projectFilePath)
        {
            XmlDocument proj = new XmlDocument();
            // With no resolver, external DTDs or entities referenced by the project file are not
            // fetched while it loads.
            proj.XmlResolver = null;
            proj.Load(projectFilePath);

            // Takes the first RootNamespace element at any depth and returns its InnerText
            // unchanged. A file with no such element yields null, while a missing or malformed
            // file makes Load throw.
            var rootNsNode = proj.GetElementsByTagName("RootNamespace").Cast<XmlNode>().FirstOrDefault();
            if (rootNsNode == null)
            {
                return null;
            }

            return rootNsNode.InnerText;
        }
    }
}
