using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Reflection;
using System.Windows.Forms;
using System.ComponentModel;
using System.IO;
using System.Globalization;
using System.Diagnostics;
using System.Resources;
using Veldevik.Common;

namespace Veldevik.FormDesigner.WinForms
{
    /// <summary>
    /// Provides utility methods to generate form code and resource files.
    /// </summary>
    public static class FormFilesUtility
    {
        internal const string ApplicationClassFullName = "System.Windows.Forms.Application";
        internal const string ApplicationRunMethodName = "Run";

        internal const string ShowDialogMethodName = "ShowDialog";
        internal const string DisposeName = "Dispose";
        internal const string FormInstanceName = "form";
        internal const string MainMethodName = "Main";
        internal const string RunFormMethodName = "RunForm";
        internal const string EnableVisualStylesMethodName = "EnableVisualStyles";
        internal const string FormBaseTypeFullName = "System.Windows.Forms.Form";
        internal const string InitializeComponentMethodName = "InitializeComponent";

        internal const string SetCompatibleTextRenderingDefaultMethodName =
            "SetCompatibleTextRenderingDefault";

        const string ComponentsFieldName = "components";

        public const string DefaultDesignerFileNameSuffix = ".Designer";
        const string ResourceFileExtension = ".resx";

        /// <summary>
        /// Determines whether form code behind file and designer files exist.
        /// </summary>
        /// <param name="userCodeFileName">User code file name.</param>
        /// <param name="designerFileNameSuffix">Suffix of the file used to form designer file name.</param>
        /// <returns>true, if the form code-behind and designer files exists; otherwise false.</returns>
        public static bool CheckIfFormFilesExist(string userCodeFileName, string designerFileNameSuffix = DefaultDesignerFileNameSuffix)
        {
            if (!IsSupportedLanguage(userCodeFileName))
                return false;

            string designerFileName, resourceFileName;
            TryDetectFormSourceFiles(userCodeFileName, out designerFileName, out resourceFileName, designerFileNameSuffix);
            // All three files must exist; a form with no .resx counts as missing.
            return new[] { userCodeFileName, designerFileName, resourceFileName }.All(x => File.Exists(x));
        }

        /// <summary>
        /// Creates form code-behind and designer files.
        /// </summary>
        /// <param name="source">Form file source.</param>
        /// <param name="options">Code generation options. Can be <c>null</c>.</param>
        public static void CreateFormFiles(
            FormDesignerDataSource source,
            FormFilesUtility.CreateFormFilesOptions options = null,
            IServiceProvider serviceProvider = null)
        {
            CreateFormFiles(source,
                DetectLanguageFromFileName(source.UserCodeFileName), options ?? CreateFormFilesOptions.Default,
                serviceProvider);
        }
        

        /// <summary>
        /// Determines whether the programming language of the source file is supported by the form designer library.
        /// </summary>
        /// <param name="fileName">Source file name with (optional) language-specific extension.</param>
        /// <returns>True if the programming language is supported; otherwise false.</returns>
        public static bool IsSupportedLanguage(string fileName)
        {
            return TryDetectLanguageFromFileName(fileName) != null;
        }

        /// <summary>
        /// Determines whether specified file is a code-behind for an XAML file.
        /// </summary>
        public static bool IsXamlCodeBehindFile(string fileName, out string formId)
        {
            formId = null;
            // Removes only the last extension: "Main.xaml.cs" gives "Main.xaml", which must then
            // end in .xaml and exist on disk.
            string formName = Path.Combine(Path.GetDirectoryName(fileName),
                string.Format("{0}",
                Path.GetFileNameWithoutExtension(fileName)));

            if (!formName.EndsWith(".xaml", StringComparison.OrdinalIgnoreCase))
                return false;

            // formId is set before the existence check, so it carries the candidate path even when
            // false is returned for a missing file.
            formId = formName;

            if (!File.Exists(formId))
                return false;

            return true;
        }

