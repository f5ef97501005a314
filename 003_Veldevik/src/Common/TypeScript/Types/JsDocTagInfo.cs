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
        /// Both properties are private, so only this class can read them.
        /// </summary>
        string Name { get; }

        IEnumerable<SymbolDisplayPart> Text { get; }
    }
}
