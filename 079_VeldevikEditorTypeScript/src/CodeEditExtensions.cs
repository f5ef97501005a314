/*
 * Registers JavaScript and TypeScript parser types by file extension in ScriptCodeEdit and
 * installs a factory that builds each parser around one shared default project, all from the
 * static constructor, which runs before any member here is first used. The project-level methods
 * take an extension and route it through GetProject to that single shared project. They do nothing
 * for an unsupported extension. The per-edit methods act only when the edit is a ScriptCodeEdit
 * whose Lexer is a TypeScriptParser, and otherwise quietly return null, false or zero. OpenProject
 * resets the shared project and reloads its directory and host-item settings from the project
 * file.
 */
using System;
using System.Drawing;
using System.IO;

using Veldevik.Common;
using Veldevik.Common.TypeScript;
using Veldevik.Common.TypeScript.Compiler;
using Veldevik.Syntax.Lexer;
using Veldevik.Syntax.Parsers.TypeScript;

using ScriptCodeEdit = Veldevik.Editor.Common.ScriptCodeEdit;
using CreateParserFunc = Veldevik.Editor.Common.CreateParserFunc;
using IScriptEdit = Veldevik.Editor.Common.IScriptEdit;

namespace Veldevik.Editor.TypeScript
{
    /// <summary>
    /// Static so its constructor runs once per application domain; the extension-method form lets
    /// callers write edit.FindDeclaration(...) on any IScriptEdit.
    /// </summary>
    public static class CodeEditExtensions
    {
        static CodeEditExtensions()
        {
            // .jsx and .json share the JavaScript parser type; no other extensions are added here.
            ScriptCodeEdit.Parsers[".js"] = typeof(JavaScriptParser);
            ScriptCodeEdit.Parsers[".jsx"] = typeof(JavaScriptParser);
            ScriptCodeEdit.Parsers[".json"] = typeof(JavaScriptParser);
            ScriptCodeEdit.Parsers[".ts"] = typeof(TypeScriptParser);
            ScriptCodeEdit.Parsers[".tsx"] = typeof(TypeScriptParser);
            // The factory creates the registered type with DefaultProject as its only constructor
            // argument, so every parser made through it shares one project.
            CreateParserFunc parserFunc = (t) => ScriptCodeEdit_CreateParserFunc(t);
            ScriptCodeEdit.CreateParserFunc = parserFunc;
        }

        /// <summary>
        /// Null until a caller assigns DefaultProject; the getter then falls back to
        /// TypeScriptProject.DefaultProject.
        /// </summary>
        static ITypeScriptProject? defaultProject;

        /// <summary>
        /// Default project to share common type script source files (type definition files, in particular).
        /// </summary>
        public static ITypeScriptProject DefaultProject
        {
            get
            {
                // The fallback is returned but not stored, so each read while unset returns
                // whatever TypeScriptProject.DefaultProject gives at that moment, and assigning
                // null restores this fallback.
                if (defaultProject is null)
                {
                    return TypeScriptProject.DefaultProject;
                }
                    
                return defaultProject;
            }

            set => defaultProject = value;
        }

        /// <summary>
        /// Read through DefaultProject on every access, so it follows a later reassignment of the
        /// project.
        /// </summary>
        public static V8Parser DefaultParser => DefaultProject.Parser;

        /// <summary>
        /// Normally, this method should not be called manually. It does nothing, and exists mostly to
        /// force the static constructor to run.
        /// </summary>
        public static void InitSyntax()
        {
        }

        /// <summary>
        /// Normally, this method should not be called manually. It does nothing, and exists mostly to
        /// force the static constructor to run.
        /// </summary>
        /// <param name="edit">The edit to pass to this function.</param>
        public static void InitSyntax(this IScriptEdit edit)
        {
        }

        /// <summary>
        /// Closes the currently opened project.
        /// </summary>
        /// <param name="extension"></param>
        public static void CloseProject(string extension)
        {
            // Every supported extension maps to the same project, so closing for ".ts" also resets
            // it for ".js" and the others.
            ITypeScriptProject? project = GetProject(extension);

            if (project is null)
                return;

            project.Reset();
        }

