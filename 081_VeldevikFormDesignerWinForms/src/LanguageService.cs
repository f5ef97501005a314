using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ComponentModel.Design;

namespace Veldevik.FormDesigner.WinForms
{
    /// <summary>
    /// Provides language-specific services.
    /// </summary>
    public class LanguageService
    {
        /// <summary>
        /// Initializes a new instance of the class.
        /// </summary>
        /// <param name="language">Language supported by service.</param>
        public LanguageService(Language language)
        {
            // The language is the key under which LanguageServices registers this service, so
            // changing it after registration does not move the entry.
            Language = language;
        }

        /// <summary>
        /// Gets or sets language supported by service.
        /// </summary>
        /// <value>Supported language.</value>
        public Language Language { get; set; }

    /// <summary>
    /// Gets parser.
    /// </summary>
    /// <param name="serviceProvider"><see cref="IServiceProvider"/> for editing project (<see cref="IDesignerHost"/>, <see cref="ITypeResolutionService"/> and others).</param>
    /// <param name="referencedAssemblies">References are used while reparsing code.</param>
    /// <param name="designedComponentAssembly">The function for getting in-memory assemblies for designed component file.</param>
    public virtual Parser CreateParser(IServiceProvider serviceProvider, DesignerReferencedAssemblies referencedAssemblies, IEnumerable<DesignerAssemblyResources> assemblyResources, DesignerImportedNamespaces importedNamespaces, IDesignedComponentAssemblyProvider designedComponentAssembly)
        {
            // The base class returns null: it has no parser. Derived language services override
            // this to supply one.
            return null;
        }

        /// <summary>
        /// Gets <see cref="CodeDomProvider"/> specific for this language.
        /// </summary>
        /// <param name="serviceProvider"><see cref="IServiceProvider"/> for editing project (<see cref="IDesignerHost"/>, <see cref="ITypeResolutionService"/> and others).</param>
        /// <returns>The <see cref="CodeDomProvider"/> for this language, <c>null</c> if not supported.</returns>
        public virtual CodeDomProvider CreateCodeProvider(IServiceProvider serviceProvider)
        {
            // A null result tells callers that this language has no CodeDom provider.
            return null;
        }

        /// <summary>
        /// Creates the event binding service.
        /// </summary>
        /// <param name="serviceContainer">Service container.</param>
        /// <param name="source">Form designer data source.</param>
        /// <param name="showUserCodeFunc">Function for navigating to user code.</param>
        public virtual IEventBindingServiceExtended CreateEventBindingService(
            IServiceContainer serviceContainer,
            IFormDesignerDataSource source,
            Func<NavigateToUserMethodRequestedEventArgs, bool> showUserCodeFunc)
        {
            // The base returns null, so callers must handle a language without event binding
            // support.
            return null;
        }

        /// <summary>
        /// Save differences between user code file and generated from editor data.
        /// </summary>
        /// <param name="source">The <see cref="IFormDesignerDataSource"/> for getting file paths and name of the class.</param>
        /// <param name="designerLoader">The <see cref="IFormDesignerLoader"/> used for loading designer file.</param>
        /// <param name="designer">Instance of designer used to get generated code.</param>
        public virtual void SaveDifferencesInCode(IFormDesignerDataSource source, IFormDesignerLoader designerLoader, IFormDesignerControl designer)
        {
        }

        /// <summary>
        /// Perform additional actions before saving CodeDom to designer code file.
        /// </summary>
        public virtual void PreprocessCodeDomBeforeSaving(CodeTypeDeclaration rootForm)
        {
        }

        /// <summary>
        /// Attempts to get designed class name by user code file name for given language.
        /// </summary>
        /// <param name="userCodeFileName">User code file name.</param>
        /// <returns>Designed class name if found; if not, empty string.</returns>
        public virtual string GetDesignedClassName(string userCodeFileName)
        {
            // An empty string, not null, means no class name was found, so callers test for empty.
            return string.Empty;
        }

        /// <summary>
        /// Customizes generated source code.
        /// </summary>
        /// <param name="code">Generated source code.</param>
        /// <returns>Customized source code.</returns>
        public virtual string PatchSourceCode(string code)
        {
            // The base returns the code unchanged. Overrides rewrite the generated text before it
            // is used.
            return code;
        }

        /// <summary>
        /// Removes header comment.
        /// </summary>
        /// <param name="code">Source code of the class.</param>
        /// <returns>Modified source code.</returns>
        public virtual int StripHeaderComment(string code)
        {
            // The base returns 0. The return is an int, not the modified code the summary
            // describes.
            return 0;
        }

        /// <summary>
        /// Gets parameters required by AssemblyResources.
        /// </summary>
        /// <param name="resourcesDirectoryName">Name of the resources directory.</param>
        /// <param name="projectFileExtension">Extension of the project file.</param>
        public virtual void GetAssemblyResourcesParameters(out string resourcesDirectoryName, out string projectFileExtension)
        {
            // Out parameters must be assigned on every path, so the base gives empty values for
            // languages that have no resources layout.
            resourcesDirectoryName = string.Empty;
            projectFileExtension = string.Empty;
        }

        /// <summary>
        /// Gets resource file name which contains strings for specified class.
        /// </summary>
        /// <param name="resourcesClassName">Resources class name.</param>
        /// <param name="rootNamespace">Root namespace.</param>
        /// <returns>Name of resource file.</returns>
        public virtual string GetResourceFileName(string resourcesClassName, string rootNamespace)
        {
            // An empty string means no resource file is known for this language.
            return string.Empty;
        }

        /// <summary>
        /// Gets root namespace.
        /// </summary>
        /// <param name="projectFilePath">Path to projtect file.</param>
        /// <returns>Root namespace.</returns>
        public virtual string GetRootNamespaceFromProjectFile(string projectFilePath)
        {
            // An empty string means no root namespace could be read from the project file.
            return string.Empty;
        }
    }
}