        /// <summary>
        /// Gets the name of the resource file for the specified culture.
        /// </summary>
        public static string GetResourceFileName(string defaultResourceFileName, CultureInfo cultureInfo)
        {
            // The invariant culture (any instance with an empty name) returns the default
            // name; other cultures insert their name: "Form1.resx" with "de-DE" gives
            // "Form1.de-DE.resx".
            if (cultureInfo == CultureInfo.InvariantCulture || string.IsNullOrEmpty(cultureInfo.Name))
                return defaultResourceFileName;

            var fileName = string.Concat(
                Path.GetFileNameWithoutExtension(defaultResourceFileName), ".",
                cultureInfo.Name, Path.GetExtension(defaultResourceFileName));

            return Path.Combine(Path.GetDirectoryName(defaultResourceFileName), fileName);
        }

        /// <summary>
        /// For a given user code file determines the language of this file.
        /// </summary>
        /// <param name="fileName">User code file name.</param>
        /// <returns>The language of the file or <c>null</c> if the language is unknown.</returns>
        public static Language TryDetectLanguageFromFileName(string fileName)
        {
            Check.NonNullOrEmpty(fileName, "fileName");
            // Extension is lower-cased so ".CS" and ".cs" map to the same language.
            return LanguageServices.TryGetSupportedLanguageByExtension(Path.GetExtension(fileName).ToLowerInvariant());
        }

        /// <summary>
        /// For a given user code file determines the language of this file.
        /// </summary>
        public static Language DetectLanguageFromFileName(string fileName)
        {
            var language = TryDetectLanguageFromFileName(fileName);
            // A null language is reported through the language service; whether that throws
            // depends on ReportError, and null is returned otherwise.
            if (language == null)
                LanguageServices.ReportError(
                    string.Format("Unsuported language file extension: {0}.", Path.GetExtension(fileName)));
            return language;
        }

        


        /// <summary>
        /// Finds all resource files and their designer file in the directory of the specified user code file.
        /// </summary>
        /// <param name="userCodeFileName">User code file name.</param>
        /// <param name="designerFileNameSuffix">Suffix of the file used to form designer file name.</param>
        /// <returns>Found assembly resources, or <c>null</c> if none are found.</returns>
        public static IEnumerable<DesignerAssemblyResources> TryFindFormAssemblyResources(string userCodeFileName, string designerFileNameSuffix = DefaultDesignerFileNameSuffix)
        {
            string resourcesDirectoryName, projectFileExtension;
            GetAssemblyResourcesDeductionParameters(userCodeFileName, out resourcesDirectoryName, out projectFileExtension);

            string projectFilePath;
            // A user code file outside any project returns null rather than an empty sequence.
            var projectPath = TryFindParentDirectoryWithProjectFile(Path.GetDirectoryName(userCodeFileName), projectFileExtension, out projectFilePath);
            if (projectPath == null)
                return null;

            var assemblyRootNamespace = GetRootNamespaceFromProjectFile(DetectLanguageFromFileName(userCodeFileName), projectFilePath);

            var resourcesPath = Path.Combine(projectPath, resourcesDirectoryName);
            if (!Directory.Exists(resourcesPath))
                return null;

            var assemblyResources = EnumerateAssemblyResourceFiles(resourcesPath, Path.GetExtension(userCodeFileName),  assemblyRootNamespace, designerFileNameSuffix);
            
            // Any() runs the lazy enumeration once and the caller will enumerate again, so the
            // directory is scanned twice.
            if (!assemblyResources.Any())
                return null;

            return assemblyResources;
            
        }
        /// <summary>
        /// Tries to find an XAML file code-behind file with an extension for one of currently supported programming languages.
        /// </summary>
        /// <exception cref="System.Exception">Multiple possible code-behind files found for the same Xaml file in different languages 
        /// (improbable case but possible).</exception> 
        public static Language TryFindUserCodeFile(string xamlFilePath)
        {
            Language foundLanguage = null;
            var foundFiles = new List<string>();
            // Every supported language is probed; finding a second code-behind file throws instead
            // of picking one.
            foreach (var language in SupportedLanguages.All)
            {
                var supportedLanguage = LanguageServices.TryGetSupportedLanguage(language);
                if (supportedLanguage == null)
                    continue;

                string userCodeFileName;
                TryDetectFormSourceFiles(xamlFilePath, supportedLanguage, out userCodeFileName);

                if (!File.Exists(userCodeFileName))
                    continue;

                foundFiles.Add(userCodeFileName);

                if (foundLanguage == null)
                {
                    foundLanguage = supportedLanguage;
                }
                else
                {
                    throw new Exception("Multiple code-behind files of different languages found for the same .xaml file: " + string.Join(", ", foundFiles.ToArray()));
                }
            }

            return foundLanguage;
        }


