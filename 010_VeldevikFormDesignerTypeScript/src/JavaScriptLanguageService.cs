/*
 * Registers JavaScript as a form-designer language and supplies its services: parser, CodeDOM
 * provider, event binding and save hooks. Registration runs from the static constructor through
 * Init, the first time the type is used. Parsing, code generation and event binding use the
 * JavaScript classes, while class-name lookup, saving and pre-save processing reuse
 * TypeScript-side helpers.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.IO;

using Veldevik.FormDesigner.WinForms;

namespace Veldevik.FormDesigner.TypeScript
{
    public class JavaScriptLanguageService : LanguageService
    {
        static JavaScriptLanguageService()
        {
            Init();
        }

        public JavaScriptLanguageService(Language language) : base(language)
        {
        }

        public static void Init()
        {
            // Each call builds a new Language for the .js extension and registers a fresh service
            // instance bound to it.
            Language lang = new Language("Javacript", ".js");
            LanguageServices.AddService(lang, new JavaScriptLanguageService(lang));
        }

        public override Parser CreateParser(IServiceProvider serviceProvider, DesignerReferencedAssemblies referencedAssemblies, IEnumerable<DesignerAssemblyResources> assemblyResources, DesignerImportedNamespaces importedNamespaces, IDesignedComponentAssemblyProvider designedComponentAssembly)
        {
            IFormDesignerControl designer = serviceProvider.GetService(typeof(IFormDesignerControl)) as IFormDesignerControl;
            object projectObj;
            // A missing designer or an absent Project entry leaves projectObj null; an object that
            // is not an ITypeScriptProject also reaches the parser as null through the as cast.
            if (!(designer?.UserData.TryGetValue("Project", out projectObj) ?? false))
                projectObj = null;
            var parser = new JavaScriptParser(referencedAssemblies, assemblyResources, projectObj as Common.TypeScript.ITypeScriptProject);
            return parser;
        }

        public override string GetDesignedClassName(string userCodeFileName)
        {
            // Reads the whole user file and lets TypeScriptParser pick the designed class name out
            // of its text.
            return TypeScriptParser.GetDesignedClassName(File.ReadAllText(userCodeFileName), userCodeFileName);
        }

        public override void GetAssemblyResourcesParameters(
            out string resourcesDirectoryName, out string projectFileExtension)
        {
            resourcesDirectoryName = "Project";
            projectFileExtension = ".json";
        }

        public override CodeDomProvider CreateCodeProvider(IServiceProvider serviceProvider)
        {
            return new JavaScriptCodeProvider(serviceProvider);
        }

        public override IEventBindingServiceExtended CreateEventBindingService(IServiceContainer serviceContainer, IFormDesignerDataSource source, Func<NavigateToUserMethodRequestedEventArgs, bool> showUserCodeFunc)
        {
            // Without a data source, the service gets no code-insertion callback, no stream opener
            // and no file or class names; only the navigation callback is passed.
            return source == null ? new EventBindingServiceJavaScript(serviceContainer, null, null, null, null, showUserCodeFunc) :
                new EventBindingServiceJavaScript(serviceContainer, source.InsertTextIntoUserCode,
                    source.OpenUserCodeStreamForReading, source.UserCodeFileName, source.DesignedClassFullName, showUserCodeFunc);
        }

        public override void SaveDifferencesInCode(IFormDesignerDataSource source,
            IFormDesignerLoader designerLoader, IFormDesignerControl designer)
        {
            SourceDifferencesUtility.SaveDifferencesInCode(source, designerLoader, designer);
        }

        public override void PreprocessCodeDomBeforeSaving(System.CodeDom.CodeTypeDeclaration rootForm)
        {
            TypeScriptLanguageService.ReplaceResourceManagerBeforeSaving(rootForm);
        }
    }
}
