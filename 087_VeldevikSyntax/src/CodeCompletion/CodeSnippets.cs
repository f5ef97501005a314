using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Veldevik.Syntax.CodeCompletion
{
    /// <summary>
    /// The header of a code snippet: its title, shortcut and description.
    /// </summary>
    public class CodeSnippetHeader
    {
        public string Title { get; set; } = string.Empty;

        public string Shortcut { get; set; } = string.Empty;

        public string Description { get; set; } = string.Empty;

        public string Author { get; set; } = string.Empty;
    }

    /// <summary>
    /// The code of a snippet: literals stand between two <see cref="Delimiter"/>s, e.g. $name$.
    /// </summary>
    public class CodeSnippetCode
    {
        public string Code { get; set; } = string.Empty;

        public string Delimiter { get; set; } = "$";

        public string Language { get; set; } = string.Empty;
    }

    /// <summary>
    /// A replaceable literal of a snippet: its id and default text.
    /// </summary>
    public class CodeSnippetLiteral
    {
        public string ID { get; set; } = string.Empty;

        public string Default { get; set; } = string.Empty;

        public string ToolTip { get; set; } = string.Empty;

        public bool Editable { get; set; } = true;
    }

    /// <summary>
    /// The literals a snippet declares.
    /// </summary>
    public interface ICodeSnippetDeclaration
    {
        IList<CodeSnippetLiteral> Literals { get; }
    }

    /// <summary>
    /// The literals a snippet declares.
    /// </summary>
    public class CodeSnippetDeclaration : ICodeSnippetDeclaration
    {
        public IList<CodeSnippetLiteral> Literals { get; } = new List<CodeSnippetLiteral>();
    }

    /// <summary>
    /// The declarations of a snippet.
    /// </summary>
    public class CodeSnippetDeclarations : List<ICodeSnippetDeclaration>
    {
        public ICodeSnippetDeclaration AddDeclaration()
        {
            var declaration = new CodeSnippetDeclaration();
            Add(declaration);
            return declaration;
        }
    }

    /// <summary>
    /// A code snippet; as a completion item it is named by its title.
    /// </summary>
    public class CodeSnippet : ListMember
    {
        public CodeSnippetHeader Header { get; } = new CodeSnippetHeader();

        public CodeSnippetCode Code { get; } = new CodeSnippetCode();

        public CodeSnippetDeclarations Declarations { get; } = new CodeSnippetDeclarations();

        public override string Name
        {
            get
            {
                return Header.Title;
            }

            set
            {
                Header.Title = value;
            }
        }

        public override string Description
        {
            get
            {
                return Header.Description;
            }

            set
            {
                Header.Description = value;
            }
        }

        /// <summary>
        /// Gives the code with each literal replaced by its default text.
        /// </summary>
        public string GetExpandedCode()
        {
            string code = Code.Code;
            foreach (var declaration in Declarations)
            {
                foreach (var literal in declaration.Literals)
                    code = code.Replace(Code.Delimiter + literal.ID + Code.Delimiter, literal.Default);
            }

            return code;
        }

        public override string GetTemplate(bool compact)
        {
            return GetExpandedCode();
        }
    }

    /// <summary>
    /// A list of code snippets.
    /// </summary>
    public interface ICodeSnippetsProvider : IListMembers
    {
        /// <summary>Whether inserted lines take the indentation of the line they are inserted in.</summary>
        bool UseIndent { get; set; }

        CodeSnippet FindByShortcut(string shortcut);

        /// <summary>
        /// Adds the snippets of a Visual Studio snippet file (CodeSnippets/CodeSnippet with
        /// Header Title/Shortcut/Description and Snippet Declarations/Literal and Code).
        /// </summary>
        void LoadStream(TextReader reader);
    }

    /// <summary>
    /// A list of code snippets.
    /// </summary>
    public class CodeSnippets : ListMembers, ICodeSnippetsProvider
    {
        public bool UseIndent { get; set; }

        public CodeSnippet FindByShortcut(string shortcut)
        {
            foreach (var member in this)
            {
                if (member is CodeSnippet snippet && snippet.Header.Shortcut == shortcut)
                    return snippet;
            }

            return null;
        }

        public override IListMember CreateListMember()
        {
            return new CodeSnippet { Owner = this };
        }

        public void LoadStream(TextReader reader)
        {
            var doc = new XmlDocument();
            doc.Load(reader);
            foreach (XmlElement element in doc.GetElementsByTagName("*"))
            {
                if (element.LocalName != "CodeSnippet")
                    continue;
                var snippet = (CodeSnippet)CreateListMember();
                XmlElement header = Child(element, "Header");
                snippet.Header.Title = Text(header, "Title");
                snippet.Header.Shortcut = Text(header, "Shortcut");
                snippet.Header.Description = Text(header, "Description");
                snippet.Header.Author = Text(header, "Author");
                XmlElement body = Child(element, "Snippet");
                XmlElement code = Child(body, "Code");
                if (code != null)
                {
                    snippet.Code.Code = code.InnerText;
                    snippet.Code.Language = code.GetAttribute("Language");
                    if (code.HasAttribute("Delimiter"))
                        snippet.Code.Delimiter = code.GetAttribute("Delimiter");
                }

                XmlElement declarations = Child(body, "Declarations");
                if (declarations != null)
                {
                    ICodeSnippetDeclaration declaration = snippet.Declarations.AddDeclaration();
                    foreach (XmlNode node in declarations.ChildNodes)
                    {
                        if (node is XmlElement literal && (literal.LocalName == "Literal" || literal.LocalName == "Object"))
                        {
                            declaration.Literals.Add(new CodeSnippetLiteral
                            {
                                ID = Text(literal, "ID"),
                                Default = Text(literal, "Default"),
                                ToolTip = Text(literal, "ToolTip"),
                                Editable = literal.GetAttribute("Editable") != "false",
                            });
                        }
                    }
                }

                Add(snippet);
            }
        }

        private static XmlElement Child(XmlElement parent, string name)
        {
            if (parent == null)
                return null;
            foreach (XmlNode node in parent.ChildNodes)
            {
                if (node is XmlElement element && element.LocalName == name)
                    return element;
            }

            return null;
        }

        private static string Text(XmlElement parent, string name)
        {
            return Child(parent, name)?.InnerText.Trim() ?? string.Empty;
        }
    }
}
