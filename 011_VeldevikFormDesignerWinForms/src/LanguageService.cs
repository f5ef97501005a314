/*
 * Serves as the default, do-nothing service for one language. Each virtual member returns null, an
 * empty string, zero or its input unchanged, and each void member does nothing. A subclass
 * overrides the members its language supports. LanguageServices forwards its static calls to the
 * service registered for a Language, so callers of a member that is not overridden get these
 * defaults back as results.
 */
using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.ComponentModel.Design;

namespace Veldevik.FormDesigner.WinForms
{
    public class LanguageService
    {
        /// <summary>
        /// Initializes a new instance of the LanguageService class.
        /// </summary>
        public LanguageService(Language language)
        {
            Language = language;
        }

        /// <summary>
        /// Gets the Language.
        /// </summary>
        public Language Language { get; set; }

        public virtual Parser CreateParser(
            IServiceProvider serviceProvider,
            DesignerReferencedAssemblies referencedAssemblies,
            System.Collections.Generic.IEnumerable<DesignerAssemblyResources> assemblyResources,
            DesignerImportedNamespaces importedNamespaces,
            IDesignedComponentAssemblyProvider designedComponentAssembly)
        {
            // Returns null here; LanguageServices.CreateParser hands this null straight to its
            // caller, as CreateCodeProvider and CreateEventBindingService do with theirs.
            return null;
        }

        public virtual CodeDomProvider CreateCodeProvider(IServiceProvider serviceProvider)
        {
            return null;
        }

        public virtual IEventBindingServiceExtended CreateEventBindingService(
            IServiceContainer serviceContainer,
            IFormDesignerDataSource source,
            Func<NavigateToUserMethodRequestedEventArgs, bool> showUserCodeFunc)
        {
            return null;
        }

        public virtual void SaveDifferencesInCode(IFormDesignerDataSource source, IFormDesignerLoader designerLoader, IFormDesignerControl designer)
        {
        }

        public virtual void PreprocessCodeDomBeforeSaving(CodeTypeDeclaration rootForm)
        {
        }

        public virtual string GetDesignedClassName(string userCodeFileName)
        {
            return string.Empty;
        }

        public virtual string PatchSourceCode(string code)
        {
            // Returns the code unchanged, so callers can always pass the result on.
            return code;
        }

        public virtual int StripHeaderComment(string code)
        {
            // Returns zero here, which LanguageServices passes back as the header comment length.
            return 0;
        }

        public virtual void GetAssemblyResourcesParameters(out string resourcesDirectoryName, out string projectFileExtension)
        {
            resourcesDirectoryName = string.Empty;
            projectFileExtension = string.Empty;
        }

        public virtual string GetResourceFileName(string resourcesClassName, string rootNamespace)
        {
            return string.Empty;
        }

        public virtual string GetRootNamespaceFromProjectFile(string projectFilePath)
        {
            return string.Empty;
        }
    }
}
