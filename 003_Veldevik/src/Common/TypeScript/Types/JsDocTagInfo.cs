using System.Collections.Generic;

namespace Veldevik.Common.TypeScript.Types
{
    /// <summary>
    /// One JSDoc tag with its name and display parts.
    /// </summary>
    public class JsDocTagInfo
    {
        public JsDocTagInfo(string name, IEnumerable<SymbolDisplayPart> text)
        {
            Name = name;
            Text = text;
        }

        /// <summary>
        /// The tag's name without the @, for example "param"; Text is null for a tag without text.
        /// </summary>
        public string Name { get; }

        public IEnumerable<SymbolDisplayPart> Text { get; }
    }
}
