/*
 * Registers a Python language entry with the ".py" extension and supplies the Python-specific
 * parts the form designer asks for: a parser, a code provider, an event binding service, resource
 * location settings and difference saving. Registration runs when the type is first touched,
 * through the static constructor calling Init. Before the designed form is saved, the resource
 * manager creation inside InitializeComponent is rewritten so that the generated Python builds a
 * PythonResourceManager from a class name string.
 */
using System;
using System.IO;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.ComponentModel.Design;
using System.Collections.Generic;
using System.Linq;
using Veldevik.FormDesigner.WinForms;
using Veldevik.Common.Python;

namespace Veldevik.FormDesigner.Python
{
    /// <summary>
    /// Provides information about Python language and methods that do Python specific processing.
    /// </summary>
    public class PythonLanguageService : LanguageService
    {
        /// <summary>
        /// Runs once, before the first use of the type, so any access to the class registers the
        /// language; a direct Init call registers another instance.
        /// </summary>
        static PythonLanguageService()
        {
            Init();
        }

        public PythonLanguageService(Language language)
            : base(language)
        {
        }

        public static void Init()
        {
            var language = new Language("Python", ".py");
            LanguageServices.AddService(language, new PythonLanguageService(language));
        }

        public override Parser CreateParser(
            IServiceProvider serviceProvider,
            DesignerReferencedAssemblies referencedAssemblies,
            IEnumerable<DesignerAssemblyResources> assemblyResources,
            DesignerImportedNamespaces importedNamespaces,
            IDesignedComponentAssemblyProvider designedComponentAssembly)
        {
            // The project comes from the control's UserData under "Project". A missing control or
            // a missing key gives null. A stored value that is not an ICodeEnvironment also
            // reaches the parser as null through the "as" cast.
            var formDesignerControl = serviceProvider.GetService(
                typeof(IFormDesignerControl)) as IFormDesignerControl;
            object prj;
            if (formDesignerControl == null || !formDesignerControl.UserData.TryGetValue(
                "Project", out prj))
            {
                prj = null;
            }

            return new PythonParser(
                referencedAssemblies,
                assemblyResources,
                prj as ICodeEnvironment);
        }

        public override string GetDesignedClassName(string userCodeFileName)
        {
            // The whole user code file is read, so it must exist; File.ReadAllText throws
            // otherwise.
            return PythonParser.GetDesignedClassName(File.ReadAllText(userCodeFileName), userCodeFileName);
        }

        public override void GetAssemblyResourcesParameters(
            out string resourcesDirectoryName, out string projectFileExtension)
        {
            resourcesDirectoryName = "Project";
            projectFileExtension = ".pyproj";
        }

        public override CodeDomProvider CreateCodeProvider(IServiceProvider serviceProvider)
        {
            return new PythonCodeProvider(serviceProvider);
        }

        public override IEventBindingServiceExtended CreateEventBindingService(
            IServiceContainer serviceContainer,
            IFormDesignerDataSource source,
            Func<NavigateToUserMethodRequestedEventArgs, bool> showUserCodeFunc)
        {
            // Without a data source, the service gets no insert or read callbacks and no file or
            // class names; only the navigation callback is passed.
            if(source==null)
                return new EventBindingServicePython(serviceContainer,null,null,null,null, showUserCodeFunc);

            return new EventBindingServicePython(
                serviceContainer,
                source.InsertTextIntoUserCode,
                source.OpenUserCodeStreamForReading, 
                source.UserCodeFileName,
                source.DesignedClassFullName,
                showUserCodeFunc);
        }

        public override void SaveDifferencesInCode(
            IFormDesignerDataSource source, IFormDesignerLoader designerLoader, IFormDesignerControl designer)
        {
            SourceDifferencesUtility.SaveDifferencesInCode(source, designerLoader, designer);
        }

        public override void PreprocessCodeDomBeforeSaving(CodeTypeDeclaration rootForm)
        {
            ReplaceResourceManagerBeforeSaving(rootForm);
        }

        internal static void ReplaceResourceManagerBeforeSaving(CodeTypeDeclaration rootForm)
        {
            // Single throws unless exactly one member method is named InitializeComponent.
            var initializeComponent = rootForm.Members.OfType<CodeMemberMethod>().Single(x => x.Name == "InitializeComponent");
            // Only the first local declared as "resources" is rewritten; without one, the form is
            // saved unchanged.
            var resources = initializeComponent.Statements.OfType<CodeVariableDeclarationStatement>().FirstOrDefault(x =>
                x.Name == "resources");
            if (resources == null)
                return;
            // The casts assume the initializer is an object creation whose first argument is a
            // typeof expression; any other shape throws InvalidCastException.
            var ideResourceMgr = (CodeObjectCreateExpression)resources.InitExpression;
            ideResourceMgr.CreateType.BaseType = nameof(PythonResourceManager);
            // The type name is captured before Clear removes the typeof argument. For example, new
            // X(typeof(Form1)) becomes new PythonResourceManager("Form1", scriptContext).
            string baseType = ((CodeTypeOfExpression)ideResourceMgr.Parameters[0]).Type.BaseType;
            ideResourceMgr.Parameters.Clear();
            ideResourceMgr.Parameters.Add(new CodePrimitiveExpression(baseType));
            // This only references a variable named scriptContext; no declaration for it is added
            // here.
            ideResourceMgr.Parameters.Add(new CodeVariableReferenceExpression("scriptContext"));
        }
    }
}
