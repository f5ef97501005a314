/*
 * Python parser component for the editor that combines two engines. A PythonTokenizer, created in
 * InitLexer, does all per-line colouring through ParseText and shares the parser's Scheme and
 * Strings. The LSP base is given a PythonWorkspace as its workspace and a PythonRepository as its
 * completion repository. Diagnostics coming back from the server pass through
 * DiagnosticToSyntaxError, which drops the codes in CodeStyleWarningCodes unless
 * CodeStyleWarningsEnabled is set. Scheme, Strings and ParseText all dereference the tokenizer
 * field, so they need InitLexer to have run first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using Veldevik.Common;
using Veldevik.Syntax;
using Veldevik.Syntax.CodeCompletion;
using Veldevik.Syntax.Lexer;
using Veldevik.Syntax.Parsers.Lsp.Python.Resources;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;

namespace Veldevik.Syntax.Parsers.Lsp.Python
{
    /// <summary>
    /// Implements Python support for <see cref="SyntaxParser"/>.
    /// </summary>
    [ToolboxItem(true)]
    [ToolboxBitmap(typeof(PythonParser), "Images.PythonParser.Icon.bmp")]
    [DesignerCategory("Code")]
    public class PythonParser : LspParser
    {
        /// <summary>
        /// Gets or sets default syntax options.
        /// </summary>
        public static SyntaxOptions DefaultPythonSyntaxOptions =
            (SyntaxOptions)2157;

        /// <summary>
        /// Contains a set of diagnostic codes that are considered code style issues.
        /// </summary>
        public static HashSet<string> CodeStyleWarningCodes = new HashSet<string>()
        {
            "E302",
            "E305",
            "W291",
            "W293",
        };

        /// <summary>
        /// Created in InitLexer through CreateTokenizer and disposed together with the parser;
        /// every colouring call is forwarded to it.
        /// </summary>
        private SyntaxParser tokenizer;

        /// <summary>
        /// Initializes a new instance of the <see cref="PythonParser"/> class.
        /// </summary>
        public PythonParser()
            : this(null)
        {
            // Runs after the container constructor has finished, so a parser built without a
            // container starts with the Python defaults, while the container overload leaves
            // Options as the base sets it.
            Options = DefaultPythonSyntaxOptions;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PythonParser"/> class.
        /// </summary>
        /// <param name="container">The container.</param>
        public PythonParser(IContainer container)
            : base(container)
        {
        }

        /// <summary>
        /// Gets <see cref="PythonWorkspace"/> instance used to interact with
        /// Language Server Protocol server.
        /// </summary>
        public new PythonWorkspace Workspace => (PythonWorkspace)base.Workspace;

        /// <inheritdoc/>
        public override bool CaseSensitive => true;

        /// <inheritdoc/>
        public override ILexScheme Scheme
        {
            // The scheme lives on the tokenizer, so the scheme that is read and assigned here is
            // the one ParseText colours with.
            get => tokenizer.Scheme;
            set => tokenizer.Scheme = value;
        }

        /// <inheritdoc/>
        public override IStringList Strings
        {
            get => base.Strings;
            set
            {
                // The list is stored in both places so the tokenizer lexes the same lines the
                // parser holds; setting only one would put them out of step.
                base.Strings = value;
                tokenizer.Strings = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether code style warning are shown.
        /// </summary>
        [DefaultValue(false)]
        public bool CodeStyleWarningsEnabled
        {
            // Read each time a diagnostic is converted, so a change affects only later
            // conversions; it filters on the client side and only the codes in
            // CodeStyleWarningCodes.
            get;
            set;
        }

        /// <inheritdoc/>
        public override ICodeCompletionRepository CreateRepository()
        {
            // The repository gets this parser as its document provider, together with the current
            // syntax tree.
            return new PythonRepository(this, SyntaxTree);
        }

        /// <summary>
        /// Resets the <see cref="Options" /> back to the default values.
        /// </summary>
        public override void ResetOptions()
        {
            Options = DefaultPythonSyntaxOptions;
        }

        /// <summary>
        /// Determines whether the syntax option values should be
        /// serialized at design time.
        /// </summary>
        /// <returns>
        ///   <b>true</b> if the option values should be persisted in
        /// the preference file; otherwise, <b>false</b>.
        /// </returns>
        public override bool ShouldSerializeOptions()
        {
            // True whenever Options differs from DefaultPythonSyntaxOptions, so only a changed
            // value is written; ResetOptions turns it back to false.
            return !(Options == DefaultPythonSyntaxOptions);
        }

        /// <inheritdoc />
        public override int ParseText(int state, int line, string str, ref StringItemInfo[] colorData)
        {
            // The state comes from the end of the previous line and the returned state is used for
            // the next line, which is how a multi-line string carries on.
            return tokenizer.ParseText(state, line, str, ref colorData);
        }

        /// <summary>
        /// Creates new instance of tokenizer to be used.
        /// </summary>
        /// <returns>Returns new instance of tokenizer.</returns>
        protected virtual SyntaxParser CreateTokenizer()
        {
            return new PythonTokenizer();
        }

        /// <inheritdoc />
        protected override void InitLexer()
        {
            // Created before base.InitLexer runs, so it is already in place if the base reaches
            // Scheme, Strings or ParseText during initialization; CreateTokenizer is the hook for
            // supplying another tokenizer.
            tokenizer = CreateTokenizer();
            base.InitLexer();
        }

        /// <inheritdoc />
        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Utilities.Dispose(ref tokenizer);
            base.Dispose(disposing);
        }

        /// <inheritdoc/>
        protected override ISyntaxError DiagnosticToSyntaxError(Diagnostic value)
        {
            // With the flag off, a listed code is replaced by a new, empty SyntaxError instead of
            // the converted one. Example: E302 gives the empty error, while E501 is not in the set
            // and is converted normally.
            if (!CodeStyleWarningsEnabled)
            {
                // A diagnostic without a code skips the filter and is always converted by the
                // base.
                if (value.Code.HasValue)
                {
                    // The string form of the code is matched exactly, with the HashSet's default
                    // case-sensitive comparer.
                    if (CodeStyleWarningCodes.Contains(value.Code.Value.String))
                        return new SyntaxError();
                }
            }

            return base.DiagnosticToSyntaxError(value);
        }

        /// <inheritdoc/>
        protected override LspWorkspace CreateWorkspace()
        {
            // The Workspace property casts this instance back, so an override must still return a
            // PythonWorkspace.
            return new PythonWorkspace();
        }
    }
}
