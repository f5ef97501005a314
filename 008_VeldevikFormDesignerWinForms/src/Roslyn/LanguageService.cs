/*
 * Defines the C# and Visual Basic language services that give the designer its per-language parts:
 * parser, CodeDom provider, event binding, source patching, resource naming and root namespace
 * lookup. Each class's static constructor calls Init, which builds a Language from a name and
 * extension and registers a new service instance with LanguageServices. The registered names
 * "CSharp" and "VisualBasic" are the strings FormRunner switches on. The two classes follow the
 * same structure and differ in file extensions, resource folders, resource file naming and source
 * patching. Only the Visual Basic service also rewrites the CodeDom tree before saving.
 */
using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Linq;
using System.Text.RegularExpressions;

namespace Veldevik.FormDesigner.WinForms.Roslyn
{
    /// <summary>
    /// Represents a provider for the parser, resolver, serializer and updater.
    /// </summary>
    public class CSharpLanguageService : LanguageService
    {
        private const string CSharpProjectFileExtension = ".csproj";
        private const string CompiledResourcesFileExtension = ".resources";

        /// <summary>
        /// Runs before the first use of the type, so touching the class is enough to register the
        /// C# service.
        /// </summary>
        static CSharpLanguageService()
        {
            Init();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CSharpLanguageService"/> class.
        /// </summary>
        /// <param name="language"></param>
        public CSharpLanguageService(Language language) : base(language)
        {
        }

        /// <summary>
        /// Executes initializing code for the class.
        /// </summary>
        public static void Init()
        {
            // The name "CSharp" is the key FormRunner uses to pick the provider and defaults.
            var language = new Language("CSharp", ".cs");

            LanguageServices.AddService(
                language,
                new CSharpLanguageService(language));
        }

        /// <inheritdoc/>
        public override Parser CreateParser(
            IServiceProvider serviceProvider,
            DesignerReferencedAssemblies referencedAssemblies,
            IEnumerable<DesignerAssemblyResources> assemblyResources,
            DesignerImportedNamespaces importedNamespaces,
            IDesignedComponentAssemblyProvider designedComponentAssembly)
        {
            // The C# parser takes no imported namespaces, so that argument is ignored here, unlike
            // in the Visual Basic service.
            return new CSharpParser(
                referencedAssemblies,
                assemblyResources,
                designedComponentAssembly);
        }

        /// <inheritdoc/>
        public override CodeDomProvider CreateCodeProvider(
            IServiceProvider serviceProvider)
        {
            return new Microsoft.CSharp.CSharpCodeProvider();
        }

        /// <inheritdoc/>
        public override IEventBindingServiceExtended CreateEventBindingService(
            IServiceContainer serviceContainer,
            IFormDesignerDataSource source,
            Func<NavigateToUserMethodRequestedEventArgs, bool> showUserCodeFunc)
        {
            // Without a data source the service gets no user-code callbacks, file name or class
            // name; only the navigation callback is passed on.
            if (source == null)
            {
                return new EventBindingServiceCSharp(
                    serviceContainer,
                    insertTextIntoCode: null,
                    openUserCodeStreamForReading: null,
                    userCodeFileName: null,
                    designedClassFullName: null,
                    showUserCodeFunc);
            }

            return new EventBindingServiceCSharp(
                serviceContainer,
                source.InsertTextIntoUserCode,
                source.OpenUserCodeStreamForReading,
                source.UserCodeFileName,
                source.DesignedClassFullName,
                showUserCodeFunc);
        }

        /// <inheritdoc/>
        public override void SaveDifferencesInCode(
            IFormDesignerDataSource source,
            IFormDesignerLoader designerLoader,
            IFormDesignerControl designer)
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
            // A plain text replacement of every "internal " occurrence, so "internal class Form1"
            // becomes "public class Form1".
            return code.Replace(@"internal ", @"public ");
        }

        /// <inheritdoc/>
        public override int StripHeaderComment(string code)
        {
            // Returns an offset into the code, meaning where the leading header comment ends.
            return CodeSemanticsHelperCSharp.GetCodeHeaderCommentEndOffset(code);
        }

