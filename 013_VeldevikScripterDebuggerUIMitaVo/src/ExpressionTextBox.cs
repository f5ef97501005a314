using System.Collections.Generic;

using MitaVo;
using MitaVo.Extensions;

using CS = Veldevik.Scripter.Debugger.ExpressionEvaluation.CodeCompletion.Symbol;

namespace Veldevik.Scripter.Debugger.UI.MitaVo
{
    /// <summary>
    /// It's a child for <see cref="TextBox"/>, which provides additional features for debugger
    /// expression input scenarios.
    /// </summary>
    internal class ExpressionTextBox : TextBox, IExpressionComboBox
    {
        /// <summary>
        /// Explicit implementation keeps these members off the public TextBox surface.
        /// </summary>
        int IExpressionComboBox.TextSelectionStart => SelectionStart;

        void IExpressionComboBox.SelectAllText()
        {
            SelectAll();
        }

        /// <summary>
        /// Converts the (start, length) pair to (start, end), for example (2, 3) becomes (2, 5).
        /// </summary>
        void IExpressionComboBox.SelectTextRange(int start, int length)
        {
            SetSelection(start, start + length);
        }

        /// <summary>
        /// A plain text box offers no suggestion list, so completion items are ignored.
        /// </summary>
        void IExpressionComboBox.SetItems(IEnumerable<CS> items)
        {

        }
    }
}
