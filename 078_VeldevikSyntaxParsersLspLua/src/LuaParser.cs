/*
 * Provides the Lua parser component, which colours text one line at a time and gets completion
 * lists, tooltips and error reports from a Lua language server. InitLexer creates a LuaTokenizer.
 * ParseText, Scheme and Strings all forward to that tokenizer, so none of them can be used until
 * InitLexer has run. CreateWorkspace supplies a LuaWorkspace, which in turn uses LuaServerLocator
 * to start the server from an application folder. CreateRepository supplies a LuaRepository, which
 * drops documentation-link lines from markdown tooltips and hides snippet items from member lists.
 */
using Veldevik.Common;
using Veldevik.Syntax.CodeCompletion;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;

using Veldevik.Syntax.Lexer;

namespace Veldevik.Syntax.Parsers.Lsp.Lua
{
    /// <summary>
    /// LuaParser is a lexer that converts the text of Lua program to separate tokens with different types (keywords,
    /// operators, comments, string literals, etc.).
    /// </summary>
    [ToolboxItem(true)]
    [ToolboxBitmap(typeof(LuaParser), "Images.LuaParser.Icon.bmp")]
    [DesignerCategory("Code")]
    public class LuaParser : LspParser
    {
        /// <summary>
        /// Null until InitLexer assigns it through CreateTokenizer, and released again in Dispose.
        /// The Scheme property casts it to Lexer.Lexer, so any replacement tokenizer must derive
        /// from that type.
        /// </summary>
        Parser tokenizer; // Tokenizer.

        /// <summary>
        /// Initializes a new instance of the <see cref="LuaParser"/> class.
        /// </summary>
        public LuaParser()
            : this(null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LuaParser"/> class with the specified container.
        /// </summary>
        public LuaParser(IContainer container)
            : base(container)
        {
            // The same static default is what ResetOptions restores and what
            // ShouldSerializeOptions compares against, so a freshly built parser never has its
            // Options written out by the designer.
            Options = DefaultLuaSyntaxOptions;
        }

        /// <summary>
        /// Returns current selected workspace for the current parser.
        /// </summary>
        public LuaWorkspace Workspace
            => (LuaWorkspace)base.Workspace;

        /// <summary>
        /// Gets or sets the XML definition of the parser.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override string XmlScheme
        {
            get
            {
                return base.XmlScheme;
            }

            set
            {
                base.XmlScheme = value;
            }
        }

        /// <inheritdoc />
        public override bool CaseSensitive => true;

        /// <summary>
        /// Gets or sets format scheme for lexical tokens.
        /// </summary>
        public override ILexScheme Scheme
        {
            get
            {
                // Throws InvalidCastException if an override of CreateTokenizer returns a Parser
                // that is not a Lexer.Lexer.
                return ((Lexer.Lexer)tokenizer).Scheme;
            }

            set
            {
                ((Lexer.Lexer)tokenizer).Scheme = value;
            }
        }

        /// <summary>
        /// Gets or sets string list.
        /// </summary>
        public override IStringList Strings
        {
            get
            {
                return base.Strings;
            }

            set
            {
                // The base list is set first and the tokenizer is then given the same list, so
                // that colouring and the language-server side read the same text.
                base.Strings = value;
                tokenizer.Strings = value;
            }
        }

        /// <inheritdoc />
        protected override bool OnPublishDiagnosticsFilterRequired => true;

        /// <summary>
        /// DefaultLuaSyntaxOptions options for LuaParser.
        /// </summary>
        public static SyntaxOptions DefaultLuaSyntaxOptions = (SyntaxOptions)2157;

        /// <inheritdoc />
        public override ICodeCompletionRepository CreateRepository()
        {
            // The parser passes itself as the document provider, together with its current
            // SyntaxTree.
            return new LuaRepository(this, SyntaxTree);
        }

        /// <inheritdoc />
        public override void ResetOptions()
        {
            // This reads the public static DefaultLuaSyntaxOptions at the time of the call, so
            // changing that field changes what a reset produces.
            Options = DefaultLuaSyntaxOptions;
        }

        /// <inheritdoc />
        public override bool ShouldSerializeOptions()
        {
            // True only when Options differs from the static default.
            return Options != DefaultLuaSyntaxOptions;
        }

        /// <inheritdoc />
        public override int ParseText(int state, int line, string str, ref StringItemInfo[] colorData)
        {
            // Here state is the lexer state carried in from the end of the previous line, and the
            // value returned is the state to hand to the next line. This is how a block comment or
            // a double-quoted string spans several lines.
            return tokenizer.ParseText(state, line, str, ref colorData);
        }

        /// <summary>
        /// Creates the tokenizer.
        /// </summary>
        protected virtual Parser CreateTokenizer()
        {
            // Override this to supply a different tokenizer; Scheme needs the result to be a
            // Lexer.Lexer.
            return new LuaTokenizer();
        }

        /// <inheritdoc />
        protected override void InitLexer()
        {
            // The tokenizer is assigned before base.InitLexer, so the properties that forward to
            // it, Scheme and Strings, have an object behind them from this point on.
            tokenizer = CreateTokenizer();
            base.InitLexer();
        }

        /// <inheritdoc />
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The tokenizer is released only on an explicit Dispose, not from a finalizer,
                // following the standard dispose pattern.
                Utilities.Dispose(ref tokenizer);
            }