        /// <inheritdoc/>
        public override void GetAssemblyResourcesParameters(
            out string resourcesDirectoryName,
            out string projectFileExtension)
        {
            // C# projects keep their resource files under "Properties".
            resourcesDirectoryName = "Properties";
            projectFileExtension = CSharpProjectFileExtension;
        }

        /// <inheritdoc/>
        public override string GetResourceFileName(string resourcesClassName, string rootNamespace)
        {
            // The root namespace is ignored for C#: "MyApp.Properties.Resources" gives
            // "MyApp.Properties.Resources.resources".
            return resourcesClassName + CompiledResourcesFileExtension;
        }

        /// <inheritdoc/>
        public override string GetRootNamespaceFromProjectFile(string projectFilePath)
        {
            var doc = new System.Xml.XmlDocument();
            // With no resolver, DTDs and external entities referenced by the project file are not
            // fetched. Load still throws for a missing or malformed file.
            doc.XmlResolver = null;
            doc.Load(projectFilePath);

            if (doc == null)
                return null;

            // The first RootNamespace element in document order, at any depth. The result is null
            // when the project file has none.
            var node = doc.GetElementsByTagName("RootNamespace")
                .Cast<System.Xml.XmlNode>().FirstOrDefault();

            if (node == null)
                return null;

            return node.InnerText;
        }
    }

    /// <summary>
    /// Represents a provider for the parser, resolver, serializer and updater.
    /// </summary>
    public class VisualBasicLanguageService : LanguageService
    {
        private const string VisualBasicProjectFileExtension = ".vbproj";
        private const string CompiledResourcesFileExtension = ".resources";
        /// <summary>
        /// The designer's generated initialisation method, which PreprocessCodeDomBeforeSaving
        /// edits.
        /// </summary>
        private const string InitializeComponentMethodName = "InitializeComponent";

