/*
 * Registers TypeScript, with the .ts extension, as a form designer language and hands the designer
 * its TypeScript parser, code provider, event binding service and save steps. Registration runs
 * from the static constructor, so using the class for the first time adds the service. Before
 * saving, InitializeComponent is rewritten so that its resources variable is built as a
 * TypeScriptResourceManager from the designed class name and a scriptContext variable.
 */
namespace Veldevik.FormDesigner.TypeScript
{
    using Veldevik.Common.TypeScript;
    using Veldevik.Scripter.TypeScript;
    using System;
    using System.CodeDom;
    using System.CodeDom.Compiler;
    using System.ComponentModel.Design;
    using System.IO;
    using System.Linq;
    using System.Collections.Generic;

    using Veldevik.FormDesigner.WinForms;

    public class TypeScriptLanguageService : LanguageService
    {
        static TypeScriptLanguageService()
        {
            Init();
        }

        public TypeScriptLanguageService(Language language)
            : base(language)
        {
        }

        public static void Init()
        {
            Language l = new Language("TypeScript", ".ts");
            LanguageServices.AddService(l, new TypeScriptLanguageService(l));
        }

        public override Parser CreateParser(
            IServiceProvider serviceProvider,
            DesignerReferencedAssemblies? referencedAssemblies = null,
            IEnumerable<DesignerAssemblyResources>? assemblyResources = null,
            DesignerImportedNamespaces? importedNamespaces = null,
            IDesignedComponentAssemblyProvider? designedComponentAssembly = null)
        {
            IFormDesignerControl? designerControl = serviceProvider.GetService(typeof(IFormDesignerControl)) as IFormDesignerControl;
            object? projObj;
            // The project comes from the designer control's UserData under the key "Project". If
            // the control or the key is absent, the parser gets null, and a stored value of
            // another type also becomes null through the as cast below.
            if (designerControl is null || !designerControl.UserData.TryGetValue("Project", out projObj))
            {
                projObj = null;
            }

            return new TypeScriptParser(referencedAssemblies, assemblyResources, projObj as ITypeScriptProject);
        }

        public override string? GetDesignedClassName(string userCodeFileName)
        {
            // Reads the whole user code file and lets the parser find the class name in its text.
            return TypeScriptParser.GetDesignedClassName(File.ReadAllText(userCodeFileName), userCodeFileName);
        }

        public override void GetAssemblyResourcesParameters(out string? resourcesDirectoryName, out string? projectFileExtension)
        {
            resourcesDirectoryName = "Project";
            projectFileExtension = ".json";
        }

        public override CodeDomProvider CreateCodeProvider(IServiceProvider serviceProvider)
        {
            return new TypeScriptCodeProvider(serviceProvider);
        }

        public override IEventBindingServiceExtended CreateEventBindingService(IServiceContainer serviceContainer, IFormDesignerDataSource? source, Func<NavigateToUserMethodRequestedEventArgs, bool>? showUserCodeFunc)
        {
            // Without a data source the service gets no user code callbacks, file name or class
            // name; only showUserCodeFunc is passed on.
            if (source is null)
                return new EventBindingServiceTypeScript(serviceContainer, null, null, null, null, showUserCodeFunc);

            return new EventBindingServiceTypeScript(
                serviceContainer,
                source.InsertTextIntoUserCode,
                source.OpenUserCodeStreamForReading,
                source.UserCodeFileName,
                source.DesignedClassFullName,
                showUserCodeFunc);
        }

        public override void SaveDifferencesInCode(IFormDesignerDataSource source, IFormDesignerLoader designerLoader, IFormDesignerControl designer)
        {
            SourceDifferencesUtility.SaveDifferencesInCode(source, designerLoader, designer);
        }

        public override void PreprocessCodeDomBeforeSaving(CodeTypeDeclaration rootForm)
        {
            ReplaceResourceManagerBeforeSaving(rootForm);
        }

        internal static void ReplaceResourceManagerBeforeSaving(CodeTypeDeclaration rootForm)
        {
            // Workaround for the code generation issue - use TypeScriptResourceManager instead of ResourceManager

            CodeMemberMethod? InitializeComponent = rootForm.Members
                .OfType<CodeMemberMethod>()
                .Single(x => x.Name == "InitializeComponent");

            // InitializeComponent is found above with Single, which throws when that method is
            // missing or repeated. Only the first statement that declares a variable named
            // resources is changed.
            CodeVariableDeclarationStatement? resources = InitializeComponent.Statements
                .OfType<CodeVariableDeclarationStatement>()
                .FirstOrDefault(x => x.Name == "resources");

            // With no resources declaration the method is left as it is.
            if (resources is null)
                return;

            // The cast assumes the variable is initialised with an object creation; any other
            // initialiser makes it throw.
            CodeObjectCreateExpression? createObjectExpression = (CodeObjectCreateExpression)resources.InitExpression;

            createObjectExpression.CreateType.BaseType = nameof(TypeScriptResourceManager);

            // The first constructor argument is expected to be a typeof of the designed class, and
            // its type name is kept before the arguments are cleared. For example, new
            // ResourceManager(typeof(Form1)) becomes new TypeScriptResourceManager("Form1",
            // scriptContext).
            string? designedClassName = ((CodeTypeOfExpression)createObjectExpression.Parameters[0]).Type.BaseType;
            createObjectExpression.Parameters.Clear();

            createObjectExpression.Parameters.Add(new CodePrimitiveExpression(designedClassName));
            createObjectExpression.Parameters.Add(new CodeVariableReferenceExpression("scriptContext"));
        }
    }
}