            base.Dispose(disposing);
        }

        /// <inheritdoc />
        protected override LspWorkspace CreateWorkspace()
        {
            return new LuaWorkspace();
        }
    }

    /// <inheritdoc />
    public class LuaRepository : LspRepository
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LuaRepository"/> class.
        /// </summary>
        public LuaRepository(ILspDocumentProvider documentProvider, ISyntaxTree syntaxTree)
            : base(true, documentProvider, syntaxTree)
        {
        }

        /// <inheritdoc />
        protected override string MarkdownToHtml(string text)
        {
            // A null or empty text returns null directly, without calling the base conversion.
            if (string.IsNullOrEmpty(text))
                return null;

            var lines = text.SplitToLines();
            // Lines that begin with "[View documents](" are removed by ordinal comparison. For
            // example, three lines where the last is such a link become two lines, joined with
            // CRLF before the base conversion.
            lines = lines.Where(x => !x.StartsWith(
                "[View documents](",
                StringComparison.Ordinal)).ToArray();
            return base.MarkdownToHtml(string.Join("\r\n", lines));
        }

        /// <inheritdoc/>
        protected override bool IsCompletionItemIncludedInListMembers(
            CompletionItem value)
        {
            // Only snippet items are left out of member lists; every other kind is kept.
            return value.Kind != CompletionItemKind.Snippet;
        }
    }

    /// <inheritdoc />
    public class LuaServerLocator : ServerLocator
    {
        /// <inheritdoc />
        protected override System.Diagnostics.ProcessStartInfo DeployEmbeddedServer(string targetDirectory)
        {
            // Embedded deployment always throws, so the workspace must use the application-defined
            // mode, which LuaWorkspace sets in its constructor.
            throw new NotSupportedException(ErrorMessages.EmbeddedDeploymentNotSupported);
        }

        /// <inheritdoc />
        protected override System.Diagnostics.ProcessStartInfo LocateSystemServer()
        {
            throw new NotSupportedException(ErrorMessages.SystemDeploymentNotSupported);
        }

        /// <inheritdoc />
        protected override System.Diagnostics.ProcessStartInfo LocateApplicationDefinedServer(string applicationDefinedServerDirectory)
        {
            // GetServerPath throws FileNotFoundException before any ProcessStartInfo is built if
            // the executable is missing.
            return GetProcessStartInfo(GetServerPath(applicationDefinedServerDirectory));
        }

        /// <summary>
        /// Returns the process start info for the specified file name.
        /// </summary>
        protected virtual System.Diagnostics.ProcessStartInfo GetProcessStartInfo(string fileName)
        {
            // The working directory is the executable's own folder, so the relative argument from
            // GetProcessStartParameters resolves from there. With directory D, the executable is
            // D\Windows\bin\lua-language-server.exe, and "../../main.lua" points to D\main.lua.
            return new System.Diagnostics.ProcessStartInfo(fileName, GetProcessStartParameters())
            {
                WorkingDirectory = System.IO.Path.GetDirectoryName(fileName),
            };
        }

        /// <summary>
        /// Returns process start parameters for the Lua language server.
        /// </summary>
        protected virtual string GetProcessStartParameters()
        {
            // This is relative to the working directory set in GetProcessStartInfo, which is two
            // levels below the application-defined folder.
            return "../../main.lua";
        }

        private static string GetServerPath(string directory)
        {
            // The server is expected in a fixed Windows\bin subfolder of the given directory
            // (outside Windows, Linux/bin/lua-language-server).
            var path = System.IO.Path.Combine(directory, Consts.IsWindows ? @"Windows\bin\lua-language-server.exe" : "Linux/bin/lua-language-server");
            if (!System.IO.File.Exists(path))
                throw new System.IO.FileNotFoundException(string.Format(ErrorMessages.ServerNotFound, System.IO.Path.GetDirectoryName(path)));
            return path;
        }
    }
}
