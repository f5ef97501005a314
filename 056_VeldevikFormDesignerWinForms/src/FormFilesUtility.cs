/*
 * Builds and locates the files behind a Windows Forms form that a visual designer edits. New forms
 * are described as CodeDOM compile units (one designer part with InitializeComponent and a
 * components field, one user part with the constructor and optional entry methods), written
 * through the language's CodeDomProvider, and paired with an empty .resx file. File names are
 * derived from the user code file name alone: same directory and base name, with ".Designer" added
 * before the extension and ".resx" for resources. Shared assembly resources are found by walking
 * up from the code file to the first directory holding a project file. The text helpers split code
 * into lines, edit by zero-based line and column, and join with "\r\n".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.CodeDom;
using System.Windows.Forms;
using System.ComponentModel;
using System.CodeDom.Compiler;
using Veldevik.Common;
using System.Reflection;
using System.Resources;
using System.Diagnostics;
using System.Globalization;
using Veldevik.Common.ProjectSystem;

namespace Veldevik.FormDesigner.WinForms
{
    /// <summary>
    /// Provides methods for creation form designer source files and finding form designer resources.
    /// </summary>
    public static class FormFilesUtility
    {
        #region Constants

        /// <summary>
        /// These names are emitted into the generated Main and RunForm methods, so they must match
        /// real members of Application and Form.
        /// </summary>
        internal const string ApplicationClassFullName = "System.Windows.Forms.Application";
        internal const string ApplicationRunMethodName = "Run";
        internal const string ShowDialogMethodName = nameof(Form.ShowDialog);
        internal const string DisposeName = nameof(IDisposable.Dispose);
        internal const string FormInstanceName = "form";
        internal const string MainMethodName = "Main";
        internal const string RunFormMethodName = "RunForm";
        internal const string EnableVisualStylesMethodName = "EnableVisualStyles";

        internal const string FormBaseTypeFullName = "System.Windows.Forms.Form";

        /// <summary>
        /// Gets the name of the <b>InitializeComponent</b> method.
        /// </summary>
        /// <value>The name of the <b>InitializeComponent</b> method.</value>
        internal const string InitializeComponentMethodName = "InitializeComponent";

        internal const string SetCompatibleTextRenderingDefaultMethodName = "SetCompatibleTextRenderingDefault";

        /// <summary>
        /// Name of the IContainer field added to every generated designer class.
        /// </summary>
        const string ComponentsFieldName = "components";

        /// <summary>
        /// Used in both directions: appended to build designer file names, and cut off the end of
        /// designer file names to recover a resource class name.
        /// </summary>
        const string DesignerFileNameSuffix = ".Designer";
        const string ResourceFileExtension = ".resx";

        #endregion

        /// <summary>
        /// Checks that form files exists for specified user code file.
        /// </summary>
        /// <param name="userCodeFileName">User code file name.</param>
        /// <returns>Return true if form files exists otherwise false.</returns>
        public static bool CheckIfFormFilesExist(
            string userCodeFileName)
        {
            // An unknown extension gives false before any file name is derived, so the file system
            // is not touched.
            if (!IsSupportedLanguage(userCodeFileName))
            {
                return false;
            }

            string designerFileName;
            string resourceFileName;

            // This only derives names and never fails on missing files, so the existence check
            // below decides the result.
            TryDetectFormSourceFiles(
                userCodeFileName, out designerFileName, out resourceFileName);

            // All three files must exist; a user code file with a designer file but no .resx still
            // gives false.
            return new[] { userCodeFileName, designerFileName, resourceFileName }
                .All(x => File.Exists(x));
        }

        /// <summary>
        /// Creates the form files.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="options">The options.</param>
        /// <param name="serviceProvider">The provider that gives the services where code generators can search for required services.</param>
        public static void CreateFormFiles(
            FormDesignerDataSource source, CreateFormFilesOptions? options = null,
            IServiceProvider? serviceProvider = null)
        {
            // Picks the language from the user code file's extension; a null options argument
            // falls back to the shared Default preset.
            CreateFormFiles(source, DetectLanguageFromFileName(source.UserCodeFileName),
                options ?? CreateFormFilesOptions.Default, serviceProvider);
        }

        /// <summary>
        /// Determines whether the name of the file represents supported language file.
        /// </summary>
        /// <param name="fileName">The file name.</param>
        /// <returns>
        ///   <c>True</c> if the file extension belongs to a supported language; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsSupportedLanguage(string fileName)
        {
            var language = TryDetectLanguageFromFileName(fileName);
            return language != null;
        }

        /// <summary>
        /// Gets the name of the resource file according to the specified default resourcefile name and culture information.
        /// </summary>
        /// <param name="defaultResourceFileName">Name of the default resourcefile.</param>
        /// <param name="cultureInfo">The culture information.</param>
        /// <returns>The resource file name.</returns>
        public static string GetResourceFileName(string defaultResourceFileName, CultureInfo cultureInfo)
        {
            // The invariant culture maps to the default file itself, which holds the neutral
            // resources.
            if (cultureInfo.Equals(CultureInfo.InvariantCulture))
            {
                return defaultResourceFileName;
            }

            // The culture name goes between base name and extension, e.g. "C:\App\Form1.resx" with
            // de-DE gives "C:\App\Form1.de-DE.resx".
            string resourceFileName = Path.GetFileNameWithoutExtension(defaultResourceFileName);

            resourceFileName += "." + cultureInfo.Name;

            string resourceFileExtension = Path.GetExtension(defaultResourceFileName);

            resourceFileName += resourceFileExtension;

            return Path.Combine(Path.GetDirectoryName(defaultResourceFileName), resourceFileName);
        }

        /// <summary>
        /// Returns null, not an error, when the extension is not supported, which is what
        /// IsSupportedLanguage relies on.
        /// </summary>
        public static Language? TryDetectLanguageFromFileName(string fileName)
        {
            Check.NonNullOrEmpty(fileName, nameof(fileName));

            // Lowercasing means "Form1.CS" and "Form1.cs" resolve to the same language.
            string codeFileExtension = Path.GetExtension(fileName).ToLowerInvariant();

            return LanguageServices.TryGetSupportedLanguageByExtension(codeFileExtension);
        }

        /// <summary>
        /// Same lookup as TryDetectLanguageFromFileName, but an unsupported extension is passed to
        /// LanguageServices.ReportError with the extension in the message.
        /// </summary>
        public static Language DetectLanguageFromFileName(string fileName)
        {
            var language = TryDetectLanguageFromFileName(fileName);
            if (language == null)
            {
                LanguageServices.ReportError(
                    string.Format("Unsuported language file extension: {0}.",
                        Path.GetExtension(fileName)));
            }

            return language;
        }

        /// <summary>
        /// Returns null rather than an empty sequence when there is no project directory, no
        /// resources directory, or no resource pair in it, so callers test only for null.
        /// </summary>
        public static IEnumerable<DesignerAssemblyResources>? TryFindFormAssemblyResources(
            string userCodeFileName)
        {
            // The language supplies both the resources directory name and the project file
            // extension used for the search below.
            GetAssemblyResourcesDeductionParameters(
                userCodeFileName, out var resourcesDirectoryName, out var projectFileExtension);

            // Starts in the code file's own directory and moves upward until a directory holds a
            // file with the project extension.
            var projectDirectory = TryFindParentDirectoryWithProjectFile(
                Path.GetDirectoryName(userCodeFileName), projectFileExtension, out var projectFilePath);
            if (projectDirectory == null)
            {
                return null;
            }

            var language = DetectLanguageFromFileName(userCodeFileName);
            // Read from the project file that was found, and handed unchanged to every
            // DesignerAssemblyResources built below.
            var assemblyRootNamespace = GetRootNamespaceFromProjectFile(language, projectFilePath);
            var resourcesPath = Path.Combine(projectDirectory, resourcesDirectoryName);

            if (!Directory.Exists(resourcesPath))
            {
                return null;
            }

            // The sequence is lazy: Any() below scans the directory once, and each later
            // enumeration by the caller scans it again.
            var resources = EnumerateAssemblyResourceFiles(
                resourcesPath, Path.GetExtension(userCodeFileName), assemblyRootNamespace);

            if (!resources.Any())
            {
                return null;
            }

            return resources;
        }

        /// <summary>
        /// Pure name derivation, e.g. "C:\App\Form1.cs" gives "C:\App\Form1.Designer.cs" and
        /// "C:\App\Form1.resx"; the designer file keeps the code file's extension.
        /// </summary>
        public static void TryDetectFormSourceFiles(
            string userCodeFileName, out string? designerFileName, out string? resourceFileName)
        {
            var dir = Path.GetDirectoryName(userCodeFileName);
            var fileNameWithoutExt = Path.GetFileNameWithoutExtension(userCodeFileName);
            var ext = Path.GetExtension(userCodeFileName);

            designerFileName = Path.Combine(dir, fileNameWithoutExt + DesignerFileNameSuffix + ext);
            resourceFileName = Path.Combine(dir, fileNameWithoutExt + ResourceFileExtension);
        }

        internal static CodeDomProvider CreateCodeProvider(
            Language language, IServiceProvider? provider)
        {
            return LanguageServices.CreateCodeProvider(language, provider);
        }

        internal static string GetCodeFileExtension(Language language)
        {
            return language.Extension;
        }

        /// <summary>
        /// Same pairing as the directory scan for one .resx file, but a missing designer code file
        /// becomes an exception instead of null.
        /// </summary>
        internal static DesignerAssemblyResources GetDesignerAssemblyResources(
            string resXFilePath, Language language, string assemblyRootNamespace)
        {
            var res = TryGetDesignerAssemblyResources(Path.GetDirectoryName(resXFilePath), resXFilePath,
                GetCodeFileExtension(language),
                assemblyRootNamespace);

            if (res == null)
            {
                throw new Exception("Unable to get assembly resources for ResX file: " + resXFilePath);
            }

            return res;
        }

        /// <summary>
        /// Works out the designer and resource file names and the full name of the designed class
        /// for a user code file, which FormDesignerDataSource stores as its paths.
        /// </summary>
        internal static void GetDesignerSourceParameters(
            string userCodeFileName, string? namespaceName, string? className, out string? designerFileName,
            out string? resourceFileName, out string? designedClassName)
        {
            TryDetectFormSourceFiles(userCodeFileName, out designerFileName, out resourceFileName);

            designedClassName = null;

            var codeFileBaseName = Path.GetFileNameWithoutExtension(userCodeFileName);
            var language = DetectLanguageFromFileName(userCodeFileName);

            bool defaultNamespace = false;
            // Only an existing file can be asked for its class; an explicit className takes
            // priority over reading the file.
            if (File.Exists(userCodeFileName))
            {
                designedClassName = !string.IsNullOrEmpty(className)
                    ? className
                    : GetDesignedClassName(language, userCodeFileName);

                // No class name from either source drops to the default naming below, which builds
                // a name from the namespace and file name.
                if (string.IsNullOrEmpty(designedClassName))
                {
                    defaultNamespace = true;
                }
                else if (!string.IsNullOrEmpty(namespaceName))
                {
                    // E.g. namespace "App" and class "Form1" give "App.Form1"; an empty namespace
                    // leaves the class name as found.
                    designedClassName = string.Format("{0}.{1}", namespaceName, designedClassName);
                }
            }
            else
            {
                defaultNamespace = true;
            }

            // The provider turns the joined name into a valid identifier for the language;
            // className is preferred, else the code file's base name.
            if (defaultNamespace)
            {
                using (var provider = CreateCodeProvider(language, null))
                {
                    designedClassName = provider.CreateValidIdentifier(
                        string.Format(string.IsNullOrEmpty(namespaceName) ? "{1}" : "{0}.{1}",
                            namespaceName, !string.IsNullOrEmpty(className) ? className : codeFileBaseName));
                }
            }
        }

        /// <summary>
        /// Inserts text at a zero-based line and column; the line endings of the code and any
        /// trailing line break are kept.
        /// </summary>
        internal static string InsertTextIntoCode(string code, string text, int lineIndex, int columnIndex)
        {
            // StringReader splits on "\r", "\n" and "\r\n"; the split only checks that the line
            // and column exist.
            var lines = SplitTextIntoLines(code).ToArray();

            var newText = lines[lineIndex];

            newText = newText.Insert(columnIndex, text);

            // The text is inserted into the original code at the start of the line plus the column.
            var offset = 0;
            for (int i = 0; i < lineIndex; i++)
            {
                var next = code.IndexOfAny(new[] { '\r', '\n' }, offset);
                offset = next + (code[next] == '\r' && next + 1 < code.Length && code[next + 1] == '\n' ? 2 : 1);
            }

            var res = code.Insert(offset + columnIndex, text);

            return res;
        }

        /// <summary>
        /// Replaces a region from a start position up to an end position, both zero-based; the end
        /// column is the first character kept.
        /// </summary>
        internal static string ReplaceTextInCode(
            string code, string text, int startLineIndex, int startColumnIndex, int endLineIndex, int endColumnIndex)
        {
            var lines = SplitTextIntoLines(code).ToArray();

            var newLines = new List<string>();

            for (var i = 0; i < startLineIndex; i++)
            {
                newLines.Add(lines[i]);
            }

            var sb = new StringBuilder();

            // E.g. "abc\r\ndef\r\nghi" with start (0,1), end (2,1) and text "X": prefix "a", then
            // "X", then tail "hi" gives the single line "aXhi".
            sb.Append(lines[startLineIndex].Substring(0, startColumnIndex));
            sb.Append(text);
            // Lines strictly between the start and end lines are dropped, since the loops copy
            // only lines before the start and after the end.
            sb.Append(lines[endLineIndex].Substring(endColumnIndex));

            newLines.Add(sb.ToString());

            for (int i = endLineIndex + 1; i < lines.Length; i++)
            {
                newLines.Add(lines[i]);
            }

            return string.Join("\r\n", newLines.ToArray());
        }

        /// <summary>
        /// Writes the designer file first, then the user code file, then the empty default .resx,
        /// all with one provider that is disposed at the end.
        /// </summary>
        private static void CreateFormFiles(FormDesignerDataSource source, Language language,
            CreateFormFilesOptions options, IServiceProvider? serviceProvider)
        {
            using (var provider = CreateCodeProvider(language, serviceProvider))
            {
                string classNamespace;
                string className;
                // A name without a dot gives an empty namespace, which MakeFormUnit turns into a
                // namespace without a name.
                GetClassNameAndNamespace(
                    source.DesignedClassFullName, out classNamespace, out className);

                // The designer part keeps its generated header comment; the user code part has it
                // removed.
                var designerUnit = MakeDesignerFile(classNamespace, className, options);
                GenerateCode(provider, designerUnit, null, language, source.DesignerFileName, false);

                var userCodeUnit = MakeUserCodeFile(classNamespace, className, options);
                // The RunForm call is emitted after the user code unit, outside any class, only
                // when RunForm itself is generated.
                var globalCode = options.GenerateRunFormMethod ? MakeUserGlobalCode(className) : null;
                GenerateCode(provider, userCodeUnit, globalCode, language, source.UserCodeFileName, true);

                // Written last, after both code files exist.
                GenerateResourceFile(source.DefaultResourceFileName);
            }
        }

        /// <summary>
        /// Pairs each .resx in the resources directory with a "&lt;name&gt;.Designer&lt;ext&gt;"
        /// file beside it; .resx files without that partner are skipped.
        /// </summary>
        private static IEnumerable<DesignerAssemblyResources> EnumerateAssemblyResourceFiles(
            string resourcesPath, string codeFileExtension, string assemblyRootNamespace)
        {
            // Only the resources directory itself is searched, not its subdirectories.
            var resXFilePaths = Directory.GetFiles(resourcesPath, "*" + ResourceFileExtension);

            foreach (var resXFilePath in resXFilePaths)
            {
                var assemblyResources = TryGetDesignerAssemblyResources(
                    resourcesPath, resXFilePath, codeFileExtension, assemblyRootNamespace);

                if (assemblyResources != null)
                {
                    yield return assemblyResources;
                }
            }
        }

        /// <summary>
        /// Settings for the generated form pair. Default and TypeScript are shared static
        /// instances, so changing one of their properties affects every later caller that uses it.
        /// </summary>
        public class CreateFormFilesOptions
        {
            /// <summary>
            /// All flags false, DesignerSuffix null and no imports: designer and user parts are two
            /// partial declarations of the same class.
            /// </summary>
            public static readonly CreateFormFilesOptions Default = new();
            /// <summary>
            /// Gives a separate abstract designer class named with "_Designer", a user class
            /// derived from it, and a RunForm method with a call to it after the class.
            /// </summary>
            public static readonly CreateFormFilesOptions TypeScript = new()
            {
                DesignerSuffix = "_Designer",
                DeriveFormClassFromDesigner = true,
                GenerateRunFormMethod = true
            };

            public bool GenerateMainMethod { get; set; }

            public bool GenerateRunFormMethod { get; set; }

            public bool DeriveFormClassFromDesigner { get; set; }

            /// <summary>
            /// Null or empty keeps the designer class name equal to the form class name.
            /// </summary>
            public string DesignerSuffix { get; set; }

            /// <summary>
            /// Each entry becomes a namespace import in the user code unit only; the designer unit
            /// gets none.
            /// </summary>
            public IList<string> Imports { get; set; } = new List<string>();
        }

        /// <summary>
        /// Generates the unit and optional trailing statement into memory, optionally cuts the
        /// header comment, then writes the result to fileName, overwriting any existing file.
        /// </summary>
        private static void GenerateCode(CodeDomProvider provider, CodeCompileUnit unit,
            CodeStatement? globalCode, Language language, string? fileName, bool stripHeaderComment)
        {
            // Set before generation so the flag is in the unit's user data when the provider runs.
            unit.UserData["generateHeader"] = !stripHeaderComment;

            using (var tempWriter = new StringWriter())
            {
                using (var writer = new StreamWriter(fileName))
                {
                    provider.GenerateCodeFromCompileUnit(unit, tempWriter, CodeGenerationUtility.GeneratorOptions);

                    // The blank line separates the statement from the generated namespace block.
                    if (globalCode != null)
                    {
                        tempWriter.WriteLine();
                        provider.GenerateCodeFromStatement(globalCode, tempWriter, CodeGenerationUtility.GeneratorOptions);
                    }

                    var sb = tempWriter.GetStringBuilder();

                    // Removal works on the full generated text, so it must come after every part
                    // has been generated.
                    if (stripHeaderComment)
                    {
                        StripHeaderComment(language, sb);
                    }

                    writer.Write(sb);
                }
            }
        }

        /// <summary>
        /// Writes a .resx containing only the standard header and no resources.
        /// </summary>
        private static void GenerateResourceFile(string? resourceFileName)
        {
            using (var writer = new ResXResourceWriter(resourceFileName))
            {
                writer.Generate();
            }
        }

        private static void GetAssemblyResourcesDeductionParameters(
            string userCodeFileName, out string resourcesDirectoryName, out string projectFileExtension)
        {
            Language language = DetectLanguageFromFileName(userCodeFileName);

            LanguageServices.GetAssemblyResourcesParameters(language, out resourcesDirectoryName, out projectFileExtension);
        }

        /// <summary>
        /// Splits at the last dot, e.g. "MyApp.Forms.MainForm" gives namespace "MyApp.Forms" and
        /// class "MainForm"; "MainForm" gives an empty namespace.
        /// </summary>
        private static void GetClassNameAndNamespace(
            string? classFullName, out string classNamespace, out string? className)
        {
            var lastDotIndex = classFullName.LastIndexOf('.');

            if (lastDotIndex == -1)
            {
                classNamespace = string.Empty;
                className = classFullName;
                return;
            }

            className = classFullName.Substring(
                lastDotIndex + 1, classFullName.Length - lastDotIndex - 1);

            classNamespace = classFullName.Substring(0, lastDotIndex);
        }

        private static string? GetDesignedClassName(Language language, string? userCodeFileName)
        {
            return LanguageServices.GetDesignedClassName(language, userCodeFileName);
        }

        private static string? GetRootNamespaceFromProjectFile(Language language, string projectFilePath)
        {
            return LanguageServices.GetRootNamespaceFromProjectFile(language, projectFilePath);
        }

        private static CodeCompileUnit MakeDesignerFile(string classNamespace,
            string className, CreateFormFilesOptions options)
        {
            // With Default options the designer class is "MainForm"; with TypeScript options it is
            // "MainForm_Designer". It passes a null base type, so it always derives from Form.
            return MakeFormUnit(
                classNamespace,
                className + (!string.IsNullOrEmpty(options.DesignerSuffix)
                    ? options.DesignerSuffix : string.Empty),
                null,
                form =>
                {
                    var componentsField = new CodeMemberField(
                        new CodeTypeReference(typeof(IContainer)), ComponentsFieldName);

                    // Protected access lets the derived user class reach components when the
                    // designer is a separate base class.
                    if (options.DeriveFormClassFromDesigner)
                    {
                        componentsField.Attributes = MemberAttributes.Family;
                    }

                    form.Members.Add(componentsField);

                    // Abstract so the designer base is only used through the derived user class.
                    if (options.DeriveFormClassFromDesigner)
                    {
                        form.TypeAttributes = TypeAttributes.Public | TypeAttributes.Abstract;
                    }

                    // Protected in the derived layout so the user class constructor can call it;
                    // private when both parts form one partial class.
                    var initializeComponentMethod = new CodeMemberMethod
                    {
                        Name = InitializeComponentMethodName,
                        Attributes = options.DeriveFormClassFromDesigner
                            ? MemberAttributes.Family
                            : MemberAttributes.Private
                    };

                    form.Members.Add(initializeComponentMethod);
                });
        }

        /// <summary>
        /// Builds one compile unit with one namespace holding one partial class; classFiller adds
        /// the members before the class goes into the namespace.
        /// </summary>
        private static CodeCompileUnit MakeFormUnit(string? classNamespace,
            string className, string? baseType, Action<CodeTypeDeclaration> classFiller,
            IList<string>? imports = null)
        {
            var unit = new CodeCompileUnit();

            // An empty namespace name gives a CodeNamespace without a name, so the class is
            // emitted at top level.
            var ns = string.IsNullOrEmpty(classNamespace) ?
                new CodeNamespace() : new CodeNamespace(classNamespace);

            if (imports != null)
            {
                foreach (var import in imports)
                {
                    var ns1 = new CodeNamespaceImport(import);
                    ns.Imports.Add(ns1);
                }
            }

            var form = new CodeTypeDeclaration(className)
            {
                IsClass = true,
                IsPartial = true
            };

            // A given base type name is used as written; otherwise the class derives from Form.
            if (!string.IsNullOrEmpty(baseType))
            {
                form.BaseTypes.Add(new CodeTypeReference(baseType));
            }
            else
            {
                form.BaseTypes.Add(new CodeTypeReference(typeof(Form)));
            }

            classFiller(form);

            ns.Types.Add(form);

            unit.Namespaces.Add(ns);

            return unit;
        }

        /// <summary>
        /// Builds the statement "ClassName.RunForm()" as a call through the type name, placed after
        /// the class in the user code file.
        /// </summary>
        private static CodeStatement MakeUserGlobalCode(string className)
        {
            var statement = new CodeExpressionStatement(
                new CodeMethodInvokeExpression(
                    new CodeMethodReferenceExpression(
                        new CodeTypeReferenceExpression(className), RunFormMethodName)));

            return statement;
        }

        private static CodeCompileUnit MakeUserCodeFile(string classNamespace,
            string className, CreateFormFilesOptions options)
        {
            // With DeriveFormClassFromDesigner the user class derives from the designer class,
            // e.g. "MainForm" from "MainForm_Designer"; otherwise from Form.
            return MakeFormUnit(
                classNamespace, className,
                options.DeriveFormClassFromDesigner ?
                    className + options.DesignerSuffix : null,
                form =>
                {
                    // The constructor calls InitializeComponent, which the designer part declares.
                    var constructor = new CodeConstructor
                    {
                        Attributes = MemberAttributes.Public
                    };

                    var initializeComponentExpression = new CodeExpressionStatement(
                            new CodeMethodInvokeExpression(
                                new CodeMethodReferenceExpression(new CodeThisReferenceExpression(),
                                    InitializeComponentMethodName)));

                    constructor.Statements.Add(initializeComponentExpression);

                    form.Members.Add(constructor);

                    // Main calls Application.EnableVisualStyles, then
                    // SetCompatibleTextRenderingDefault(false), then Application.Run with a new
                    // form instance.
                    if (options.GenerateMainMethod)
                    {
                        var getMethod = new CodeMemberMethod
                        {
                            Attributes = MemberAttributes.Static | MemberAttributes.Public,
                            Name = MainMethodName
                        };

                        getMethod.Statements.Add(new CodeExpressionStatement(
                            new CodeMethodInvokeExpression(
                                new CodeMethodReferenceExpression(
                                    new CodeTypeReferenceExpression(ApplicationClassFullName),
                                    EnableVisualStylesMethodName))));

                        getMethod.Statements.Add(new CodeExpressionStatement(
                            new CodeMethodInvokeExpression(
                                new CodeMethodReferenceExpression(
                                    new CodeTypeReferenceExpression(ApplicationClassFullName),
                                    SetCompatibleTextRenderingDefaultMethodName),
                                new CodePrimitiveExpression(false))));

                        getMethod.Statements.Add(new CodeExpressionStatement(
                            new CodeMethodInvokeExpression(
                                new CodeMethodReferenceExpression(
                                    new CodeTypeReferenceExpression(ApplicationClassFullName),
                                    ApplicationRunMethodName), new CodeObjectCreateExpression(
                                        new CodeTypeReference(className)))));

                        form.Members.Add(getMethod);
                    }

                    // RunForm creates the form in a local named "form", shows it modally, then
                    // disposes it.
                    if (options.GenerateRunFormMethod)
                    {
                        var runFormMethod = new CodeMemberMethod
                        {
                            Attributes = MemberAttributes.Static | MemberAttributes.Public,
                            Name = RunFormMethodName
                        };

                        runFormMethod.Statements.Add(
                            new CodeVariableDeclarationStatement(new CodeTypeReference(className),
                                FormInstanceName,
                                new CodeObjectCreateExpression(new CodeTypeReference(className))));

                        // The local is referenced through a type reference expression carrying its
                        // name, so the output reads "form.ShowDialog()".
                        runFormMethod.Statements.Add(
                            new CodeExpressionStatement(
                                new CodeMethodInvokeExpression(
                                    new CodeMethodReferenceExpression(
                                        new CodeTypeReferenceExpression(FormInstanceName),
                                        ShowDialogMethodName))));

                        runFormMethod.Statements.Add(
                            new CodeExpressionStatement(
                                new CodeMethodInvokeExpression(
                                    new CodeMethodReferenceExpression(
                                        new CodeTypeReferenceExpression(FormInstanceName),
                                        DisposeName))));

                        form.Members.Add(runFormMethod);
                    }
                }, options.Imports);
        }

        /// <summary>
        /// Lazy; the reader is disposed when enumeration ends or is abandoned.
        /// </summary>
        private static IEnumerable<string> SplitTextIntoLines(string text)
        {
            using (var sr = new StringReader(text))
            {
                string? line;
                while ((line = sr.ReadLine()) != null)
                {
                    yield return line;
                }
            }
        }

        /// <summary>
        /// LanguageServices reports how many leading characters make up the header; that many are
        /// removed from the start of the buffer.
        /// </summary>
        private static void StripHeaderComment(Language language, StringBuilder sb)
        {
            var numChars = LanguageServices.StripHeaderComment(language, sb.ToString());
            sb.Remove(0, numChars);
        }

        /// <summary>
        /// Recursive upward search; returns the first directory, nearest first, that has a file
        /// with the extension, and sets projectFilePath to that file.
        /// </summary>
        private static string? TryFindParentDirectoryWithProjectFile(
            string? directory, string projectFileExtension, out string? projectFilePath)
        {
            projectFilePath = null;

            if (string.IsNullOrEmpty(directory)) return null;

            if (!Directory.Exists(directory)) return null;

            // If several project files are present, the first one returned by the directory
            // listing is taken.
            projectFilePath = Directory.GetFiles(directory, "*" + projectFileExtension).FirstOrDefault();

            if (projectFilePath != null)
            {
                return directory;
            }

            DirectoryInfo? parent = null;

            // A failure to get the parent is traced and ends the search with null rather than
            // throwing.
            try
            {
                parent = Directory.GetParent(directory);
            }
            catch (Exception e)
            {
                Trace.WriteLine(e);
            }

            // The parent of a root directory is null, which ends the recursion.
            if (parent == null) return null;

            return TryFindParentDirectoryWithProjectFile(parent.FullName, projectFileExtension, out projectFilePath);
        }

        /// <summary>
        /// Reads the first "namespace " in the file, case-insensitively, and appends the class name
        /// taken from the file name.
        /// </summary>
        private static string? TryGetAssemblyResourceFullClassName(string codeFilePath)
        {
            var src = File.ReadAllText(codeFilePath);

            var indexOfNamepace = src.IndexOf(
                "namespace ", StringComparison.OrdinalIgnoreCase);

            if (indexOfNamepace == -1)
            {
                return null;
            }

            var substringIndex = indexOfNamepace + "namespace ".Length;
            while (substringIndex < src.Length && char.IsWhiteSpace(src[substringIndex]))
                substringIndex++;

            // find next white space after namespace (can be also '{')
            var indexOfWhiteSpace = src.IndexOfAny(new char[] { ' ', '\t', '\r', '\n', '{' }, substringIndex);

            // No terminator after the namespace name means no name could be read.
            if (indexOfWhiteSpace == -1 || substringIndex == indexOfWhiteSpace)
            {
                return null;
            }

            // E.g. "namespace MyApp.Properties\r\n{" gives "MyApp.Properties".
            var ns = src.Substring(substringIndex, indexOfWhiteSpace - substringIndex).Trim();

            var fileName = Path.GetFileNameWithoutExtension(codeFilePath);

            // The name always ends in ".Designer" because TryGetDesignerAssemblyResources builds
            // it so; "Resources.Designer" gives "Resources", so the result is
            // "MyApp.Properties.Resources".
            var className = fileName.Substring(0, fileName.Length - DesignerFileNameSuffix.Length);

            return ns + "." + className;
        }

        /// <summary>
        /// Returns null when the resx file has no designer code partner; a code file without a
        /// namespace still gives a result, with a null class name.
        /// </summary>
        private static DesignerAssemblyResources TryGetDesignerAssemblyResources(string resourcesPath,
            string resXFilePath, string codeFileExtension, string assemblyRootNamespace)
        {
            // "Resources.resx" with ".cs" leads to "Resources.Designer.cs" in the same resources
            // directory.
            var codeFileName = Path.GetFileNameWithoutExtension(resXFilePath) +
                DesignerFileNameSuffix;

            var codeFilePath = Path.Combine(resourcesPath, codeFileName + codeFileExtension);

            if (!File.Exists(codeFilePath)) return null;

            var designerClassFullName = TryGetAssemblyResourceFullClassName(codeFilePath);

            return new DesignerAssemblyResources(
                resXFilePath, codeFilePath,
                designerClassFullName, resourcesPath,
                assemblyRootNamespace);
        }
    }
}