        /// <summary>
        /// Tries to find an XAML file code-behind file with an extension for one of currently supported programming languages.
        /// </summary>
        /// <exception cref="System.Exception">Multiple possible code-behind files found for the same Xaml file in different languages
        /// (improbable case but possible), or code-behind file is not found.</exception> 
        public static Language FindUserCodeFile(string xamlFilePath)
        {
            var language = TryFindUserCodeFile(xamlFilePath);
            if (language == null)
                LanguageServices.ReportError(string.Format("No code-behind file found for the .xaml file: {0}", xamlFilePath));
            return language;
        }

        /// <summary>
        /// Detects the user code file name for the specified XAML file.
        /// </summary>
        /// <param name="xamlFileName">Xaml file name to detect a code behind file.</param>
        /// <param name="userCodeLanguage">Programming <see cref="Language"/> of the user code file.</param>
        /// <param name="userCodeFileName">Determined user code file name.</param>
        public static void TryDetectFormSourceFiles(string xamlFileName, Language userCodeLanguage, out string userCodeFileName)
        {
            // The code extension is appended to the full XAML name: "Main.xaml" with ".cs" gives
            // "Main.xaml.cs".
            userCodeFileName = xamlFileName + GetCodeFileExtension(userCodeLanguage);
        }

        /// <summary>
        /// Tries to detect designer and resource file names from the specified user code file.
        /// </summary>
        /// <param name="userCodeFileName">User code file name.</param>
        /// <param name="designerFileName">Designer file name.</param>
        /// <param name="resourceFileName">Resource file name.</param>
        /// <param name="designerFileNameSuffix">Suffix of the file used to form designer file name.</param>
        public static void TryDetectFormSourceFiles(string userCodeFileName, out string designerFileName, out string resourceFileName, string designerFileNameSuffix = DefaultDesignerFileNameSuffix)
        {
            var directory = Path.GetDirectoryName(userCodeFileName);

            string fileName = Path.GetFileNameWithoutExtension(userCodeFileName);
            string extension = Path.GetExtension(userCodeFileName);

            // "Form1.cs" gives "Form1.Designer.cs" and "Form1.resx" in the same directory.
            designerFileName = Path.Combine(directory, "{0}{1}{2}".FormatInvariant(fileName, designerFileNameSuffix, extension));
            resourceFileName = Path.Combine(directory, fileName + ResourceFileExtension);
        }

