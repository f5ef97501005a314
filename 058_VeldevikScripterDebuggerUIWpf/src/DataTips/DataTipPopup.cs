/*
 * A debugger data tip popup that evaluates an expression, or the children of one, and shows the
 * results as rows that can open nested child popups. The constructor builds the content and
 * context menu, then starts an asynchronous evaluation. When that ends, the popup opens at the
 * requested position unless it was cancelled, has nothing to show, or its confirmation callback
 * declines. Each popup keeps at most one child, created through ExpandItem, and a child reports
 * its closing back to its owner. While open, an input listener closes the popup on key presses and
 * on mouse activity outside this popup and its descendants, unless a context menu is open anywhere
 * in the chain.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Veldevik.Common;
using Veldevik.Common.Wpf;
using Veldevik.Scripter.Debugger.ExpressionEvaluation;
using Veldevik.Scripter.Debugger.UI.Wpf.DataTips.Painting;
using DataTipPainter = Veldevik.Scripter.Debugger.UI.Wpf.DataTips.Painting.DataTipPainter;

namespace Veldevik.Scripter.Debugger.UI.Wpf.DataTips {
    internal class DataTipPopup : Popup, IDataTipInternal, IDataTip, INotifyPropertyChanged {
        /// <summary>
        /// Mouse moves must leave the bounds inflated by 30 units on every side before the popup
        /// closes. Clicks and wheel use no padding.
        /// </summary>
        private const int CloseOnMouseLeaveRegionPadding = 30;

        /// <summary>
        /// Never replaced, so once Close cancels an evaluation, this popup can never open.
        /// </summary>
        private readonly CancellationTokenSource evaluationCancellationTokenSource = new();

        /// <summary>
        /// Stays false until Evaluate ends, whether it completed or was cancelled. State reports
        /// Evaluating while it is false.
        /// </summary>
        private bool evaluated;

        private MouseHookListener hookListener;

        /// <summary>
        /// The one child popup, or null. ExpandItem closes any previous child before creating a new
        /// one.
        /// </summary>
        private DataTipPopup expandedItemPopup;
        private System.Windows.Controls.ContextMenu contextMenu;

        #region INotifyPropertyChanged Implementation
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Public interface
        #region Constructors

        public DataTipPopup(DataTipShowParameters parameters) {
            Parameters = parameters;
            Resources.MergedDictionaries.Add(Painter.Resources);

            Child = new DataTipPopupContentControl();
            InitContextMenu();

            // Must be set before the content's template is applied, because its OnApplyTemplate
            // throws when DataTip is null.
            Content.DataTip = this;

            SystemMenuDropAlignmentFixer.Fix();
            // The Popup does not close itself on outside clicks. Closing is done by
            // MouseHookListener and the explicit Close calls instead.
            StaysOpen = true;
            // Relative placement makes HorizontalOffset and VerticalOffset, set in ShowPopup,
            // measure from the edit control's top-left.
            Placement = PlacementMode.Relative;
            PlacementTarget = parameters.OwnerEditControl;

            // Evaluate is async void and returns at its first await, so the constructor finishes
            // while evaluation is still running.
            Evaluate();
        }
        #endregion
        #region Properties

        public DataTipShowParameters Parameters { get; private set; }

        public DataTipState State {
            get {
                if(!evaluated) {
                    return DataTipState.Evaluating;
                }

                if(!IsOpen) {
                    return DataTipState.Hidden;
                }

                return DataTipState.Visible;
            }
        }

        /// <summary>
        /// True only while the child is open. A child that is still evaluating does not count.
        /// </summary>
        public bool HasExpandedItem => expandedItemPopup != null && expandedItemPopup.State == DataTipState.Visible;

        public DataTipPainter Painter => Parameters.CustomPainter ?? DataTip.DefaultPainter;

        /// <summary>
        /// Takes the edit control's screen origin in pixels, divides it by DpiScale and adds the
        /// popup offsets. For example, with the origin at (400, 200), a scale of 2 and offsets (10,
        /// 20), the bounds start at (210, 120) and are as large as the content.
        /// </summary>
        public Rect ScreenBounds {
            get {
                var offset = PlacementTarget.PointToScreen(new Point());
                return new Rect(offset.X / DisplayScaling.DpiScale + HorizontalOffset, offset.Y / DisplayScaling.DpiScale + VerticalOffset, Content.ActualWidth, Content.ActualHeight);
            }
        }

        XamlTheme currentTheme = new XamlTheme();
        /// <summary>
        /// Raises PropertyChanged only when a different theme object is assigned. ExpandItem copies
        /// it to each new child.
        /// </summary>
        public XamlTheme CurrentTheme {
            get => currentTheme;
            set {
                if(ReferenceEquals(currentTheme, value)) {
                    return;
                }
                currentTheme = value;

                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CurrentTheme)));
            }
        }

        internal IEnumerable<EvaluationResult> Results { get; private set; }

        internal DataTipPopupContentControl Content => (DataTipPopupContentControl)Child;
        #endregion
        #region Methods

        /// <summary>
        /// Raises AddWatchRequested with the expression. Nothing happens when no handler is
        /// attached.
        /// </summary>
        public virtual void RequestAddWatch(string expression) {
            AddToWatchClickEventArgs eventArgs = new() {
                Expression = expression
            };

            AddWatchRequested?.Invoke(this, eventArgs);
        }

        void IDataTipInternal.ExpandItem(EvaluationResult item, Rect itemScreenBounds,
                Func<bool> confirmPopupDisplayCallback) {
            if(expandedItemPopup != null) {
                ((IDataTipInternal)this).CollapseExpandedItem();
            }

            // The item's bounds are in units, so they are multiplied back to pixels and converted
            // to the edit control's coordinates. For example, left 200 and bottom 130 at scale 1.5
            // give the screen point (300, 195). The child evaluates children of the item's
            // expression, names this popup as owner, and receives a callback that marks the row as
            // expanded here.
            var parameters = new DataTipShowParameters(
                    Parameters.OwnerEditControl,
                    Parameters.Debugger,
                    item.Expression,
                    Parameters.OwnerEditControl.PointFromScreen(new Point(itemScreenBounds.Left * DisplayScaling.DpiScale, itemScreenBounds.Bottom * DisplayScaling.DpiScale)),
                    DataTipEvaluationMode.Children,
                    this,
                    Parameters.CustomPainter,
                    () => SetExpandedItem(item),
                    confirmPopupDisplayCallback);

            expandedItemPopup = (DataTipPopup)DataTip.Show(parameters);
            expandedItemPopup.CurrentTheme = CurrentTheme;
        }

        /// <summary>
        /// Matches the child by expression text, not by result object. The child must also be
        /// visible.
        /// </summary>
        bool IDataTipInternal.IsItemExpanded(EvaluationResult item) {
            if(expandedItemPopup == null) {
                return false;
            }
            return expandedItemPopup.Parameters.Expression == item.Expression && expandedItemPopup.State == DataTipState.Visible;
        }

        /// <summary>
        /// Same match as IsItemExpanded, but true while the child is still evaluating, so the list
        /// box does not start a second child.
        /// </summary>
        bool IDataTipInternal.IsItemExpanding(EvaluationResult item) {
            if(expandedItemPopup == null) {
                return false;
            }
            return expandedItemPopup.Parameters.Expression == item.Expression && expandedItemPopup.State == DataTipState.Evaluating;
        }

        /// <summary>
        /// Needs a current child. Closing an open child runs its OnClosed, which already calls
        /// OnExpandedItemPopupClosed; repeating the clear here has no further effect because the
        /// list box ignores an unchanged item.
        /// </summary>
        void IDataTipInternal.CollapseExpandedItem() {
            ((IDataTip)expandedItemPopup).Close();
            expandedItemPopup = null;
            SetExpandedItem(null);
        }

        void IDataTip.Close() {
            if(State == DataTipState.Evaluating) {
                // During evaluation, only the token is cancelled. Evaluate then sees that Results
                // is null or the cancellation flag is set, and never opens the popup.
                evaluationCancellationTokenSource.Cancel();
            } else {
                IsOpen = false;
            }
        }

        public bool CanScroll(bool up) {
            return Content.CanScroll(up);
        }

        void IDataTipInternal.Scroll(bool up) {
            Content.Scroll(up);
        }

        /// <summary>
        /// Collapsing the child first closes the whole chain beneath this popup before the input
        /// listener is removed.
        /// </summary>
        protected override void OnClosed(EventArgs e) {
            if(expandedItemPopup != null) {
                ((IDataTipInternal)this).CollapseExpandedItem();
            }

            InputSpy.UnregisterListener(hookListener);

            // Null for the top-level popup. For a child, this tells the owner to forget it and
            // clear its expanded row.
            var parent = (DataTipPopup)Parameters.OwnerDataTip;
            if(parent != null) {
                parent.OnExpandedItemPopupClosed();
            }

            base.OnClosed(e);
        }

        protected virtual ContextMenu CreateContextMenu() {
            return new DataTipPopupContextMenu(this);
        }
        #endregion
        #region Privates/internals

        protected virtual void InitContextMenu() {
            contextMenu = CreateContextMenu();

            // Child is always the content control by this point, because the constructor assigns
            // it before calling InitContextMenu.
            if(Child is Control control) {
                control.ContextMenu = contextMenu;
            } else {
                ContextMenu = contextMenu;
            }
        }

        private void SetExpandedItem(EvaluationResult expandedItem) {
            Content.SetExpandedItem(expandedItem);
            InvalidateVisual();
        }

        /// <summary>
        /// Cancellation leaves Results null, because Evaluate runs only once, so the null check
        /// below stops the popup from opening.
        /// </summary>
        private async void Evaluate() {
            evaluated = false;
            try {
                Results = await GetEvaluationResultsAsync();
                Content.SetEvaluationResults(Results, Parameters.EvaluationMode);
            } catch(OperationCanceledException) {
            }
            evaluated = true;

            // Child popups still open to show error rows. All returns true on an empty sequence,
            // so a top-level popup with no results stays closed.
            if(Results == null || (Parameters.OwnerDataTip == null && Results.All(x => x is ErrorEvaluationResult))) {
                // No results were found, or this is the top DataTipPopup and it has only error items. Do not open.
                return;
            }

            // Covers a cancellation that arrives after the evaluator has already returned results.
            if(!evaluationCancellationTokenSource.IsCancellationRequested) {
                // With no confirmation callback, the popup opens.
                bool open = Parameters.ConfirmPopupDisplayCallback?.Invoke() ?? true;
                if(open) {
                    ShowPopup();
                }
            }
        }

        private void ShowPopup() {
            // ItemsCount excludes hidden error rows, so a popup whose rows are all hidden never
            // opens or registers a listener.
            if(Content.ItemsCount == 0) {
                return;
            }

            // Registered only when the popup opens, and removed again in OnClosed.
            InputSpy.RegisterListener(hookListener = new MouseHookListener(this));

            HorizontalOffset = Parameters.PopupClientPosition.X;
            VerticalOffset = Parameters.PopupClientPosition.Y;

            IsOpen = true;

            if(Parameters.PopupShownCallback != null) {
                Parameters.PopupShownCallback();
            }
        }

        private bool IsPointInBounds(Point point, Thickness padding) {
            return ScreenBounds.InflatedWithPadding(padding).Contains(point);
        }

        /// <summary>
        /// Recurses down the chain of children, so a point over any descendant counts as inside
        /// this popup.
        /// </summary>
        private bool IsPointInBoundsOfThisOrAnyChildPopup(Point point, Thickness padding) {
            if(IsPointInBounds(point, padding)) {
                return true;
            }

            if(expandedItemPopup == null) {
                return false;
            }
            return expandedItemPopup.IsPointInBoundsOfThisOrAnyChildPopup(point, padding);
        }

        private bool IsContextMenuOpenInAnyParentOrChildPopup() {
            DataTipPopup p = this;
            // Walks up to the top-level popup, then searches down from there, so a menu open
            // anywhere in the chain is found.
            while(p.Parameters.OwnerDataTip is DataTipPopup dataTipPopup) {
                p = dataTipPopup;
            }

            return p.IsContextMenuOpenInAnyChildPopup();
        }

        private bool IsContextMenuOpenInAnyChildPopup() {
            if(contextMenu != null && contextMenu.IsOpen) {
                return true;
            }

            if(expandedItemPopup == null) {
                return false;
            }
            return expandedItemPopup.IsContextMenuOpenInAnyChildPopup();
        }

        private bool IsPointInBoundsOfThisOrAnyChildPopup(Point point) {
            return IsPointInBoundsOfThisOrAnyChildPopup(point, new Thickness(CloseOnMouseLeaveRegionPadding));
        }

        private void OnExpandedItemPopupClosed() {
            expandedItemPopup = null;
            SetExpandedItem(null);
        }

        /// <summary>
        /// Unlike IDataTip.Close, this sets IsOpen directly without cancelling. The listener calls
        /// it only while the popup is open.
        /// </summary>
        private void Close() {
            IsOpen = false;
        }

        /// <summary>
        /// Value mode wraps its single result in an array, Children mode returns the evaluator's
        /// list, and any other mode throws.
        /// </summary>
        private async Task<IEnumerable<EvaluationResult>> GetEvaluationResultsAsync() {
            switch(Parameters.EvaluationMode) {
                case DataTipEvaluationMode.Value:
                    return new[] { await Parameters.Debugger.ExpressionEvaluator.EvaluateExpressionAsync(Parameters.Expression, evaluationCancellationTokenSource.Token) };
                case DataTipEvaluationMode.Children:
                    return await Parameters.Debugger.ExpressionEvaluator.EvaluateChildrenAsync(Parameters.Expression, evaluationCancellationTokenSource.Token);
            }

            throw Check.GetEnumValueNotSupportedException(Parameters.EvaluationMode);
        }

        /// <summary>
        /// Converts screen pixels from the input hook into units, using the same scale as
        /// ScreenBounds.
        /// </summary>
        private Point PixelsToPoints(System.Drawing.Point p) {
            return new Point(p.X / DisplayScaling.DpiScale, p.Y / DisplayScaling.DpiScale);
        }
        #endregion
        #endregion

        public event EventHandler<AddToWatchClickEventArgs> AddWatchRequested;

        private class MouseHookListener : InputSpy.IInputSpyListener, InputSpy.IInputSpyMouseListener, InputSpy.IInputSpyKeyboardListener {
            private readonly DataTipPopup popup;

            public MouseHookListener(DataTipPopup popup) {
                this.popup = popup;
            }

            /// <summary>
            /// Any key press closes this popup. Each popup in the chain has its own listener.
            /// </summary>
            public bool OnInputSpyKeyDown(InputSpy.InputSpyKeyEventArgs e) {
                popup.Close();
                return false;
            }

            public bool OnInputSpyKeyUp(InputSpy.InputSpyKeyEventArgs e) {
                return false;
            }

            public bool OnInputSpyMouseDown(InputSpy.InputSpyMouseEventArgs e) {
                // Clicks use the exact bounds, with no padding.
                if(!popup.IsPointInBoundsOfThisOrAnyChildPopup(popup.PixelsToPoints(e.Location), default)) {
                    if(popup.IsContextMenuOpenInAnyParentOrChildPopup()) {
                        return false;
                    }

                    popup.Close();
                }
                return true;
            }

            public bool OnInputSpyMouseMove(InputSpy.InputSpyMouseEventArgs e) {
                // Moves use the 30-unit padding, so brief excursions past the edge keep the popup
                // open.
                if(!popup.IsPointInBoundsOfThisOrAnyChildPopup(popup.PixelsToPoints(e.Location))) {
                    if(popup.IsContextMenuOpenInAnyParentOrChildPopup()) {
                        return false;
                    }

                    popup.Close();
                }
                return false;
            }

            public bool OnInputSpyMouseUp(InputSpy.InputSpyMouseEventArgs e) {
                return false;
            }

            public bool OnInputSpyMouseWheel(InputSpy.InputSpyMouseEventArgs e) {
                var p = popup.PixelsToPoints(e.Location);
                // Inside this popup with no visible child, the event is left alone (see the
                // existing comment).
                if(popup.IsPointInBounds(p, default) && !popup.HasExpandedItem) {
                    // Scroll the parent popup
                    return false;
                }

                // Otherwise, the popup closes if the wheel is outside it and all its descendants.
                if(!popup.IsPointInBoundsOfThisOrAnyChildPopup(p, default)) {
                    popup.Close();
                }
                return false;
            }
        }
    }
}