        /// <summary>
        /// Registers the code files in the project for the specified extension.
        /// </summary>
        /// <param name="extension"></param>
        public static void RegisterCode(string extension, string[] files)
        {
            ITypeScriptProject? project = GetProject(extension);

            if (project is null)
                return;

            // Files go into the one shared project whatever their own extension; the extension
            // argument only decides whether anything happens at all.
            project.RegisterCodeFiles(files);
        }

        /// <summary>
        /// Unregisters the code files from the project for the specified extension.
        /// </summary>
        /// <param name="extension"></param>
        public static void UnregisterCode(string extension, string[] files)
        {
            ITypeScriptProject? project = GetProject(extension);
            if (project is null)
                return;

            project.UnregisterCodeFiles(files);
        }

        /// <summary>
        /// This method replaces source document or "file" from the registered collection of
        /// source codes with a new content and updates the codemodel. It may be the document that is already
        /// in the collection or completely new on.
        /// </summary>
        /// <param name="extension">The file extension for which to process the file.</param>
        /// <param name="fileName">The path to file that needs to be updated with new content.</param>
        /// <param name="text">The new content for the file with the specified path.</param>
        public static void ReplaceCodeFile(string extension, string fileName, string text)
        {
            ITypeScriptProject? project = GetProject(extension);

            if (project is null)
                return;

            project.ReplaceCodeFile(fileName, text);
        }

        /// <summary>
        /// Allows to register code provided by user in the editor. The code should be provided in the same format as a project (<c>tsconfig.json</c>) file
        /// i.e. it should be valid JavaScript/TypeScript code and the paths to external definitions or libraries should be absolute.
        /// </summary>
        /// <param name="edit">The edit to add source code into.</param>
        /// <param name="fileName">The name of a file. Serves as a unique identifier for the content. Host objects are expected to have associated a version along name to detect updates quickly.</param>
        /// <param name="text">The source code.</param>
        public static void RegisterCode(this IScriptEdit edit, string fileName, string text)
        {
            // The as-casts turn any other IScriptEdit, or an edit whose Lexer is not a
            // TypeScriptParser, into a silent no-op.
            ScriptCodeEdit? scriptEdit = edit as ScriptCodeEdit;
            TypeScriptParser? parser = scriptEdit?.Lexer as TypeScriptParser;

            if (parser is not null)
            {
                // Works on this edit's parser Repository, not on the extension-keyed project that
                // RegisterCode(string, string[]) uses.
                parser.Repository.ReplaceDocument(fileName, text);
            }
        }

        /// <summary>
        /// Allows to unregister code provided by user in the editor. The code should be provided in the same format as a project (tsconfig.json) file.
        /// </summary>
        /// <param name="edit"></param>
        /// <param name="fileName"></param>
        public static void UnregisterCode(this IScriptEdit edit, string fileName)
        {
            ScriptCodeEdit? scriptEdit = edit as ScriptCodeEdit;
            TypeScriptParser? parser = scriptEdit?.Lexer as TypeScriptParser;

            if (parser is not null)
            {
                parser.Repository.RemoveDocument(fileName);
            }
        }

        /// <summary>
        /// Attempts to find the declaration of the object at the current position in the provided syntax edit.
        /// </summary>
        /// <param name="edit">The syntax edit.</param>
        /// <param name="position">The position in the edit. Line and character, not index.</param>
        /// <returns></returns>
        public static SymbolLocation? FindDeclaration(this IScriptEdit edit, Point position)
        {
            ScriptCodeEdit? scriptEdit = edit as ScriptCodeEdit;
            TypeScriptParser? parser = scriptEdit?.Lexer as TypeScriptParser;
            if (parser is not null)
            {
                // Null comes back both when the edit has no TypeScriptParser and when the parser's
                // own search returns null.
                return parser.FindDeclaration(position);
            }

            return null;
        }