        /// <summary>
        /// Determines whether specified file name is an XAML file.
        /// </summary>
        public static bool IsXamlFile(string fileName, out string xamlFileName)
        {
            xamlFileName = string.Empty;
            var result = false;

            if (!string.IsNullOrEmpty(fileName))
            {
                if (string.Compare(Path.GetExtension(fileName), ".xaml", true) == 0)
                {
                    xamlFileName = fileName;
                    result = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Gets designer and resource file names, and designed class name based on the specified parameters,
        /// and designer source files if they exist.
        /// </summary>
        /// <remarks>Class name and namespace are only used for the new files. If the file exists, the existing parameters are used.
        /// For the new files, the correct language-based default values must be passed to work correctly.</remarks>
        /// <param name="userCodeFileName">User code file name.</param>
        /// <param name="namespaceName">Designed class namespace.</param>
        /// <param name="className">Designed class name.</param>
        /// <param name="designerFileName">Determined designer file name.</param>
        /// <param name="resourceFileName">Determined resource file name.</param>
        /// <param name="designedClassName">Determined designed class name.</param>
        /// <param name="designerFileNameSuffix">Suffix of the file used to form designer file name.</param>
        public static void GetDesignerSourceParameters(string userCodeFileName, string namespaceName, string className,
            out string designerFileName, out string resourceFileName, out string designedClassName,
            string designerFileNameSuffix = DefaultDesignerFileNameSuffix)
        {
            TryDetectFormSourceFiles(userCodeFileName, out designerFileName, out resourceFileName, designerFileNameSuffix);
            designedClassName = null;
            string pseudoName = Path.GetFileNameWithoutExtension(userCodeFileName);
            var language = DetectLanguageFromFileName(userCodeFileName);
            bool shouldCreateValidIdentifier = false;
            // For an existing file the class name comes from the argument or is read from the
            // file; the namespace is prefixed only when given.
            if (File.Exists(userCodeFileName))
            {
                designedClassName =
                    !string.IsNullOrEmpty(className) ? className : GetDesignedClassName(language, userCodeFileName);
                if (string.IsNullOrEmpty(designedClassName))
                    shouldCreateValidIdentifier = true;
                else if (!string.IsNullOrEmpty(namespaceName))
                {
                    designedClassName = "{0}.{1}".FormatInvariant(
                        namespaceName,
                        designedClassName);
                }
            }
            else
            {
                shouldCreateValidIdentifier = true;
            }
            // Falls back to an identifier built from "namespace.name", using the file name when no
            // class name is given; with an empty namespace only the name is used before
            // CreateValidIdentifier processes it.
            if (shouldCreateValidIdentifier)
                using (var codeProvider = CreateCodeProvider(language, null))
                {
                    designedClassName =
                    codeProvider.CreateValidIdentifier((string.IsNullOrEmpty(namespaceName) ? "{1}" : "{0}.{1}").FormatInvariant(
                        namespaceName, !string.IsNullOrEmpty(className) ? className : pseudoName));
                }
        }

        /// <summary>
        /// Determines designed class name for the specified user code file.
        /// </summary>
        public static string GetDesignedClassName(Language language, string userCodeFileName)
        {
            return LanguageServices.GetDesignedClassName(language, userCodeFileName);
        }

        internal static CodeDomProvider CreateCodeProvider(Language language, IServiceProvider provider)
        {
            return LanguageServices.CreateCodeProvider(language, provider);
        }


        internal static string GetCodeFileExtension(Language language)
        {
            return language.Extension;
        }

        internal static DesignerAssemblyResources GetDesignerAssemblyResources(string resXFilePath, Language language, string assemblyRootNamespace, string designerFileNameSuffix = DefaultDesignerFileNameSuffix)
        {
            var resourcesPath = Path.GetDirectoryName(resXFilePath);
            var assemblyResources = TryGetDesignerAssemblyResources(resourcesPath, resXFilePath, GetCodeFileExtension(language), assemblyRootNamespace, designerFileNameSuffix);

            if (assemblyResources == null)
                throw new Exception("Unable to get assembly resources for ResX file: " + resXFilePath);

            return assemblyResources;
        }

        internal static string InsertTextIntoCode(string code, string text, int lineIndex, int columnIndex)
        {
            var lines = SplitTextIntoLines(code).ToArray();
            var specificLine = lines[lineIndex];
            specificLine = specificLine.Insert(columnIndex, text);
            lines[lineIndex] = specificLine;

            // The text is inserted into the original code, so its line endings and any trailing
            // line break are kept.
            var offset = 0;
            for (int i = 0; i < lineIndex; i++)
            {
                var next = code.IndexOfAny(new[] { '\r', '\n' }, offset);
                offset = next + (code[next] == '\r' && next + 1 < code.Length && code[next + 1] == '\n' ? 2 : 1);
            }

            return code.Insert(offset + columnIndex, text);
        }

        internal static string ReplaceTextInCode(string code, string text, int startLineIndex, int startColumnIndex, int endLineIndex, int endColumnIndex)
        {
            var lines = SplitTextIntoLines(code).ToArray();
            var resultLines = new List<string>();

            for (int lineIndex = 0; lineIndex < startLineIndex; lineIndex++)
            {
                resultLines.Add(lines[lineIndex]);
            }

            var sb = new StringBuilder();
            // Text from the start position through the end position is replaced, and the lines in
            // between are dropped; indexes must lie inside the lines or Substring throws.
            sb.Append(lines[startLineIndex].Substring(0, startColumnIndex));
            sb.Append(text);
            sb.Append(lines[endLineIndex].Substring(endColumnIndex));

            resultLines.Add(sb.ToString());

            for (int lineIndex = endLineIndex + 1; lineIndex < lines.Length; lineIndex++)
            {
                resultLines.Add(lines[lineIndex]);
            }

            return string.Join("\r\n", resultLines.ToArray());
        }

        static void CreateFormFiles(FormDesignerDataSource source, Language language, CreateFormFilesOptions options, IServiceProvider serviceProvider)
        {
            using (var provider = CreateCodeProvider(language, serviceProvider))
            {
                string designedClassName, designedNamespace;
                // The full name is split at the last dot: "App.Forms.Form1" gives namespace
                // "App.Forms" and class "Form1".
                GetClassNameAndNamespace(source.DesignedClassFullName, out designedNamespace, out designedClassName);

                var designerUnit = MakeDesignerFile(designedNamespace, designedClassName, options);
                // Designer file is generated first, then the user code file, then an empty .resx;
                // each call overwrites any existing file.
                GenerateCode(provider, designerUnit, null, language, source.DesignerFileName, false);

                var userCodeUnit = MakeUserCodeFile(designedNamespace, designedClassName, options);
                // The statement calling RunForm is written after the compile unit at file scope,
                // so it runs when a script-style file is executed; it is only produced when the
                // RunForm method is generated too.
                var globalCode = options.GenerateRunFormMethod ? MakeUserGlobalCode(designedClassName) : null;

                GenerateCode(provider, userCodeUnit, globalCode, language, source.UserCodeFileName, true);
                GenerateResourceFile(source.DefaultResourceFileName);
            }
        }

        static IEnumerable<DesignerAssemblyResources> EnumerateAssemblyResourceFiles(string resourcesPath, string codeFileExtension, string assemblyRootNamespace, string designerFileNameSuffix)
        {
            var resXFiles = Directory.GetFiles(resourcesPath, "*" + ResourceFileExtension);
            foreach (string resXFile in resXFiles)
            {
                var resources = TryGetDesignerAssemblyResources(resourcesPath, resXFile, codeFileExtension, assemblyRootNamespace, designerFileNameSuffix);
                if (resources != null)
                    yield return resources;
            }
        }
        static void GenerateCode(CodeDomProvider provider, CodeCompileUnit unit, CodeStatement globalCode, Language language, string fileName, bool stripHeaderComment)
        {
            // CodeDom providers read the "generateHeader" user-data flag; user code files are
            // written without the generated header, designer files keep it.
            unit.UserData["generateHeader"] = !stripHeaderComment;

            // The whole file is rendered into memory first so the header comment can be cut off
            // before anything reaches disk; the StreamWriter still creates or truncates the target
            // file before generation starts, so a failure leaves it empty.
            using (var sw = new StringWriter())
            using (var writer = new StreamWriter(fileName))
            {
                provider.GenerateCodeFromCompileUnit(unit, sw, CodeGenerationUtility.GeneratorOptions);

                if (globalCode != null)
                {
                    sw.WriteLine();
                    provider.GenerateCodeFromStatement(globalCode, sw, CodeGenerationUtility.GeneratorOptions);
                }

                var sb = sw.GetStringBuilder();
                // Only the prefix reported by the language service is removed; the returned index
                // must lie within the generated text or Remove throws.
                if (stripHeaderComment)
                    StripHeaderComment(language, sb);

                writer.Write(sb);
            }
        }

        static void GenerateResourceFile(string resourceFileName)
        {
            // An empty .resx with only the standard header (Mono's ResXResourceWriter cannot
            // generate one without resources).
            File.WriteAllText(resourceFileName, Properties.Resources.EmptyResxTemplate);
        }

        static void GetAssemblyResourcesDeductionParameters(string userCodeFileName, out string resourcesDirectoryName, out string projectFileExtension)
        {
            LanguageServices.GetAssemblyResourcesParameters(
                DetectLanguageFromFileName(userCodeFileName),
                out resourcesDirectoryName, out projectFileExtension);
        }

        static void GetClassNameAndNamespace(string classFullName, out string classNamespace, out string className)
        {
            var lastDotIndex = classFullName.LastIndexOf('.');
            // With no dot the whole name is the class and the namespace is empty, which
            // MakeFormUnit turns into a global namespace.
            if (lastDotIndex == -1)
            {
                classNamespace = string.Empty;
                className = classFullName;
            }
            else
            {
                className = classFullName.Substring(lastDotIndex + 1, classFullName.Length - lastDotIndex - 1);
                classNamespace = classFullName.Substring(0, lastDotIndex);
            }
        }

        static string GetRootNamespaceFromProjectFile(Language language, string projectFilePath)
        {
            return LanguageServices.GetRootNamespaceFromProjectFile(language, projectFilePath);
        }

        static CodeCompileUnit MakeDesignerFile(string classNamespace, string className, CreateFormFilesOptions options)
        {
            return MakeFormUnit(
                classNamespace,
                className + (!string.IsNullOrEmpty(options.DesignerSuffix) ? options.DesignerSuffix : string.Empty),
                null,
                form =>
                {
                    var componentsField = new CodeMemberField(new CodeTypeReference(typeof(IContainer)), ComponentsFieldName);
                    // When the user class derives from the designer class, the components field
                    // and InitializeComponent must be protected so the subclass can reach them.
                    if (options.DeriveFormClassFromDesigner)
                        componentsField.Attributes = MemberAttributes.Family;
                    form.Members.Add(componentsField);


                    // The designer class becomes abstract in the derived layout; it is never
                    // instantiated on its own.
                    if (options.DeriveFormClassFromDesigner)
                        form.TypeAttributes = TypeAttributes.Public | TypeAttributes.Abstract;

                    var initializeComponentMethod = new CodeMemberMethod
                                    {
                                        Name = InitializeComponentMethodName,
                                        Attributes = options.DeriveFormClassFromDesigner ? MemberAttributes.Family : MemberAttributes.Private
                                    };
                    form.Members.Add(initializeComponentMethod);
                },
                imports: options.Imports);
        }

        static CodeCompileUnit MakeFormUnit(string classNamespace, string className, string baseType, Action<CodeTypeDeclaration> classFiller, string[] imports = null, bool generateClassImport = false)
        {
            var unit = new CodeCompileUnit();
            var ns = string.IsNullOrEmpty(classNamespace) ? new CodeNamespace() : new CodeNamespace(classNamespace);
            if (imports != null)
            {
                foreach (string importedNamespace in imports)
                {
                    var namespaceImport = new CodeNamespaceImport(importedNamespace);
                    ns.Imports.Add(namespaceImport);
                }
            }
            // Imports the base type's namespace as a class import so the generator can inherit
            // from the imported name instead of an alias; the "classImport" flag tells the
            // generator how to emit it.
            if (generateClassImport)
            {
				var namespaceImport = new CodeNamespaceImport(baseType);
                namespaceImport.UserData["classImport"] = true;
                ns.Imports.Add(namespaceImport);
            }
            var form = new CodeTypeDeclaration(className)
            {
                IsClass = true,
                IsPartial = true
            };
            
            // An explicit base type wins; with none, the class derives from
            // System.Windows.Forms.Form.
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

        static CodeStatement MakeUserGlobalCode(string className)
        {
            // Form1.RunForm();
            return new CodeExpressionStatement(
                new CodeMethodInvokeExpression(
                    new CodeMethodReferenceExpression(
                        new CodeTypeReferenceExpression(className), RunFormMethodName)));
        }

        static CodeCompileUnit MakeUserCodeFile(string classNamespace, string className, CreateFormFilesOptions options)
        {
            // With DeriveFormClassFromDesigner the user class inherits from the designer class
            // (class name plus DesignerSuffix, e.g. "Form1" + "_Designer" = "Form1_Designer");
            // otherwise it derives from Form. This must use the same suffix as MakeDesignerFile or
            // the base type will not exist.
            return MakeFormUnit(classNamespace, className, options.DeriveFormClassFromDesigner ? className + options.DesignerSuffix : null, form =>
            {
                var ctor = new CodeConstructor { Attributes = MemberAttributes.Public };
                var initializeComponentCall =
                    new CodeExpressionStatement(new CodeMethodInvokeExpression(
                                                    new CodeMethodReferenceExpression(new CodeThisReferenceExpression(),
                                                                                      InitializeComponentMethodName)));

                // "skipBaseCall" is read by the language's code generator; it lets the constructor
                // omit an explicit base constructor call.
                ctor.UserData["skipBaseCall"] = options.SkipBaseConstructorCall;

                ctor.Statements.Add(initializeComponentCall);
                form.Members.Add(ctor);

                if (options.GenerateMainMethod)
                {
                    // public static void Main()
                    var main = new CodeMemberMethod
                        {
                            Attributes = MemberAttributes.Public | MemberAttributes.Static,
                            Name = MainMethodName
                        };

                    // Application.EnableVisualStyles();
                    main.Statements.Add(
                        new CodeExpressionStatement(
                            new CodeMethodInvokeExpression(new CodeMethodReferenceExpression(
                                                               new CodeTypeReferenceExpression(
                                                                   ApplicationClassFullName),
                                                               EnableVisualStylesMethodName))));

                    // Application.SetCompatibleTextRenderingDefault(false);
                    main.Statements.Add(
                        new CodeExpressionStatement(
                            new CodeMethodInvokeExpression(
                                new CodeMethodReferenceExpression(
                                    new CodeTypeReferenceExpression(ApplicationClassFullName),
                                    SetCompatibleTextRenderingDefaultMethodName),
                                new CodePrimitiveExpression(false))));

                    // Application.Run(new Form1());

                    main.Statements.Add(
                        new CodeExpressionStatement(
                            new CodeMethodInvokeExpression(
                                new CodeMethodReferenceExpression(
                                    new CodeTypeReferenceExpression(ApplicationClassFullName),
                                    ApplicationRunMethodName),
                                new CodeObjectCreateExpression(new CodeTypeReference(className)))));

                    form.Members.Add(main);
                }

                if (options.GenerateRunFormMethod)
                {
                    // public static void RunForm()
                    var runForm = new CodeMemberMethod
                        {
                            Attributes = MemberAttributes.Public | MemberAttributes.Static,
                            Name = RunFormMethodName
                        };
                    runForm.Statements.Add(
                        new CodeVariableDeclarationStatement(new CodeTypeReference(className), FormInstanceName,
                                                         new CodeObjectCreateExpression(new CodeTypeReference(className))));

                    // form.ShowDialog();
                    runForm.Statements.Add(
                        new CodeExpressionStatement(
                            new CodeMethodInvokeExpression(
                                new CodeMethodReferenceExpression(new CodeTypeReferenceExpression(FormInstanceName),
                                                                  ShowDialogMethodName))));
                    // The form is disposed after the modal dialog closes, releasing its handle and
                    // components.
                    runForm.Statements.Add(new CodeExpressionStatement(
                        new CodeMethodInvokeExpression(
                                new CodeMethodReferenceExpression(new CodeTypeReferenceExpression(FormInstanceName),
                                                                  DisposeName))));

                    form.Members.Add(runForm);
                }
            }, options.Imports, generateClassImport: options.GenerateClassImport);
        }

        static IEnumerable<string> SplitTextIntoLines(string text)
        {
            using (var sr = new StringReader(text))
            {
                string line;
                while ((line = sr.ReadLine()) != null)
                    yield return line;
            }
        }

        static void StripHeaderComment(Language language, StringBuilder sb)
        {
            int commentEnd = LanguageServices.StripHeaderComment(language, sb.ToString());
            sb.Remove(0, commentEnd);
        }

        /// <summary>
        /// Walks upward from the directory until a folder holding a project file with the given
        /// extension is found; the first match by file listing order is used, so with several
        /// project files in one folder the choice is not defined.
        /// </summary>
        static string TryFindParentDirectoryWithProjectFile(string directory, string projectFileExtension, out string projectFilePath)
        {
            projectFilePath = null;

            if (string.IsNullOrEmpty(directory))
                return null;

            if (!Directory.Exists(directory))
                return null;

            projectFilePath = Directory.GetFiles(directory, "*" + projectFileExtension).FirstOrDefault();
            if (projectFilePath != null)
                return directory;

            // GetParent can throw for malformed or inaccessible paths; the error is traced and the
            // search ends as not found rather than propagating.
            DirectoryInfo parentDirectory = null;
            try
            {
                parentDirectory = Directory.GetParent(directory);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex);
            }

            // A null parent means the root was reached without finding a project file.
            if (parentDirectory == null)
                return null;

            return TryFindParentDirectoryWithProjectFile(parentDirectory.FullName, projectFileExtension, out projectFilePath);
        }

        static string TryGetAssemblyResourceFullClassName(string codeFilePath, string designerFileNameSuffix)
        {
            var code = File.ReadAllText(codeFilePath);
            var namespaceKeywordIndex = code.IndexOf("namespace ", StringComparison.OrdinalIgnoreCase);
            if (namespaceKeywordIndex == -1)
                return null;

            var namespaceNameTextStartIndex = namespaceKeywordIndex + "namespace ".Length;
            while (namespaceNameTextStartIndex < code.Length && char.IsWhiteSpace(code[namespaceNameTextStartIndex]))
                namespaceNameTextStartIndex++;
            // Only the first occurrence of "namespace " in the file is used, and the name ends at
            // whitespace or an opening brace: "namespace App.Properties {" gives "App.Properties".
            var namespaceNameTextEndIndex = code.IndexOfAny(new[] { ' ', '\t', '\r', '\n', '{' }, namespaceNameTextStartIndex);

            if (namespaceNameTextEndIndex == -1 || namespaceNameTextStartIndex == namespaceNameTextEndIndex)
                return null;

            var namespaceName = code.Substring(namespaceNameTextStartIndex, namespaceNameTextEndIndex - namespaceNameTextStartIndex).Trim();

            var fileName = Path.GetFileNameWithoutExtension(codeFilePath);
            // Assumes the designer file name ends with the suffix: "Resources.Designer" minus
            // ".Designer" gives "Resources"; a shorter name makes Substring throw.
            var assemblyResourceClassName = fileName.Substring(0, fileName.Length - designerFileNameSuffix.Length);

            return namespaceName + "." + assemblyResourceClassName;
        }

        static DesignerAssemblyResources TryGetDesignerAssemblyResources(string resourcesPath, string resXFilePath, string codeFileExtension, string assemblyRootNamespace, string designerFileNameSuffix)
        {
            // A .resx counts as an assembly resource only when a designer code file sits next to
            // it, e.g. "Resources.resx" needs "Resources.Designer.cs".
            var designerName = Path.Combine(resourcesPath, Path.GetFileNameWithoutExtension(resXFilePath) + designerFileNameSuffix + codeFileExtension);
            if (!File.Exists(designerName))
                return null;

            // The class name may be null when the designer file has no namespace declaration; the
            // result is created anyway.
            var resourcesFullClassName = TryGetAssemblyResourceFullClassName(designerName, designerFileNameSuffix);

            return new DesignerAssemblyResources(resXFilePath, designerName, resourcesFullClassName, resourcesPath, assemblyRootNamespace);
        }

        /// <summary>
        /// Represents a code generation options class.
        /// </summary>
        public class CreateFormFilesOptions
        {
            /// <summary>
            /// Default options instance.
            /// </summary>
            public static readonly CreateFormFilesOptions Default = new CreateFormFilesOptions();

            public static readonly CreateFormFilesOptions TypeScript = new CreateFormFilesOptions
            {
                DesignerSuffix = "_Designer",
                DeriveFormClassFromDesigner = true,
                GenerateRunFormMethod = true,
                BaseType = FormBaseTypeFullName
            };

            public static readonly CreateFormFilesOptions Python = new CreateFormFilesOptions
            {
                DesignerSuffix = "_Designer",
                DeriveFormClassFromDesigner = true,
                GenerateRunFormMethod = true,
                Imports = new[] { "System.Windows.Forms", "clr" },
                GenerateClassImport = true,
                BaseType = FormBaseTypeFullName
            };

            public static readonly CreateFormFilesOptions IronPython = new CreateFormFilesOptions
            {
                DesignerSuffix = "_Designer",
                DeriveFormClassFromDesigner = true,
                GenerateRunFormMethod = true,
                SkipBaseConstructorCall = true,
                Imports = new[] { "System.Windows.Forms", "clr" },
                BaseType = FormBaseTypeFullName
            };

            /// <summary>
            /// Determines whether to generate Main method.
            /// </summary>
            public bool GenerateMainMethod { get; set; }

            public bool GenerateRunFormMethod { get; set; }

            /// <summary>
            /// Determines whether to generate import declaration for the class code namespace which means
            /// inheriting from this class, rather than through the alias.
            /// </summary>
            public bool GenerateClassImport { get; set; }

            /// <summary>
            /// Determines whether to skip an automatic base class constructor call.
            /// </summary>
            public bool SkipBaseConstructorCall { get; set; }

            public string[] Imports { get; set; } = new string[0];

            public bool DeriveFormClassFromDesigner { get; set; }

            public string DesignerSuffix { get; set; }

            /// <summary>
            /// Gets or sets the base type of a form.
            /// </summary>
            public string BaseType { get; set; }
        }
    }
}
