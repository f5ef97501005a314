using System;
using System.Drawing;
using Veldevik.Scripter.Debugger.ExpressionEvaluation;
using Veldevik.Scripter.Debugger.UI.DataTips.Painting;

namespace Veldevik.Scripter.Debugger.UI.DataTips
{
    /// <summary>
    /// What a shown data tip lets its owner do.
    /// </summary>
    public interface IDataTip
    {
        event EventHandler<AddToWatchClickEventArgs> AddWatchRequested;

        DataTipState State { get; }

        DataTipShowParameters Parameters { get; }

        /// <summary>
        /// The tip's bounds on the screen.
        /// </summary>
        Rectangle ScreenBounds { get; }

        bool HasExpandedItem { get; }

        void Close();
    }

    /// <summary>
    /// What the parts of a data tip (list, scroll buttons, menu) ask of their popup.
    /// </summary>
    internal interface IDataTipInternal : IDataTip
    {
        DataTipPainter Painter { get; }

        void ExpandItem(EvaluationResult item, Rectangle itemScreenBounds);

        void CollapseExpandedItem();

        bool IsItemExpanded(EvaluationResult item);

        bool IsItemExpanding(EvaluationResult item);

        /// <summary>
        /// True for up.
        /// </summary>
        bool CanScroll(bool up);

        void Scroll(bool up);

        bool IsContextMenuOpenInAnyParentOrChildPopup();
    }

    public enum DataTipState
    {
        /// <summary>
        /// The expression is being evaluated; the tip is not shown yet.
        /// </summary>
        Evaluating,

        Visible,

        Hidden,

        /// <summary>
        /// The tip stays on screen until closed by its owner.
        /// </summary>
        Pinned,
    }

    public enum DataTipEvaluationMode
    {
        /// <summary>
        /// One row: the value of the expression.
        /// </summary>
        Value,

        /// <summary>
        /// A row for each child of the expression's value.
        /// </summary>
        Children,

        /// <summary>
        /// Rows labelled with their expressions.
        /// </summary>
        Parameters,
    }
}