        /// <summary>
        /// Determines whether declaration (definition) could be found in the provided syntax edit given the specified position.
        /// </summary>
        /// <param name="edit">The edit.</param>
        /// <param name="position">The position in the edit. Line and character, not index.</param>
        /// <returns>
        ///   <c>true</c> if search is supported; otherwise, <c>false</c>.
        /// </returns>
        public static bool CanFindDeclaration(this IScriptEdit edit, Point position)
        {
            ScriptCodeEdit? scriptEdit = edit as ScriptCodeEdit;
            TypeScriptParser? parser = scriptEdit?.Lexer as TypeScriptParser;
            return parser is not null && parser.CanFindDeclaration(position);
        }

        /// <summary>
        /// Attempts to find references in the *single* given source file (this is the limitation of the TLS).
        /// </summary>
        /// <param name="edit">The edit to search in.</param>
        /// <param name="position">Position in a file (line and character, <em>not</em> index).</param>
        /// <param name="references">The collection (list) of ranges to add found references to.</param>
        /// <returns></returns>
        public static int FindReferences(this IScriptEdit edit, Point position, IRangeList references)
        {
            ScriptCodeEdit? scriptEdit = edit as ScriptCodeEdit;
            TypeScriptParser? parser = scriptEdit?.Lexer as TypeScriptParser;
            if (parser is not null)
            {
                // Found ranges are appended to references; its earlier contents are not removed.
                parser.FindReferences(position, references, true);
                // Returns the list's total count, including entries present before the call: a
                // list that held 2 ranges and gains 3 yields 5.
                return references.Count;
            }

            return 0;
        }

        /// <summary>
        /// Opens the project.
        /// </summary>
        /// <param name="projectFileName">Name of the project file.</param>
        /// <param name="projectData">Data (contents) of the project file.</param>
        public static void OpenProject(string projectFileName, ProjectData projectData)
        {
            // Always the shared project; projectFileName is used only for its directory.
            ITypeScriptProject project = DefaultProject;
            var searchPaths = project.TypeDefinitionsSearchPaths;
            project.Reset();

            // Search paths must be sets after we clear the project 
            // as clear settigns up path. Otherwise (if we set path before us clear the project)
            // the paths set aside.
            
            project.TypeDefinitionsSearchPaths = searchPaths;
            // For "C:\work\app\tsconfig.json" this gives "C:\work\app"; a bare file name without a
            // directory gives an empty string.
            project.ProjectDirectory = Path.GetDirectoryName(projectFileName);

            // Must come after the ProjectDirectory assignment, because project.ProjectDirectory is
            // passed in and has to hold the new directory by then.
            project.HostItemsConfiguration = ProjectDataExtensions.GetHostItemsConfiguration(
                projectData, 
                project.ProjectDirectory);
        }

        // ----------------------------- INTERNAL FUNCTIONS -----------------------------------

        /// <summary>
        /// Gets the project that supports the specified file extension, which in particular allows to find definitions (declarations), when
        /// [Go to symbol definition] is requested.
        /// </summary>
        /// <param name="extension"></param>
        /// <returns></returns>
        private static ITypeScriptProject? GetProject(string extension)
        {
            // Lowercasing makes ".TS" and ".Js" match; extension must not be null, since ToLower
            // is called on it directly.
            string ext = extension.ToLower();
            // The same five extensions the static constructor registers; any other, including one
            // without the leading dot, returns null.
            if (ext == ".js" || ext == ".jsx" || ext == ".json" || ext == ".ts" || ext == ".tsx")
            {
                return DefaultProject;
            }

            return null;
        }

        /// <summary>
        /// Activator.CreateInstance needs a public constructor that accepts the project as its
        /// single argument and throws MissingMethodException otherwise; an instance that is not an
        /// ILexer becomes null through the as-cast.
        /// </summary>
        private static ILexer? ScriptCodeEdit_CreateParserFunc(Type type)
            => Activator.CreateInstance(type, DefaultProject) as ILexer;
    }
}
