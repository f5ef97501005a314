using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Veldevik.Scripter.Debugger.ExpressionEvaluation.CodeCompletion;

namespace Veldevik.Scripter.Debugger.UI.Evaluation.CodeCompletion
{
    public enum ChangePopupSelectionCommand
    {
        Up,
        Down,
        PageUp,
        PageDown,
    }

    /// <summary>
    /// The list of completions shown under an expression box.
    /// </summary>
    public interface ICodeCompletionPopup
    {
        bool Visible { get; }

        void SetItems(IEnumerable<Symbol> items);

        IEnumerable<string> GetItems();

        /// <summary>
        /// Null when nothing is selected.
        /// </summary>
        string GetSelectedItem();

        void ChangeSelection(ChangePopupSelectionCommand command);

        /// <summary>
        /// Shows the list at the position (client coordinates of the owner control).
        /// </summary>
        void Show(Control ownerControl, Point position);

        void Close();
    }

    /// <summary>
    /// The parameter info shown under an expression box.
    /// </summary>
    public interface IParameterInfoToolTip
    {
        bool Visible { get; }

        Size GetPreferredSize();

        /// <summary>
        /// Shows the tip at the position (client coordinates of the configuration's owner control).
        /// </summary>
        void ShowPopup(ParameterInfoSymbol data, Point position);

        void Close();
    }

    /// <summary>
    /// Icons for the completion list: GetImageListIndexFunc maps a symbol kind to an index in
    /// ImageList.
    /// </summary>
    public class CodeCompletionPopupConfiguration
    {
        public CodeCompletionPopupConfiguration(ImageList imageList, Func<SymbolKind, int> getImageListIndexFunc)
        {
            ImageList = imageList;
            GetImageListIndexFunc = getImageListIndexFunc;
        }

        public ImageList ImageList { get; }

        public Func<SymbolKind, int> GetImageListIndexFunc { get; }
    }

    public class ParameterInfoToolTipConfiguration
    {
        public ParameterInfoToolTipConfiguration(Control ownerControl, Action<int> changeCurrentSymbolAction)
        {
            OwnerControl = ownerControl;
            ChangeCurrentSymbolAction = changeCurrentSymbolAction;
        }

        /// <summary>
        /// The control the tip's position is relative to.
        /// </summary>
        public Control OwnerControl { get; }

        /// <summary>
        /// Moves to another overload (-1, +1).
        /// </summary>
        public Action<int> ChangeCurrentSymbolAction { get; }
    }
}
