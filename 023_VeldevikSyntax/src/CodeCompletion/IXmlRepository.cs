using System.Collections.Generic;
using System.Drawing;
using System.Xml.Schema;

namespace Veldevik.Syntax.CodeCompletion
{
    /// <summary>
    /// Element, attribute and value completion of XML from a schema.
    /// </summary>
    public interface IXmlRepository : ICodeCompletionRepository
    {
        /// <summary>Gets or sets the schema the completion follows.</summary>
        XmlSchema Schema { get; set; }

        /// <summary>Gets the templates (comment, CDATA) offered among the elements.</summary>
        IList<string> Templates { get; }

        /// <summary>Fills <paramref name="e"/> with the completion at the position in the node.</summary>
        void CodeCompletion(string text, Point position, CodeCompletionArgs e, ISyntaxNode node);
    }

    /// <summary>
    /// The completion list of <see cref="XmlRepository"/>.
    /// </summary>
    public class XmlListMembers : ListMembers
    {
    }
}
