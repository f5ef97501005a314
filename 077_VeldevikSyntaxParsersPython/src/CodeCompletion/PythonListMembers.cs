/*
 * Adapts the generic member list to Python. Every entry it creates is a PythonListMember owned by
 * this list, so entries follow its HTML setting, and the member-type column is always shown blank.
 */
using Veldevik.Common;
using Veldevik.Syntax.CodeCompletion;
using Veldevik.Syntax.Parsers.Python.CodeCompletion;

namespace Veldevik.Syntax.Parsers.Python.CodeCompletion
{
    /// <summary>
    /// Represents a list of members.
    /// </summary>
    public class PythonListMembers : ListMembers
    {
        /// <summary>
        /// Creates a list member.
        /// </summary>
        /// <returns>The created list member.</returns>
        public override IListMember CreateListMember()
        {
            // Passing this list as owner lets the member's Description read its UseHtmlFormatting
            // flag.
            return new PythonListMember(this);
        }

        /// <summary>
        /// Gets the text of the column.
        /// </summary>
        /// <param name="index">The index of a member.</param>
        /// <param name="column">The index of a column.</param>
        /// <returns>The text of the column.</returns>
        public override string GetColumnText(int index, int column)
        {
            // Column 1 is empty for every row whatever the index; other columns come from the
            // base.
            if (column == 1) // member type column
                return string.Empty;
            return base.GetColumnText(index, column);
        }
    }
}
