using System;
using System.Collections.Generic;
using System.Reflection;
using Veldevik.Common;

namespace Veldevik.Syntax.CodeCompletion
{
    /// <summary>
    /// Where a parser's completion items come from.
    /// </summary>
    public interface ICodeCompletionRepository : IDisposable
    {
        bool CaseSensitive { get; set; }

        ISyntaxTree SyntaxTree { get; set; }

        IDisposable Images { get; }

        IDisposable ImagesHighDpi { get; }

        /// <summary>The image strip for the current display scaling.</summary>
        object ScaledImages { get; }

        ICodeSnippetsProvider GetCodeSnippets(string language);

        bool IsStructureGuideNode(ISyntaxNode node, out IRange range);
    }

    /// <summary>
    /// The base of the parsers' completion repositories: images, snippets and adding members to lists.
    /// </summary>
    public class CodeCompletionRepository : ICodeCompletionRepository
    {
        private bool disposed;
        private IListMembers indexedList;
        private HashSet<string> indexedNames;
        private int indexedCount;

        public CodeCompletionRepository(bool caseSensitive, ISyntaxTree syntaxTree)
        {
            CaseSensitive = caseSensitive;
            SyntaxTree = syntaxTree;
        }

        ~CodeCompletionRepository()
        {
            Dispose(false);
        }

        /// <summary>
        /// Loads an image strip from an embedded resource (assembly, manifest name); set by the
        /// editor that shows the images. Without it repositories load no images.
        /// </summary>
        public static Func<Assembly, string, IDisposable> LoadImagesFunc { get; set; }

        /// <summary>
        /// Suffix of the image strip resource names (e.g. a theme's).
        /// </summary>
        public static string ImagesResourceNameSuffix { get; set; } = string.Empty;

        /// <summary>
        /// Whether the high-DPI strip is used for <see cref="ScaledImages"/>.
        /// </summary>
        public static bool UseHighDpiImages { get; set; }

        public bool CaseSensitive { get; set; }

        public ISyntaxTree SyntaxTree { get; set; }

        public virtual IDisposable Images => null;

        public virtual IDisposable ImagesHighDpi => null;

        public virtual object ScaledImages => UseHighDpiImages && ImagesHighDpi != null ? ImagesHighDpi : Images;

        public virtual ICodeSnippetsProvider GetCodeSnippets(string language)
        {
            return null;
        }

        public virtual bool IsStructureGuideNode(ISyntaxNode node, out IRange range)
        {
            range = null;
            return false;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            disposed = true;
        }

        protected virtual void LoadImages()
        {
        }

        /// <summary>
        /// Whether a member of this name may go into the list: the name must not be empty and,
        /// when <paramref name="unique"/>, not in the list already (compared with the
        /// repository's case sensitivity).
        /// </summary>
        protected virtual bool CanAddMember(IListMembers members, MemberAttribute attributes, string name, int index, bool unique)
        {
            if (string.IsNullOrEmpty(name))
                return false;
            return !unique || !IndexOf(members).Contains(name);
        }

        protected virtual IListMember AddMember(IListMembers members, string name, int index)
        {
            IListMember member = members.AddListMember();
            member.Name = name;
            member.ImageIndex = index;
            if (members == indexedList)
            {
                indexedNames.Add(name);
                indexedCount++;
            }

            return member;
        }

        /// <summary>
        /// Adds a member made by the caller to the list.
        /// </summary>
        protected virtual void AddMember(IListMembers members, IListMember member)
        {
            members.Add(member);
            if (members == indexedList)
            {
                if (member.Name != null)
                    indexedNames.Add(member.Name);
                indexedCount++;
            }
        }

        /// <summary>
        /// Forgets the names of the list last filled; call before filling a new list.
        /// </summary>
        protected void ClearListMembers()
        {
            indexedList = null;
            indexedNames = null;
        }

        /// <summary>
        /// Gives the names of the list being filled, indexing them when another list was filled before.
        /// </summary>
        private HashSet<string> IndexOf(IListMembers members)
        {
            if (members != indexedList || indexedNames == null || members.Count != indexedCount)
            {
                indexedList = members;
                indexedNames = new HashSet<string>(CaseSensitive ? StringComparer.Ordinal : StringComparer.OrdinalIgnoreCase);
                foreach (IListMember member in members)
                {
                    if (member.Name != null)
                        indexedNames.Add(member.Name);
                }

                indexedCount = members.Count;
            }

            return indexedNames;
        }
    }
}
