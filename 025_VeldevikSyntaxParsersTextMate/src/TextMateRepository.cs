using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;

using Veldevik.Common;
using Veldevik.Syntax.CodeCompletion;
using Veldevik.Syntax.Lexer;

using TextMateSharp.Grammars;

namespace Veldevik.Syntax.Parsers.TextMate
{
    /// <summary>
    /// Provides a repository for code completion based on TextMate grammars, supporting both
    /// document tokens and snippets defined for the current language.
    /// </summary>
    public class TextMateRepository : CodeCompletionRepository, ITextMateRepository
    {
        private const int GenericImageIndex = 0; // A reference to the generic members image.
        private const int SnippetImageIndex = 1; // A reference to the snippet image.

        private TextMateParser? parser; // Reference to editor parser
        private IDictionary<string, ICodeSnippetsProvider> codeSnippets
            = new Dictionary<string, ICodeSnippetsProvider>();
        private IDisposable? internalImages;
        private IDisposable? internalImagesHighDpi;

        /// <summary>
        /// Initializes a new instance of the <see cref="TextMateRepository"/> class.
        /// </summary>
        /// <param name="parser">Reference to syntax parser.</param>
        /// <param name="caseSensitive">Specifies that the repository is case sensitive.</param>
        /// <param name="syntaxTree">Contains a syntax tree.</param>
        public TextMateRepository(TextMateParser parser, bool caseSensitive, ISyntaxTree syntaxTree)
            : base(caseSensitive, syntaxTree)
        {
            this.parser = parser;
            LoadImages();
        }

        /// <inheritdoc />
        public override IDisposable? Images => internalImages;

        /// <inheritdoc />
        public override IDisposable? ImagesHighDpi => internalImagesHighDpi;

        /// <inheritdoc />
        public override bool IsStructureGuideNode(ISyntaxNode node, out IRange? range)
        {
            // Every node counts as a structure guide node, using its own range.
            range = node.Range;
            return true;
        }

        /// <inheritdoc />
        public virtual void CodeCompletion(CodeCompletionArgs e, string text, Point position, IDictionary<string, string> tokens)
        {
            switch (e.CompletionType)
            {
                case CodeCompletionType.ListMembers:
                case CodeCompletionType.CompleteWord:
                case CodeCompletionType.ListWords:
                    ListMembers(e, text, position, tokens);
                    break;

                default:
                    break;
            }
        }

        /// <inheritdoc />
        public virtual void ListMembers(CodeCompletionArgs e, string text, Point position, IDictionary<string, string> tokens)
        {
            var members = new ListMembers();

            foreach (var token in tokens.Keys)
            {
                ListMember member = new ListMember();
                member.Name = token;
                member.ImageIndex = GenericImageIndex;
                members.Add(member);

                int start = position.X;
                // The replacement start moves back over letters and digits before the caret. The
                // same value is recomputed for each token, so it depends only on the caret and is
                // set only when at least one token exists.
                while (start > 0 && start <= text.Length && char.IsLetterOrDigit(text[start - 1]))
                {
                    start--;
                }

                e.StartPosition = new Point(start, position.Y);
            }

            // Snippets for the current file type are added after the document words, and an empty
            // filter includes all of them.
            FillSnippets(members, string.Empty);

            members.Images = ScaledImages;
            e.Provider = members;
            // The list is shown only when it holds at least one word or snippet.
            e.NeedShow = members.Count > 0;
        }

        /// <inheritdoc />
        public override ICodeSnippetsProvider GetCodeSnippets(string language)
        {
            // Snippet providers are cached per language on first request. Images and indentation
            // are reapplied on every call.
            if (!codeSnippets.TryGetValue(language, out var provider))
            {
                provider = new CodeSnippets();
                // The snippets come from the parser's current language definition, whatever
                // language key is passed.
                LanguageSnippets? snippets = parser?.LanguageDefinition?.Snippets;
                if(snippets is not null)
                {
                    provider.FillMembers(snippets, SnippetImageIndex);
                }

                codeSnippets[language] = provider;
            }

            provider.Images = this.ScaledImages;
            provider.UseIndent = true;

            return provider;
        }

        /// <inheritdoc />
        protected override void LoadImages()
        {
            // Without a loader function the image lists stay null.
            if (LoadImagesFunc is null)
            {
                return;
            }

            var currentAssembly = typeof(TextMateRepository).Assembly;
            internalImages = LoadImagesFunc.Invoke(currentAssembly, $"Veldevik.Syntax.Parsers.TextMate.Images.TextMateImagesAlpha{ImagesResourceNameSuffix}.png");
            internalImagesHighDpi = LoadImagesFunc.Invoke(currentAssembly, $"Veldevik.Syntax.Parsers.TextMate.Images.TextMateImagesAlphaHighDpi{ImagesResourceNameSuffix}.png");
        }

        /// <summary>
        /// Adds the snippets to collection of members that fits in specified filter.
        /// </summary>
        /// <param name="members">Reference to members collection.</param>
        /// <param name="filter">The filter for skipping or getting the needed members.</param>
        protected virtual void FillSnippets(IListMembers members, string filter)
        {
            foreach (CodeSnippet codeSnippet in GetCodeSnippets(parser!.Scheme.FileType))
            {
                string name = codeSnippet.Header.Title;
                // An empty filter accepts every snippet. Otherwise the title must equal the
                // filter, ignoring case when the repository is case-insensitive.
                if (filter == string.Empty || string.Compare(name, filter, !CaseSensitive) == 0)
                {
                    this.FillSnippet(members, name, SnippetImageIndex);
                }
            }
        }

        /// <summary>
        /// Adds the specified snippet name to the collection of members, if the member can be added.
        /// </summary>
        /// <param name="members">Reference to members collection.</param>
        /// <param name="name">The unique name of member.</param>
        /// <param name="index">The image index.</param>
        protected virtual void FillSnippet(IListMembers members, string name, int index)
        {
            // CanAddMember decides whether the name can be added, so snippet titles are filtered
            // before being added to the list.
            if (CanAddMember(members, MemberAttribute.None, name, index, false))
            {
                AddMember(members, name, index);
            }
        }

        /// <summary>
        /// Adds a new member to the list.
        /// </summary>
        /// <param name="members">Reference to list of members.</param>
        /// <param name="name">The name of the member.</param>
        /// <param name="index">The index of the image which will be used to display member.</param>
        /// <returns>Returns a member added to the list.</returns>
        protected override IListMember AddMember(IListMembers members, string name, int index)
        {
            IListMember member = members.AddListMember();
            member.Name = name;
            member.MemberType = index;
            member.ImageIndex = index;
            return member;
        }
    }
}
