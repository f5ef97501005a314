using System.ComponentModel;
using System.Drawing;
using Veldevik.Common.TypeScript;
using Veldevik.Common.TypeScript.Types;
using Veldevik.Syntax.CodeCompletion;

namespace Veldevik.Syntax.Parsers.TypeScript
{
    /// <summary>
    /// Defines a parser for JavaScript language.
    /// </summary>
    [ToolboxItem(true)]
    [ToolboxBitmap(typeof(JavaScriptParser), "Images.TS.JsParser.Icon.bmp")]
    public class JavaScriptParser : TypeScriptParser
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="JavaScriptParser"/> class with the default project.
        /// </summary>
        public JavaScriptParser()
            : this(TypeScriptProject.DefaultProject)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="JavaScriptParser"/> class.
        /// </summary>
        /// <param name="project">A project this parser belongs to.</param>
        public JavaScriptParser(ITypeScriptProject project)
            : base(project)
        {
        }

        /// <summary>
        /// Creates a code completion repository with JavaScript default extension.
        /// </summary>
        /// <returns>A new repository.</returns>
        public override ICodeCompletionRepository CreateRepository()
        {
            // If the base repository is not an ITypeScriptRepository, the cast returns null. That
            // null is then returned as the result.
            var repository = base.CreateRepository() as ITypeScriptRepository;
            if (repository != null)
                repository.DefaultExtension = ".js";
            return repository;
        }

        /// <summary>
        /// Returns whether the script kind should be serialized.
        /// </summary>
        /// <returns>True if the script kind differs from the default value.</returns>
        public override bool ShouldSerializeScriptKind()
        {
            // JS is this parser's default script kind, so only a different value is written by the
            // designer.
            return ScriptKind != ScriptKind.JS;
        }

        /// <summary>
        /// Resets the script kind to its default value.
        /// </summary>
        public override void ResetScriptKind()
        {
            // The default is JS here, not the value the TypeScript base class uses.
            ScriptKind = ScriptKind.JS;
        }
    }
}
