/*
 * Serves as the parameter-tip counterpart of the Python member list. Its entries are
 * PythonListMember objects owned by it, so their signatures bold the current argument, and column
 * 1 is always blank.
 */
using Veldevik.Common;
using Veldevik.Syntax.CodeCompletion;
using Veldevik.Syntax.Parsers.Python.CodeCompletion;

namespace Veldevik.Syntax.Parsers.Python.CodeCompletion
{
    /// <summary>
    /// Represents parameter info members.
    /// </summary>
    public class PythonParameterInfo : ParameterInfo
    {
        /// <summary>
        /// Creates a list member.
        /// </summary>
        /// <returns>The created list member.</returns>
        public override IListMember CreateListMember()
        {
            // The owner link gives each member this tip's formatting setting when building its
            // description.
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
            // Blank for every row regardless of index; all other columns fall through to the base.
            if (column == 1) // member type column
                return string.Empty;
            return base.GetColumnText(index, column);
        }
    }
}
