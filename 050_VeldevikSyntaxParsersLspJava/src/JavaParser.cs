/*
 * Ties the Java tokenizer, the completion repository and the Java workspace into one editor parser
 * component. Colouring runs locally: ParseText and Scheme forward to a JavaTokenizer created in
 * InitLexer. Completion and documentation go through a JavaRepository and the language server
 * reached through JavaWorkspace. The static defaults feed the constructor and the Reset and
 * ShouldSerialize pairs, so the designer saves Options and CodeCompletionChars only when they
 * differ from those defaults.
 */
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.IO.Compression;
using Veldevik.Syntax;
using Veldevik.Syntax.Lexer;
using Veldevik.Syntax.CodeCompletion;
using Veldevik.Common;

namespace Veldevik.Syntax.Parsers.Lsp.Java
{
    /// <inheritdoc/>
    [ToolboxItem(true)]
    [ToolboxBitmap(typeof(JavaParser), "Images.JavaParser.Icon.bmp")]
    [DesignerCategory("Code")]
    public class JavaParser : LspParser
    {
        /// <summary>
        /// Gets or sets default Java language options.
        /// </summary>
        public static SyntaxOptions DefaultJavaSyntaxOptions = (SyntaxOptions)6253;

        /// <summary>
        /// Gets or sets default Java code completion characters '.'.
        /// </summary>
        public static string DefaultJavaCodeCompletionChars = ".";

        /// <summary>
        /// Gets or sets default Java delimiters : ";.,:'\"{}[]()?!@$%^&*-+=|\\/<>".
        /// </summary>
        public static string DefaultJavaDelimiters = ";.,:'\"{}[]()?!@$%^&*-+=|\\/<>";

        /// <summary>
        /// Colouring engine created by InitLexer through CreateTokenizer and released in Dispose.
        /// It is null before InitLexer runs, so Scheme and ParseText depend on that call having
        /// happened first.
        /// </summary>
        SyntaxParser tokenizer;

        /// <inheritdoc cref="JavaParser.JavaParser(IContainer)"/>
        public JavaParser()
            : this(null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the class.
        /// </summary>
        public JavaParser(IContainer? container)
            : base(container)
        {
            // Copies the static defaults into this instance. Changing the statics later does not
            // alter these arrays, but ResetOptions and ResetCodeCompletionChars read the statics
            // again.
            Delimiters = DefaultJavaDelimiters.ToCharArray();
            Options = DefaultJavaSyntaxOptions;
            CodeCompletionChars = DefaultJavaCodeCompletionChars.ToCharArray();
        }

        /// <inheritdoc/>
        public new JavaWorkspace Workspace
        {
            get
            {
                // CreateWorkspace below returns a JavaWorkspace, which is what this cast expects;
                // a workspace of any other type would make it throw InvalidCastException.
                return (JavaWorkspace)base.Workspace;
            }
        }

        /// <summary>
        /// Gets <see cref="ICodeCompletionRepository"/> associated with this parser.
        /// </summary>
        [Browsable(false)]
        public JavaRepository? Repository
        {
            // Because of the as cast, this yields null instead of throwing when no repository
            // exists or it is of another type.
            get { return CompletionRepository as JavaRepository; }
        }

        /// <inheritdoc/>
        public override ILexScheme Scheme
        {
            get { return tokenizer.Scheme; }
            set { tokenizer.Scheme = value; }
        }

        /// <summary>
        /// Creates <see cref="ICodeCompletionRepository"/> that should be used.
        /// </summary>
        public override ICodeCompletionRepository? CreateRepository()
        {
            // The parser itself is passed as the document provider, together with its own syntax
            // tree.
            return new JavaRepository(this, this.SyntaxTree);
        }

        /// <inheritdoc/>
        public override bool IsCodeCompletionChar(char ch, byte style, ref int interval)
        {
            // The delay is adjusted only when the base accepts the character. For the three listed
            // completion types the interval is replaced by the shared default delay; other types
            // keep whatever the base set.
            bool result = base.IsCodeCompletionChar(ch, style, ref interval);

            if (result)
            {
                switch (GetCompletionType(ch))
                {
                    case CodeCompletionType.ListMembers:
                    case CodeCompletionType.QuickInfo:
                    case CodeCompletionType.ParameterInfo:
                        interval = ParserConsts.DefaultCodeCompletionDelay;
                        break;
                }
            }

            return result;
        }

        /// <inheritdoc/>
        public override void ResetOptions()
        {
            Options = DefaultJavaSyntaxOptions;
        }

        /// <inheritdoc/>
        public override bool ShouldSerializeOptions()
        {
            return Options != DefaultJavaSyntaxOptions;
        }

        /// <inheritdoc/>
        public override void ResetCodeCompletionChars()
        {
            CodeCompletionChars = DefaultJavaCodeCompletionChars.ToCharArray();
        }

        /// <inheritdoc/>
        public override bool ShouldSerializeCodeCompletionChars()
        {
            // Compares as strings because arrays compare by reference. For example, an array
            // holding only '.' equals the default and is not saved.
            return new string(CodeCompletionChars) != DefaultJavaCodeCompletionChars;
        }

        /// <inheritdoc cref="ILexer.ParseText(int, int, string, ref StringItemInfo[])"/>
        public override int ParseText(int state, int line, string str, ref StringItemInfo[]? colorData)
        {
            return tokenizer.ParseText(state, line, str, ref colorData);
        }

        #region Protected methods

        /// <inheritdoc/>
        protected override void InitLanguage()
        {
            Scheme.FileType = "java";
        }

        /// <summary>
        /// Creates and initializes tokenizer.
        /// </summary>
        protected virtual SyntaxParser CreateTokenizer()
        {
            return new JavaTokenizer();
        }

        /// <inheritdoc/>
        protected override void InitLexer()
        {
            // The tokenizer is created before base.InitLexer and InitDefaultStyles, so Scheme,
            // which forwards to it, is not null if they read it.
            tokenizer = CreateTokenizer();

            base.InitLexer();
            InitDefaultStyles();
        }

        /// <inheritdoc cref="Component.Dispose(bool)"/>
        protected override void Dispose(bool disposing)
        {
            // The tokenizer is released only on explicit disposal, not when called from a
            // finalizer.
            if (disposing)
            {
                Utilities.Dispose(ref tokenizer);
            }

            base.Dispose(disposing);
        }

        /// <inheritdoc/>
        protected override LspWorkspace CreateWorkspace()
        {
            return new JavaWorkspace();
        }

        #endregion
    }
}
