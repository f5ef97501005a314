/*
 * Registers the Visual Basic implementation of the designer's language service under "VisualBasic"
 * with extension ".vb", through Init from the static constructor. It supplies the VB parser,
 * CodeDOM provider, event binding service and project and resource naming rules. Before the
 * designer's CodeDOM is saved, PreprocessCodeDomBeforeSaving changes it in place: component fields
 * are flagged WithEvents, the DesignerGenerated attribute is added if missing, and AddHandler
 * statements are removed from InitializeComponent. Handlers then rely on the Handles clauses that
 * EventBindingServiceVB writes into user code.
 */
namespace Veldevik.FormDesigner.WinForms.Roslyn
{
    using System;
    using System.CodeDom;
    using System.CodeDom.Compiler;
    using System.Collections.Generic;
    using System.ComponentModel.Design;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Xml;

    /// <summary>
    /// Represents a service containing methods that are required for VisualBasic
    /// source files.
    /// </summary>
    public class VisualBasicLanguageService : LanguageService
    {
        private const string VisualBasicProjectFileExtension = ".vbproj";
        private const string CompiledResourcesFileExtension = ".resources";
        private const string InitializeComponentMethodName = "InitializeComponent";

        public VisualBasicLanguageService(Language language)
            : base(language)
        {
        }

        static VisualBasicLanguageService()
        {
            Init();
        }

        public static void Init()
        {
            Language language = new Language("VisualBasic", ".vb");
            LanguageServices.AddService(language, new VisualBasicLanguageService(language));
        }

        /// <inheritdoc/>
        public override Parser CreateParser(IServiceProvider serviceProvider, DesignerReferencedAssemblies referencedAssemblies, IEnumerable<DesignerAssemblyResources> assemblyResources, DesignerImportedNamespaces importedNamespaces, IDesignedComponentAssemblyProvider designedComponentAssembly)
        {
            // Unlike the C# parser, the VB parser also receives the imported namespaces.
            return new VisualBasicParser(referencedAssemblies, importedNamespaces, assemblyResources, designedComponentAssembly);
        }

        /// <inheritdoc/>
        public override CodeDomProvider CreateCodeProvider(IServiceProvider serviceProvider)
        {
            return new Microsoft.VisualBasic.VBCodeProvider();
        }

        /// <inheritdoc/>
        public override IEventBindingServiceExtended CreateEventBindingService(IServiceContainer serviceContainer, IFormDesignerDataSource source, Func<NavigateToUserMethodRequestedEventArgs, bool> showUserCodeFunc)
        {
            if (source == null)
            {
                // Without a data source, only the navigation callback is passed on; insertion,
                // reading, file name and class name stay null.
                return new EventBindingServiceVB(serviceContainer, null, null, null, null, showUserCodeFunc);
            }

            return new EventBindingServiceVB(serviceContainer, source.InsertTextIntoUserCode, source.OpenUserCodeStreamForReading, source.UserCodeFileName, source.DesignedClassFullName, showUserCodeFunc);
        }

        /// <inheritdoc/>
        public override void SaveDifferencesInCode(IFormDesignerDataSource source, IFormDesignerLoader designerLoader, IFormDesignerControl designer)
        {
            SourceDifferencesUtility.SaveDifferencesInCode(source, designerLoader, designer);
        }

        /// <inheritdoc/>
        public override string GetDesignedClassName(string userCodeFileName)
        {
            return CodeSemanticsHelperVB.GetDesignedClassName(userCodeFileName);
        }

        /// <inheritdoc/>
        public override string PatchSourceCode(string code)
        {
            // String literals and comments are matched and kept as they are; only the keyword "Friend " is replaced.
            return Regex.Replace(code, @"""[^""]*""|'[^\r\n]*|\bFriend ", m => m.Value == "Friend " ? "Public " : m.Value);
        }

        /// <inheritdoc/>
        public override int StripHeaderComment(string code)
        {
            return CodeSemanticsHelperVB.GetCodeHeaderCommentEndOffset(code);
        }

        /// <inheritdoc/>
        public override void GetAssemblyResourcesParameters(out string resourcesDirectoryName, out string projectFileExtension)
        {
            // These are the VB conventions: resources sit in the "My Project" folder, and project
            // files use ".vbproj".
            resourcesDirectoryName = "My Project";
            projectFileExtension = VisualBasicProjectFileExtension;
        }

        /// <inheritdoc/>
        public override string GetResourceFileName(string resourcesClassName, string rootNamespace)
        {
            // Only the last segment of the class name is kept; ("MyApp.My.Resources.Resources",
            // "MyApp") gives "MyApp.Resources.resources", and a null root namespace leaves a
            // leading ".".
            return rootNamespace + "." + resourcesClassName.Split('.').Last() + CompiledResourcesFileExtension;
        }

        /// <inheritdoc/>
        public override void PreprocessCodeDomBeforeSaving(CodeTypeDeclaration rootForm)
        {
            // find all fields except the components container
            IEnumerable<CodeMemberField> fieldsWithEvents = rootForm.Members.OfType<CodeMemberField>().
                Where(x => (x.Type.BaseType != "System.ComponentModel.IContainer") && (x.Name != "components"));

            // setup WithEvents for fields
            foreach (CodeMemberField field in fieldsWithEvents)
            {
                // Either an IContainer type or the name "components" excludes a field; every other
                // field gets the flag, whether or not its type raises events.
                field.UserData["WithEvents"] = true;
            }

            // must have DesignerGenerated attribute, otherwise the form won't display in the designer due to read-only code
            if (!rootForm.CustomAttributes.Cast<CodeAttributeDeclaration>().Any(x => x.AttributeType.BaseType == "Microsoft.VisualBasic.CompilerServices.DesignerGenerated"))
            {
                // Matching is by the exact BaseType string; when no attribute matches, a new one
                // is added to the type.
                rootForm.CustomAttributes.Add(new CodeAttributeDeclaration(new CodeTypeReference("Microsoft.VisualBasic.CompilerServices.DesignerGenerated")));
            }

            // remove AddHandler statements: these are defined manually in code behind - otherwise generated duplicate handlers will occur
            var initializeComponentMethod = GetInitializeComponentMethod(rootForm);
            // The statements are copied to an array first, because removing from Statements while
            // enumerating it would break the enumeration.
            var eventAttachmentStatements = initializeComponentMethod.Statements.OfType<CodeAttachEventStatement>().ToArray();

            foreach (var stmt in eventAttachmentStatements)
            {
                initializeComponentMethod.Statements.Remove(stmt);
            }
        }

        /// <inheritdoc/>
        public override string GetRootNamespaceFromProjectFile(string projectFilePath)
        {
            XmlDocument proj = new XmlDocument();
            // With no resolver, external DTDs or entities referenced by the project file are not
            // fetched while it loads.
            proj.XmlResolver = null;
            proj.Load(projectFilePath);

            // Takes the first RootNamespace element at any depth; a file without one yields null,
            // and a missing or malformed file makes Load throw.
            var rootNsNode = proj.GetElementsByTagName("RootNamespace").Cast<XmlNode>().FirstOrDefault();
            if (rootNsNode == null)
            {
                return null;
            }

            return rootNsNode.InnerText;
        }

        private CodeMemberMethod GetInitializeComponentMethod(CodeTypeDeclaration form)
        {
            // First throws InvalidOperationException when the type has no method named
            // InitializeComponent, so preprocessing stops for such a form.
            return form.Members.OfType<CodeMemberMethod>().
                First(x => x.Name == InitializeComponentMethodName);
        }
    }
}
