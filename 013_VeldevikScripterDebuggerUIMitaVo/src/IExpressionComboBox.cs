using System.Collections.Generic;
using Veldevik.Scripter.Debugger.ExpressionEvaluation.CodeCompletion;

namespace Veldevik.Scripter.Debugger.UI.MitaVo
{
    /// <summary>
    /// The expression box of the evaluate dialog: a text box or a combo box with completion.
    /// </summary>
    public interface IExpressionComboBox
    {
        string Text { get; set; }

        bool Enabled { get; set; }

        bool CanFocus { get; }

        bool Focused { get; }

        int TextSelectionStart { get; }

        bool SetFocusIfPossible();

        void SelectAllText();

        void SelectTextRange(int start, int length);

        void SetItems(IEnumerable<Symbol> items);
    }
}
