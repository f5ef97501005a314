using System;
using System.Drawing;
using Veldevik.Syntax.CodeCompletion;

namespace Veldevik.Syntax.Parsers.XAML
{
    /// <summary>
    /// The code completion repository of <see cref="XAMLParser"/>: element, attribute, value and
    /// markup extension completion from a database of XAML types.
    /// </summary>
    public interface IXAMLRepository : ICodeCompletionRepository
    {
        /// <summary>
        /// Fills <paramref name="e"/> with the completion at <paramref name="position"/> of the line
        /// <paramref name="text"/>; <paramref name="node"/> is the element the caret is in.
        /// </summary>
        void CodeCompletion(Point position, CodeCompletionArgs e, ISyntaxNode node, string text, ref string name);

        /// <summary>Adds the types' XAML members to the database.</summary>
        void AddTypeInfoFromTypes(Type[] types);

        /// <summary>Adds the type's XAML members to the database.</summary>
        void AddTypeInfoFromType(Type type);

        /// <summary>Loads types and markup extensions from a type database file.</summary>
        void LoadTypesFromXml(string path, bool keepExisting = true);

        /// <summary>Loads types from type database XML text.</summary>
        void LoadTypesFromXmlString(string xml, bool keepExisting = true);

        /// <summary>Removes all type information.</summary>
        void ClearTypeInfos();

        /// <summary>Loads the types of an XML namespace (clr-namespace:...;assembly=...) for its prefix.</summary>
        void LoadNameSpaceTypesFromAssemby(string fullName);
    }
}
