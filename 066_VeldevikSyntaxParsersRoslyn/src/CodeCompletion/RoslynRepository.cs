/*
 * The code completion repository of the Roslyn parsers: keeps the parser's text as a document of
 * its project in the shared solution and answers completion from it. Member and word lists come
 * from the language's CompletionService (Microsoft.CodeAnalysis.Features) where the language has
 * one (C#), else from the semantic model's symbol lookup (Visual Basic: its Features package is
 * not served at 5.12.0). Parameter info and quick info come from the semantic model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Completion;
using Microsoft.CodeAnalysis.FindSymbols;
using Microsoft.CodeAnalysis.Tags;
using Microsoft.CodeAnalysis.Text;
using Veldevik.Common;
using Veldevik.Syntax.CodeCompletion;

namespace Veldevik.Syntax.Parsers.Roslyn.CodeCompletion
{
    using SyntaxNode = Microsoft.CodeAnalysis.SyntaxNode;

    /// <summary>
    /// Base of the Roslyn code completion repositories.
    /// </summary>
    public abstract class RoslynRepository : CodeCompletionRepository
    {
        /// <summary>
        /// Completion item tags in the order of the images of the image strip (DotNetImagesAlpha).
        /// </summary>
        public static readonly string[] ImageTags =
        {
            WellKnownTags.Namespace, WellKnownTags.Class, WellKnownTags.Structure, WellKnownTags.Interface, WellKnownTags.Enum,
            WellKnownTags.Delegate, WellKnownTags.Module, WellKnownTags.Method, WellKnownTags.ExtensionMethod, WellKnownTags.Property,
            WellKnownTags.Field, WellKnownTags.Event, WellKnownTags.Constant, WellKnownTags.EnumMember, WellKnownTags.Local,
            WellKnownTags.Parameter, WellKnownTags.TypeParameter, WellKnownTags.Keyword, WellKnownTags.Snippet,
        };

        private static int documentCount;
        private IDisposable internalImages;
        private IDisposable internalImagesHighDpi;
        private DocumentId documentId;
        private bool generatedDocument;

        protected RoslynRepository(RoslynParser parser, IRoslynSolution solution, bool caseSensitive)
            : base(caseSensitive, parser?.SyntaxTree)
        {
            Parser = parser;
            Solution = solution;
            LoadImages();
        }

        public RoslynParser Parser { get; }

        public IRoslynSolution Solution { get; }

        /// <summary>Gets or sets the project the parser's document belongs to; empty for the root project.</summary>
        public string ProjectName { get; set; }

        public ProjectId ProjectId => (string.IsNullOrEmpty(ProjectName) ? null : Solution.GetProject(ProjectName)?.Id) ?? Solution.ProjectId;

        /// <summary>Gets the document holding the parser's text.</summary>
        public Document Document => documentId == null ? null : Solution.Workspace.CurrentSolution.GetDocument(documentId);

        public override IDisposable Images => internalImages;

        public override IDisposable ImagesHighDpi => internalImagesHighDpi;

        /// <summary>
        /// Puts the text into the document of the file (a document of its own when the parser has no file name).
        /// </summary>
        public Document SetText(string fileName, string text)
        {
            var document = Document;
            if (document != null && document.Project.Id == ProjectId && (string.IsNullOrEmpty(fileName) || document.FilePath == fileName))
                return Solution.UpdateDocument(document.Id, SourceText.From(text));
            if (document != null && generatedDocument)
                Solution.RemoveDocument(document.Id);
            generatedDocument = string.IsNullOrEmpty(fileName);
            if (generatedDocument)
                fileName = "Document" + System.Threading.Interlocked.Increment(ref documentCount) + (Solution.Language == LanguageNames.CSharp ? ".cs" : ".vb");
            document = Solution.RegisterCode(fileName, text, ProjectId);
            documentId = document.Id;
            return document;
        }

        public bool RegisterAssembly(string reference) => Solution.RegisterAssembly(reference, ProjectId);

        public void AddImageReference(byte[] image) => Solution.AddImageReference(image, ProjectId);

        public void AddFileReference(string fileName) => Solution.RegisterAssembly(fileName, ProjectId);

        public void UnregisterAssembly(string reference) => Solution.UnregisterAssemblies(new[] { reference }, ProjectId);

        public void RegisterAssemblies(string[] references) => Solution.RegisterAssemblies(references, ProjectId);

        public void UnregisterAssemblies(string[] references) => Solution.UnregisterAssemblies(references, ProjectId);

        public void RegisterNamespaces(string[] namespaces, string rootNamespace) => Solution.RegisterNamespaces(namespaces, ProjectId, rootNamespace);

        public void RegisterDefaultAssemblies(TechnologyEnvironment technology, bool keepExisting) => Solution.WithDefaultAssemblies(technology, keepExisting, ProjectId, null);

        public void AddDocument(string fileName, string text) => Solution.RegisterCode(fileName, text, ProjectId);

        public void RemoveDocument(string fileName)
        {
            var document = Solution.FindDocument(fileName, ProjectId);
            if (document != null)
                Solution.RemoveDocument(document.Id);
        }

        /// <summary>
        /// Determines whether a divider line goes above the node (type and member declarations).
        /// </summary>
        public abstract bool IsContentDivider(SyntaxNode node, out TextSpan span);

        /// <summary>
        /// Determines whether the node folds (namespaces, types, members).
        /// </summary>
        public abstract bool IsOutlineNode(SyntaxNode node, out TextSpan span);

        /// <summary>
        /// Lists the members of what stands before the '.' at <paramref name="position"/>
        /// (<paramref name="memberAccess"/>), or the names in scope; span is the text the list replaces.
        /// </summary>
        public virtual IListMembers GetListMembers(int position, bool memberAccess, out TextSpan span)
        {
            var document = Document;
            var result = new ListMembers { Images = ScaledImages };
            var service = CompletionService.GetService(document);
            if (service != null)
            {
                var list = service.GetCompletionsAsync(document, position).GetAwaiter().GetResult();
                span = list.Span;
                foreach (var item in list.ItemsList)
                {
                    AddMember(result, new RoslynListMember(document, item.Tags.Contains(WellKnownTags.Keyword) ? null : item)
                    {
                        Name = item.DisplayText,
                        DisplayText = item.DisplayTextPrefix + item.DisplayText + item.DisplayTextSuffix,
                        InsertText = item.DisplayText,
                        ImageIndex = GetImageIndex(item.Tags),
                    });
                }

                return result;
            }

            var model = document.GetSemanticModelAsync().GetAwaiter().GetResult();
            span = GetWordSpan(model.SyntaxTree.GetRoot(), position);
            var container = GetMemberContainer(model, position, out bool isStatic);
            if (memberAccess && container == null)
                return result;
            var symbols = container == null ? model.LookupSymbols(position)
                : model.LookupSymbols(position, container, includeReducedExtensionMethods: !isStatic)
                    .Where(x => x.IsStatic == isStatic || x is ITypeSymbol || (x as IMethodSymbol)?.MethodKind == MethodKind.ReducedExtension);
            foreach (var group in symbols.Where(x => x.CanBeReferencedByName && (x as IMethodSymbol)?.MethodKind != MethodKind.Constructor)
                .GroupBy(x => x.Name, CaseSensitive ? StringComparer.Ordinal : StringComparer.OrdinalIgnoreCase))
            {
                var symbol = group.First();
                AddMember(result, new RoslynListMember(document, symbol)
                {
                    Name = symbol.Name,
                    InsertText = symbol.Name,
                    ImageIndex = GetImageIndex(symbol),
                    IsStatic = symbol.IsStatic,
                });
            }

            return result;
        }

        /// <summary>
        /// Gives the overloads of the method whose argument list holds <paramref name="position"/>,
        /// with the index of the argument the position is in; null when there is none.
        /// </summary>
        public virtual IParameterInfo GetParameterInfo(int position, SignatureHelpTriggerInfo trigger, out TextSpan span)
        {
            span = new TextSpan(position, 0);
            // A typed character asks only when it opens or moves through an argument list.
            if (trigger.TriggerReason == SignatureHelpTriggerReason.TypeCharCommand && trigger.TriggerCharacter != '(' && trigger.TriggerCharacter != ',')
                return null;
            var model = Document.GetSemanticModelAsync().GetAwaiter().GetResult();
            if (!FindArguments(model, position, out IList<IMethodSymbol> methods, out int argumentIndex, out span) || methods.Count == 0)
                return null;
            var result = new ParameterInfo { CurrentParamIndex = argumentIndex, Images = ScaledImages };
            foreach (var method in methods)
            {
                var member = (ListMember)result.AddListMember();
                member.Name = method.MethodKind == MethodKind.Constructor ? method.ContainingType.Name : method.Name;
                member.DataType = method.ReturnsVoid ? string.Empty : method.ReturnType.ToDisplayString(SymbolDisplayFormat.MinimallyQualifiedFormat);
                member.Description = method.ToDisplayString(SymbolDisplayFormat.MinimallyQualifiedFormat);
                member.ImageIndex = GetImageIndex(method);
                member.CurrentParamIndex = argumentIndex;
                member.Obj = method;
                var parameters = new ParameterMembers();
                foreach (var parameter in method.Parameters)
                {
                    var item = parameters.AddParameterMember();
                    item.Name = parameter.Name;
                    item.DataType = parameter.Type.ToDisplayString(SymbolDisplayFormat.MinimallyQualifiedFormat);
                    item.Qualifier = parameter.RefKind != RefKind.None ? parameter.RefKind.ToString().ToLowerInvariant() : parameter.IsParams ? "params" : string.Empty;
                }

                member.Parameters = parameters;
            }

            // The first overload that takes as many arguments as are typed is shown first.
            int index = methods.ToList().FindIndex(x => x.Parameters.Length > argumentIndex || (x.Parameters.Length > 0 && x.Parameters.Last().IsParams));
            result.SelIndex = Math.Max(index, 0);
            return result;
        }

        /// <summary>
        /// Describes the symbol at the position; null when there is none.
        /// </summary>
        public virtual IQuickInfo GetQuickInfo(int position, out TextSpan span)
        {
            var document = Document;
            span = GetWordSpan(document.GetSyntaxRootAsync().GetAwaiter().GetResult(), position);
            var symbol = SymbolFinder.FindSymbolAtPositionAsync(document, position).GetAwaiter().GetResult();
            if (symbol == null)
                return null;
            var result = new QuickInfo(GetImageIndex(symbol))
            {
                Text = symbol.ToDisplayString(SymbolDisplayFormat.MinimallyQualifiedFormat),
                Symbol = symbol.Name,
                Images = ScaledImages,
            };
            result.AddListMember().Name = result.Text;
            return result;
        }

        /// <summary>
        /// Finds the methods called by the argument list holding the position, and the argument the position is in.
        /// </summary>
        protected abstract bool FindArguments(SemanticModel model, int position, out IList<IMethodSymbol> methods, out int argumentIndex, out TextSpan span);

        /// <summary>
        /// Gives what the members are listed of when a '.' precedes the position (and the word typed
        /// after it): a namespace or type named there (static) or the type of an expression; null otherwise.
        /// </summary>
        protected virtual INamespaceOrTypeSymbol GetMemberContainer(SemanticModel model, int position, out bool isStatic)
        {
            isStatic = false;
            return null;
        }

        protected override void LoadImages()
        {
            if (LoadImagesFunc == null)
                return;
            var assembly = typeof(RoslynRepository).Assembly;
            internalImages = LoadImagesFunc(assembly, "Veldevik.Syntax.Parsers.Roslyn.Images.DotNetImagesAlpha" + ImagesResourceNameSuffix + ".png");
            internalImagesHighDpi = LoadImagesFunc(assembly, "Veldevik.Syntax.Parsers.Roslyn.Images.DotNetImagesAlphaHighDpi" + ImagesResourceNameSuffix + ".png");
        }

        protected static int GetImageIndex(IEnumerable<string> tags)
        {
            foreach (var tag in tags)
            {
                int index = Array.IndexOf(ImageTags, tag);
                if (index >= 0)
                    return index;
            }

            return -1;
        }

        protected static int GetImageIndex(ISymbol symbol)
        {
            switch (symbol)
            {
                case INamespaceSymbol _: return Array.IndexOf(ImageTags, WellKnownTags.Namespace);
                case INamedTypeSymbol type:
                    switch (type.TypeKind)
                    {
                        case TypeKind.Struct: return Array.IndexOf(ImageTags, WellKnownTags.Structure);
                        case TypeKind.Interface: return Array.IndexOf(ImageTags, WellKnownTags.Interface);
                        case TypeKind.Enum: return Array.IndexOf(ImageTags, WellKnownTags.Enum);
                        case TypeKind.Delegate: return Array.IndexOf(ImageTags, WellKnownTags.Delegate);
                        case TypeKind.Module: return Array.IndexOf(ImageTags, WellKnownTags.Module);
                        default: return Array.IndexOf(ImageTags, WellKnownTags.Class);
                    }

                case IMethodSymbol method: return Array.IndexOf(ImageTags, method.IsExtensionMethod ? WellKnownTags.ExtensionMethod : WellKnownTags.Method);
                case IPropertySymbol _: return Array.IndexOf(ImageTags, WellKnownTags.Property);
                case IFieldSymbol field: return Array.IndexOf(ImageTags, field.ContainingType?.TypeKind == TypeKind.Enum ? WellKnownTags.EnumMember : field.IsConst ? WellKnownTags.Constant : WellKnownTags.Field);
                case IEventSymbol _: return Array.IndexOf(ImageTags, WellKnownTags.Event);
                case ILocalSymbol _: return Array.IndexOf(ImageTags, WellKnownTags.Local);
                case IParameterSymbol _: return Array.IndexOf(ImageTags, WellKnownTags.Parameter);
                case ITypeParameterSymbol _: return Array.IndexOf(ImageTags, WellKnownTags.TypeParameter);
                default: return -1;
            }
        }

        // The span of the word that ends at the position (the part of a name typed so far).
        private static TextSpan GetWordSpan(SyntaxNode root, int position)
        {
            var token = root.FindToken(Math.Max(0, position - 1));
            char last = token.Text.LastOrDefault();
            return token.Span.End == position && token.Span.Length > 0 && (char.IsLetterOrDigit(last) || last == '_')
                ? TextSpan.FromBounds(token.SpanStart, position) : new TextSpan(position, 0);
        }

        /// <summary>
        /// A completion item whose description is asked of Roslyn when it is shown.
        /// </summary>
        private class RoslynListMember : ListMember
        {
            private readonly Document document;
            private bool described;

            public RoslynListMember(Document document, object item)
            {
                this.document = document;
                Obj = item;
            }

            public override string Description
            {
                get
                {
                    if (!described)
                    {
                        described = true;
                        if (Obj is CompletionItem item)
                            base.Description = CompletionService.GetService(document)?.GetDescriptionAsync(document, item).GetAwaiter().GetResult()?.Text;
                        else if (Obj is ISymbol symbol)
                            base.Description = symbol.ToDisplayString(SymbolDisplayFormat.MinimallyQualifiedFormat);
                    }

                    return base.Description;
                }

                set
                {
                    described = true;
                    base.Description = value;
                }
            }
        }
    }
}