        static VisualBasicLanguageService()
        {
            // Runs before the first use of the type, so touching the class is enough to register
            // the Visual Basic service.
            Init();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="VisualBasicLanguageService"/> class.
        /// </summary>
        /// <param name="language"></param>
        public VisualBasicLanguageService(Language language) : base(language)
        {
        }

        /// <summary>
        /// Executes initializing code for the class.
        /// </summary>
        public static void Init()
        {
            // The name "VisualBasic" selects the VB AssemblyInfo, the default references and the
            // VB provider in FormRunner.
            var language = new Language("VisualBasic", ".vb");

            LanguageServices.AddService(
                language,
                new VisualBasicLanguageService(language));
        }

        /// <inheritdoc/>
        public override Parser CreateParser(
            IServiceProvider serviceProvider,
            DesignerReferencedAssemblies referencedAssemblies,
            IEnumerable<DesignerAssemblyResources> assemblyResources,
            DesignerImportedNamespaces importedNamespaces,
            IDesignedComponentAssemblyProvider designedComponentAssembly)
        {
            // The VB parser also receives the imported namespaces, which the C# service leaves
            // out.
            return new VisualBasicParser(
                referencedAssemblies,
                importedNamespaces,
                assemblyResources,
                designedComponentAssembly);
        }

        /// <inheritdoc/>
        public override CodeDomProvider CreateCodeProvider(
            IServiceProvider serviceProvider)
        {
            return new Microsoft.VisualBasic.VBCodeProvider();
        }

        /// <inheritdoc/>
        public override IEventBindingServiceExtended CreateEventBindingService(
            IServiceContainer serviceContainer,
            IFormDesignerDataSource source,
            Func<NavigateToUserMethodRequestedEventArgs, bool> showUserCodeFunc)
        {
            // Without a data source the service gets no user-code callbacks, file name or class
            // name; only the navigation callback is passed on.
            if (source == null)
            {
                return new EventBindingServiceVB(
                    serviceContainer,
                    insertTextIntoCode: null,
                    openUserCodeStreamForReading: null,
                    userCodeFileName: null,
                    designedClassFullName: null,
                    showUserCodeFunc);
            }

            return new EventBindingServiceVB(
                serviceContainer,
                source.InsertTextIntoUserCode,
                source.OpenUserCodeStreamForReading,
                source.UserCodeFileName,
                source.DesignedClassFullName,
                showUserCodeFunc);
        }

        /// <inheritdoc/>
        public override void SaveDifferencesInCode(
            IFormDesignerDataSource source,
            IFormDesignerLoader designerLoader,
            IFormDesignerControl designer)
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
            // Turns Friend members public, the counterpart of the C# internal-to-public patch;
            // string literals and comments are matched and kept as they are.
            return Regex.Replace(code, @"""[^""]*""|'[^\r\n]*|\bFriend ",
                m => m.Value == "Friend " ? "Public " : m.Value);
        }

        /// <inheritdoc/>
        public override int StripHeaderComment(string code)
        {
            return CodeSemanticsHelperVB.GetCodeHeaderCommentEndOffset(code);
        }

        /// <inheritdoc/>
        public override void GetAssemblyResourcesParameters(
            out string resourcesDirectoryName,
            out string projectFileExtension)
        {
            // Visual Basic projects keep their resource files under "My Project".
            resourcesDirectoryName = "My Project";
            projectFileExtension = VisualBasicProjectFileExtension;
        }

        /// <inheritdoc/>
        public override string GetResourceFileName(string resourcesClassName, string rootNamespace)
        {
            // Only the last segment of the class name is kept, after the root namespace. Root
            // namespace "App" with "My.Resources.Resources" gives "App.Resources.resources".
            return rootNamespace + "." + resourcesClassName.Split('.').Last() +
                CompiledResourcesFileExtension;
        }

        /// <inheritdoc/>
        public override void PreprocessCodeDomBeforeSaving(CodeTypeDeclaration rootForm)
        {
            // Pass an information for GetFieldDeclarationText().
            foreach (var field in rootForm.Members.OfType<CodeMemberField>().Where(
                x => x.Type.BaseType != "System.ComponentModel.IContainer" &&
                x.Name != "components"))
            {
                // The flag is set on every field except those typed IContainer or named
                // "components"; a field matching either test is left unmarked.
                field.UserData["WithEvents"] = true;
            }

            // The attribute is matched by its exact full type name, so it is added only once
            // however often the form is saved.
            if (!rootForm.CustomAttributes.Cast<CodeAttributeDeclaration>()
                .Any(x =>
                x.AttributeType.BaseType == "Microsoft.VisualBasic.CompilerServices.DesignerGenerated"))
            {
                rootForm.CustomAttributes.Add(
                    new CodeAttributeDeclaration(
                            new CodeTypeReference(
                                "Microsoft.VisualBasic.CompilerServices.DesignerGenerated")));
            }

            // Throws InvalidOperationException when the form has no InitializeComponent method.
            var method = GetInitializeComponentMethod(rootForm);
            // ToArray takes a snapshot, so removing statements does not disturb the enumeration.
            // The result is an InitializeComponent with no CodeDom event attachment statements,
            // which VB would emit as AddHandler.
            foreach (var statement in method.Statements.OfType<CodeAttachEventStatement>().ToArray())
            {
                method.Statements.Remove(statement);
            }
        }

        /// <inheritdoc/>
        public override string GetRootNamespaceFromProjectFile(string projectFilePath)
        {
            var doc = new System.Xml.XmlDocument();
            doc.XmlResolver = null;
            doc.Load(projectFilePath);

            if (doc == null)
                return null;

            var node = doc.GetElementsByTagName("RootNamespace")
                .Cast<System.Xml.XmlNode>().FirstOrDefault();

            if (node == null)
                return null;

            return node.InnerText;
        }

        /// <summary>
        /// Looks for the first method whose name matches exactly and is case-sensitive.
        /// Enumerable.First throws when there is none.
        /// </summary>
        private CodeMemberMethod GetInitializeComponentMethod(CodeTypeDeclaration form)
        {
            return form.Members.OfType<CodeMemberMethod>()
                .First(x => x.Name == InitializeComponentMethodName);
        }
    }
}
