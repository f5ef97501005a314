/*
 * Adds PowerShell completion extras on top of the LSP repository: code snippets loaded from an
 * embedded XML resource, a test for which statements can be folded, and a rule that drops the
 * server's text edit for dotted items.
 */
using System;
using System.Collections;
using System.IO;
using System.Management.Automation.Language;
using System.Reflection;
using Veldevik.Syntax.CodeCompletion;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;

namespace Veldevik.Syntax.Parsers.Lsp.PowerShell
{
    public class PowerShellRepository : LspRepository
    {
        private Hashtable codeSnippets;

        public PowerShellRepository(ILspDocumentProvider documentProvider, ISyntaxTree syntaxTree)
            : base(
                true,
                documentProvider,
                syntaxTree)
        {
            codeSnippets = new Hashtable();
        }

        public override ICodeSnippetsProvider GetCodeSnippets(string language)
        {
            // The Hashtable caches one provider per language, so the resource is read only on the
            // first request for that language.
            var result = codeSnippets[language] as ICodeSnippetsProvider;
            if (result is not null)
                return result;

            result = new CodeSnippets() { Images = ScaledImages };

            using (Stream? stream = typeof(PowerShellParser).Assembly
                .GetManifestResourceStream("Veldevik.Syntax.Parsers.Lsp.PowerShell.Resources.CodeSnippets.xml"))
                result.LoadStream(new StreamReader(stream!));

            codeSnippets[language] = result;
            return result;
        }

        public virtual bool IsCollapsible(StatementAst statement, out string outlineText)
        {
            outlineText = "...";

            return (statement is SwitchStatementAst ||
                statement is LoopStatementAst ||
                statement is IfStatementAst ||
                statement is FunctionDefinitionAst) &&
                statement.Extent.EndLineNumber > statement.Extent.StartLineNumber;
        }

        protected override TextEditOrInsertReplaceEdit GetListMembersTextEdit(CompletionItem item)
        {
            // Items whose insert text contains a dot, such as a qualified name, get no text edit;
            // all others keep the server's edit.
            if (!item.InsertText.Contains("."))
                return item.TextEdit!;

            return default!;
        }
    }
}
