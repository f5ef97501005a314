/*
 * Groups the file name, language client and string list of one open document; the constructor sets
 * all three once, and the properties expose them read-only.
 */
using OmniSharp.Extensions.LanguageServer.Protocol;
using OmniSharp.Extensions.LanguageServer.Protocol.Client.WorkDone;
using OmniSharp.Extensions.LanguageServer.Protocol.General;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;

namespace Veldevik.Syntax.Parsers.Lsp
{
    public class LspDocument
    {
        public LspDocument(
            string fileName,
            OmniSharp.Extensions.LanguageServer.Client.LanguageClient client,
            IStringList strings)
        {
            // No argument is checked, so any of the three may be null.
            this.FileName = fileName;
            this.Client = client;
            this.Strings = strings;
        }

        public string FileName { get; }

        public OmniSharp.Extensions.LanguageServer.Client.LanguageClient Client { get; }

        public IStringList Strings { get; }
    }
}
