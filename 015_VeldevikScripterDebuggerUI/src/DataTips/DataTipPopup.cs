/*
 * Evaluates a debugger expression asynchronously as soon as it is constructed, fills its content
 * control with the results and shows itself over the owner edit control only once evaluation
 * finishes without cancellation. Expanding an item opens another popup of this type in Children
 * mode whose OwnerDataTip points back here, so nested popups form a chain in which each popup
 * holds at most one expanded child. A global input listener, registered when the popup is shown,
 * closes it on key presses and on clicks, wheel turns or mouse moves outside the chain. Closing
 * cascades down to the expanded child and tells the owner to drop its reference.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Veldevik.Common;
using Veldevik.Scripter.Debugger.ExpressionEvaluation;
using Veldevik.Scripter.Debugger.UI.DataTips.Painting;
using Veldevik.Scripter.Debugger.UI.Evaluation.CodeCompletion;

namespace Veldevik.Scripter.Debugger.UI.DataTips
{
    [DesignerCategory("Code")]
    internal class DataTipPopup : Popup, IDataTipInternal
    {
        /// <summary>
        /// With more rows than this, the popup height is capped to this many rows plus both scroll
        /// buttons, which makes the content control show those buttons.
        /// </summary>
        private const int MaxVisibleItemsCount = 15;
        /// <summary>
        /// Margin around the popup chain, scaled to the display, within which mouse movement keeps
        /// the popup open; clicks and wheel turns use no margin.
        /// </summary>
        private const int CloseOnMouseLeaveRegionPadding = 30;

        /// <summary>
        /// Shared by the evaluation calls and IDataTip.Close; once it is cancelled, Evaluate never
        /// shows the popup.
        /// </summary>
        private readonly CancellationTokenSource evaluationCancellationTokenSource = new CancellationTokenSource();

        /// <summary>
        /// False while results are awaited and true afterwards, even when evaluation was cancelled,
        /// so State leaves Evaluating in both cases.
        /// </summary>
        private bool evaluated;
        private MouseHookListener hookListener;
        /// <summary>
        /// The one child popup opened for an expanded item; it is cleared by CollapseExpandedItem
        /// or when the child reports its own closing.
        /// </summary>
        private DataTipPopup expandedItemPopup;
        private ContextMenuStrip contextMenu;

        /// <summary>
        /// Evaluation starts here, but the popup is not shown yet; Evaluate shows it once results
        /// arrive. AutoClose is off, so closing is left to the input listener and explicit Close
        /// calls.
        /// </summary>
        public DataTipPopup(DataTipShowParameters parameters)
            : base(new DataTipPopupContentControl())
        {
            this.InitContextMenu();

            // Must be set before the content's list box and scroll buttons are first created,
            // because they receive the current DataTip in their constructors.
            this.Content.DataTip = this;
            this.Parameters = parameters;

            this.Size = new System.Drawing.Size(100, 100);

            this.ShowingAnimation = PopupAnimations.None;
            this.HidingAnimation = PopupAnimations.None;
            this.FocusOnOpen = false;
            this.AutoClose = false;

            this.Evaluate();
        }

        public event EventHandler<AddToWatchClickEventArgs> AddWatchRequested;

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public DataTipShowParameters Parameters { get; private set; }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool ContextMenuOpened { get; set; }

        /// <summary>
        /// Evaluating takes precedence over visibility, so a popup still awaiting results reports
        /// Evaluating even though it is not visible.
        /// </summary>
        public DataTipState State
        {
            get
            {
                if (!this.evaluated)
                    return DataTipState.Evaluating;

                if (!this.Visible)
                    return DataTipState.Hidden;

                return DataTipState.Visible;
            }
        }

        public bool HasExpandedItem => this.expandedItemPopup != null && this.expandedItemPopup.State == DataTipState.Visible;

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        internal IEnumerable<EvaluationResult> Results { get; private set; }

        public DataTipPainter Painter => this.Parameters.CustomPainter ?? DataTip.DefaultPainter;

        private DataTipPopupContentControl Content => (DataTipPopupContentControl)base.Content;

        public Rectangle ScreenBounds => this.Bounds;

        public virtual void RequestAddWatch(string expression)
        {
            var e = new AddToWatchClickEventArgs();
            e.Expression = expression;
            AddWatchRequested?.Invoke(this, e);
        }

        /// <summary>
        /// Closes any previously expanded child first. It then opens a Children-mode popup for the
        /// item at the item's bottom-left corner, converted from screen coordinates to the edit
        /// control's client coordinates, with this popup as owner and the same custom painter.
        /// </summary>
        void IDataTipInternal.ExpandItem(EvaluationResult item, Rectangle itemScreenBounds)
        {
            if (this.expandedItemPopup != null)
                ((IDataTipInternal)this).CollapseExpandedItem();

            this.expandedItemPopup = (DataTipPopup)DataTip.Show(new DataTipShowParameters(
                this.Parameters.OwnerEditControl,
                this.Parameters.Debugger,
                item.Expression,
                this.Parameters.OwnerEditControl.PointToClient(new Point(itemScreenBounds.Left, itemScreenBounds.Bottom)),
                DataTipEvaluationMode.Children,
                this,
                this.Parameters.CustomPainter));
        }

        bool IDataTipInternal.IsItemExpanded(EvaluationResult item)
        {
            if (this.expandedItemPopup == null)
                return false;

            // Items are matched by expression text; IsItemExpanded and IsItemExpanding differ only
            // in the child State they accept.
            return this.expandedItemPopup.Parameters.Expression == item.Expression &&
                   this.expandedItemPopup.State == DataTipState.Visible;
        }

        bool IDataTipInternal.IsItemExpanding(EvaluationResult item)
        {
            if (this.expandedItemPopup == null)
                return false;

            return this.expandedItemPopup.Parameters.Expression == item.Expression &&
                   this.expandedItemPopup.State == DataTipState.Evaluating;
        }

        /// <summary>
        /// Expects an expanded child to exist, and callers in this class check for null first.
        /// Closing the child also runs its OnClosed, which calls back OnExpandedItemPopupClosed
        /// here.
        /// </summary>
        void IDataTipInternal.CollapseExpandedItem()
        {
            ((IDataTip)this.expandedItemPopup).Close();
            this.expandedItemPopup = null;
            this.Refresh(); // redraw self, some item may be expanded on top of the popup
        }

        void IDataTip.Close()
        {
            // While evaluating, only the token is cancelled. Evaluate then sees the cancellation
            // and returns without showing anything, so there is no window to close yet.
            if (this.State == DataTipState.Evaluating)
                this.evaluationCancellationTokenSource.Cancel();
            else
                this.Close();
        }

        public bool CanScroll(bool up)
        {
            return this.Content.CanScroll(up);
        }

        /// <summary>
        /// Scrolling down stops when the last item comes into view. Each call moves by one item.
        /// </summary>
        void IDataTipInternal.Scroll(bool up)
        {
            if (up)
            {
                if (this.Content.TopItemIndex > 0)
                    this.Content.TopItemIndex--;
            }
            else if (this.Content.CanScroll(false))
            {
                this.Content.TopItemIndex++;
            }
        }

        public bool IsContextMenuOpenInAnyParentOrChildPopup()
        {
            DataTipPopup root = this;
            // Walks up the owner chain to the topmost popup, then searches down through its
            // expanded children, so a menu open anywhere in the chain is found.
            while (root.Parameters.OwnerDataTip is DataTipPopup p)
                root = p;
            return root.IsContextMenuOpenInAnyChildPopup();
        }

        /// <summary>
        /// The child is collapsed first so the whole chain below closes. Then the listener is
        /// removed, and the owner clears its reference and redraws.
        /// </summary>
        protected override void OnClosed(ToolStripDropDownClosedEventArgs e)
        {
            if (this.expandedItemPopup != null)
                ((IDataTipInternal)this).CollapseExpandedItem();

            InputSpy.UnregisterListener(this.hookListener);

            var ownerPopup = (DataTipPopup)Parameters.OwnerDataTip;
            ownerPopup?.OnExpandedItemPopupClosed();

            base.OnClosed(e);
        }

        protected virtual ContextMenuStrip CreateContextMenu()
        {
            return new DataTipPopupContextMenu(this);
        }

        protected virtual void InitContextMenu()
        {
            this.contextMenu = this.CreateContextMenu();
            this.ContextMenuStrip = this.contextMenu;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
            {
                if(this.contextMenu != null)
                {
                    this.contextMenu.Dispose();
                    this.contextMenu = null;
                }
            }
        }

        /// <summary>
        /// Runs from the constructor on the UI thread. An OperationCanceledException from either
        /// evaluation call is swallowed and leaves Results unchanged, which means null if nothing
        /// was assigned before.
        /// </summary>
        private async void Evaluate()
        {
            this.evaluated = false;
            try
            {
                this.Results = await this.GetEvaluationResultsAsync();
                this.Content.SetEvaluationResults(this.Results, this.Parameters.EvaluationMode);
            }
            catch (OperationCanceledException)
            {
            }
            this.evaluated = true;

            // Null results mean cancellation happened before assignment. A top-level popup whose
            // results are all errors is not shown, while nested popups still show error rows. All
            // returns true for an empty sequence, so a top-level popup with no results also
            // returns here.
            if (this.Results == null || (this.Parameters.OwnerDataTip == null && this.Results.All(x => x is ErrorEvaluationResult)))
                return;

            // Covers cancellation that happened after the results had already been assigned.
            if (!this.evaluationCancellationTokenSource.IsCancellationRequested)
            {
                this.ShowPopup();
                var ownerPopup = (DataTipPopup)Parameters.OwnerDataTip;
                ownerPopup?.OnExpandedItemPopupShown();
            }
        }

        private void OnExpandedItemPopupShown()
        {
            this.Refresh();
        }

        private void ShowPopup()
        {
            if (this.Content.ItemsCount == 0) // nothing to show
                return;

            // Example: with 20 rows, the height becomes that of 15 rows plus two scroll button
            // heights plus the vertical padding. This is less than the preferred height, so the
            // content control turns the scroll buttons on.
            var popupSize = this.Content.PreferredSize;
            if (this.Content.ItemsCount > MaxVisibleItemsCount)
                popupSize.Height = this.Content.GetMaxHeight(MaxVisibleItemsCount);

            this.Size = popupSize;
            // The listener is registered only when the popup is actually shown, so a popup that
            // never appears installs no hook.
            InputSpy.RegisterListener(this.hookListener = new MouseHookListener(this));
            // A 1x1 rectangle at the requested client position is the anchor the popup is shown
            // against.
            this.Show(this.Parameters.OwnerEditControl, new Rectangle(this.Parameters.PopupClientPosition,
                new Size(1, 1)));
        }

        private bool IsPointInBounds(Point point, Padding padding)
        {
            return this.Bounds.InflatedWithPadding(padding).Contains(point);
        }

        private bool IsPointInBoundsOfThisOrAnyChildPopup(Point point, Padding padding)
        {
            if (this.IsPointInBounds(point, padding))
                return true;
            if (this.expandedItemPopup == null)
                return false;

            return this.expandedItemPopup.IsPointInBoundsOfThisOrAnyChildPopup(point, padding);
        }

        /// <summary>
        /// Used for mouse movement: the bounds of every popup in the expanded chain are grown by
        /// the scaled margin on all sides.
        /// </summary>
        private bool IsPointInBoundsOfThisOrAnyChildPopup(Point point)
        {
            return this.IsPointInBoundsOfThisOrAnyChildPopup(point,
                new Padding(DisplayScaling.AutoScale(CloseOnMouseLeaveRegionPadding)));
        }

        /// <summary>
        /// Looks only at this popup and its expanded descendants, not at its owners.
        /// </summary>
        private bool IsContextMenuOpenInAnyChildPopup()
        {
            if (contextMenu != null && contextMenu.Visible)
                return true;

            return expandedItemPopup != null && expandedItemPopup.IsContextMenuOpenInAnyChildPopup();
        }

        private void OnExpandedItemPopupClosed()
        {
            this.expandedItemPopup = null;
            this.Refresh(); // redraw self, the expanded item arrow was removed
        }

        /// <summary>
        /// Value mode wraps the single result in a one-element array so that both modes return a
        /// sequence; Children mode returns the evaluator's child list.
        /// </summary>
        private async Task<IEnumerable<EvaluationResult>> GetEvaluationResultsAsync()
        {
            switch (this.Parameters.EvaluationMode)
            {
                case DataTipEvaluationMode.Value:
                    var evaluationResult = await this.Parameters.Debugger.ExpressionEvaluator.EvaluateExpressionAsync(
                        this.Parameters.Expression, this.evaluationCancellationTokenSource.Token);
                    return new[] { evaluationResult };
                case DataTipEvaluationMode.Children:
                    return await this.Parameters.Debugger.ExpressionEvaluator.EvaluateChildrenAsync(
                        this.Parameters.Expression, this.evaluationCancellationTokenSource.Token);
                default:
                    throw Check.GetEnumValueNotSupportedException(this.Parameters.EvaluationMode);
            }
        }

        /// <summary>
        /// Bridges the global input hook to the popup. One instance exists per shown popup, so each
        /// popup in a chain reacts to the same input on its own.
        /// </summary>
        private class MouseHookListener :
            InputSpy.IInputSpyListener,
            InputSpy.IInputSpyMouseListener,
            InputSpy.IInputSpyKeyboardListener
        {
            private readonly DataTipPopup popup;

            public MouseHookListener(DataTipPopup popup)
            {
                this.popup = popup;
            }

            /// <summary>
            /// Any key press closes the popup.
            /// </summary>
            public bool OnInputSpyKeyDown(InputSpy.InputSpyKeyEventArgs e)
            {
                this.popup.Close();
                return false;
            }

            public bool OnInputSpyKeyUp(InputSpy.InputSpyKeyEventArgs e)
            {
                return false;
            }

            public bool OnInputSpyMouseDown(InputSpy.InputSpyMouseEventArgs e)
            {
                // Clicks are checked against exact bounds with no margin. A click outside the
                // chain is not treated as a dismissal while a context menu is open anywhere in the
                // chain, because it may land on that menu.
                if (!this.popup.IsPointInBoundsOfThisOrAnyChildPopup(e.Location, new Padding()))
                {
                    if (popup.IsContextMenuOpenInAnyParentOrChildPopup())
                        return false; // may be hit to some popup menu in this control
                    this.popup.Close();
                }
                return true;
            }

            public bool OnInputSpyMouseMove(InputSpy.InputSpyMouseEventArgs e)
            {
                // Movement within the margin, or while this popup's own context menu is marked
                // open, keeps the popup open.
                if (!this.popup.IsPointInBoundsOfThisOrAnyChildPopup(e.Location) && !this.popup.ContextMenuOpened)
                {
                    if (popup.IsContextMenuOpenInAnyParentOrChildPopup())
                        return false; // may be hit to some popup menu in this control
                    this.popup.Close();
                }

                return false;
            }

            public bool OnInputSpyMouseUp(InputSpy.InputSpyMouseEventArgs e)
            {
                return false;
            }

            public bool OnInputSpyMouseWheel(InputSpy.InputSpyMouseEventArgs e)
            {
                // A wheel turn over this popup scrolls it only when no child is expanded, and a
                // positive Delta scrolls up. A turn over a child does nothing here, and a turn
                // outside the whole chain closes the popup.
                if(this.popup.IsPointInBounds(e.Location, new Padding()) && !this.popup.HasExpandedItem)
                    ((IDataTipInternal)this.popup).Scroll(e.Delta > 0);
                else if(!this.popup.IsPointInBoundsOfThisOrAnyChildPopup(e.Location, new Padding()))
                    this.popup.Close();

                return false;
            }
        }
    }
}
