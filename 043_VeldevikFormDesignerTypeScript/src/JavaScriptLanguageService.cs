/*
 * Implements and registers the designer's language service for .js user files. Registration runs
 * from the static constructor through Init, which adds an instance to LanguageServices. The
 * service hands out a JavaScript parser, CodeDOM provider and event binding service. Class-name
 * lookup, resource manager preprocessing and difference saving reuse the TypeScript and shared
 * utility code.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel.Design;
using System.Collections.Generic;
using System.IO;
using Veldevik.FormDesigner.WinForms;
using Veldevik.Common.TypeScript;

namespace Veldevik.FormDesigner.TypeScript
{
    /// <summary>
    /// Language service for Javascript (TypeScript or classic JS).
    /// </summary>
    public class JavaScriptLanguageService : LanguageService
    {
        /// <summary>
        /// Registers the JavaScript language service.
        /// </summary>
        static JavaScriptLanguageService()
        {
            // The static constructor runs before the type is first used, so the first access to
            // this class registers the .js language.
            Init();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="JavaScriptLanguageService"/> class.
        /// </summary>
        /// <param name="language">The language.</param>
        public JavaScriptLanguageService(Language language) : base(language)
        {
        }

        /// <summary>
        /// Add JavaScript language service for JavaScript .js files.
        /// </summary>
        public static void Init()
        {
            Language language = new Language("Javacript", ".js");
            // The Language instance given to the service is the same key under which the service
            // is registered.
            LanguageServices.AddService(language, new JavaScriptLanguageService(language));
        }

        /// <inheritdoc />
        public override Parser CreateParser(IServiceProvider serviceProvider,
                                            DesignerReferencedAssemblies referencedAssemblies,
                                            IEnumerable<DesignerAssemblyResources> assemblyResources,
                                            DesignerImportedNamespaces importedNamespaces,
                                            IDesignedComponentAssemblyProvider designedComponentAssembly)
        {
            // The project is read from the designer control's UserData under the key "Project". If
            // the control or the entry is missing, or the value is not an ITypeScriptProject, the
            // parser receives null.
            var fd = serviceProvider.GetService(typeof(IFormDesignerControl)) as IFormDesignerControl;
            object projectObj;
            if (fd == null || !fd.UserData.TryGetValue("Project", out projectObj))
                projectObj = null;
            return new JavaScriptParser(referencedAssemblies, assemblyResources, projectObj as ITypeScriptProject);
        }

        /// <inheritdoc />
        public override string GetDesignedClassName(string userCodeFileName)
        {
            // Reads the whole user file from disk and lets the TypeScript parser extract the class
            // name, so the file must exist when this is called.
            return TypeScriptParser.GetDesignedClassName(File.ReadAllText(userCodeFileName), userCodeFileName);
        }

        /// <inheritdoc/>
        public override void GetAssemblyResourcesParameters(out string resourcesDirectoryName, out string projectFileExtension)
        {
            // The caller receives the directory name "Project" and the project file extension
            // ".json".
            resourcesDirectoryName = "Project";
            projectFileExtension = ".json";
        }

        /// <inheritdoc />
        public override CodeDomProvider CreateCodeProvider(IServiceProvider serviceProvider)
        {
            return new JavaScriptCodeProvider(serviceProvider);
        }

        /// <inheritdoc />
        public override IEventBindingServiceExtended CreateEventBindingService(
            IServiceContainer serviceContainer,
            IFormDesignerDataSource source, Func<NavigateToUserMethodRequestedEventArgs, bool> showUserCodeFunc)
        {
            if (source == null)
            {
                // Without a data source, only the show-code callback is passed through; the
                // delegates, file name and class name are null.
                return new EventBindingServiceJavaScript(serviceContainer, null, null, null, null, showUserCodeFunc);
            }

            // The data source's insertion and reading methods are passed as delegates, so the
            // service edits and reads user code through the source rather than the file directly.
            return new EventBindingServiceJavaScript(serviceContainer,
                source.InsertTextIntoUserCode, source.OpenUserCodeStreamForReading,
                source.UserCodeFileName, source.DesignedClassFullName, showUserCodeFunc);
        }

        /// <inheritdoc />
        public override void SaveDifferencesInCode(IFormDesignerDataSource source, IFormDesignerLoader designerLoader, IFormDesignerControl designer)
        {
            // Saving is delegated entirely to the shared difference utility, with no
            // JavaScript-specific handling.
            SourceDifferencesUtility.SaveDifferencesInCode(source, designerLoader, designer);
        }

        /// <inheritdoc />
        public override void PreprocessCodeDomBeforeSaving(System.CodeDom.CodeTypeDeclaration rootForm)
        {
            // Applies the same resource manager replacement as the TypeScript service to the
            // form's CodeDOM before it is saved.
            TypeScriptLanguageService.ReplaceResourceManagerBeforeSaving(rootForm);
        }
    }
}
