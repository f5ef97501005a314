/*
 * Lays out and paints the inside of a data tip popup: a list box of evaluation results and, when
 * the popup is shorter than the list wants, an up and a down scroll button. The three child
 * controls are created lazily through their properties and added to Controls at that point, each
 * receiving the DataTip current at that moment. Size and scroll queries are forwarded to the list
 * box. The owning popup's painter supplies padding, border thickness and button height for layout
 * and painting.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Veldevik.Common;
using Veldevik.Scripter.Debugger.ExpressionEvaluation;
using Veldevik.Scripter.Debugger.UI.DataTips.Painting;

namespace Veldevik.Scripter.Debugger.UI.DataTips
{
    [DesignerCategory("Code")]
    internal class DataTipPopupContentControl : Control
    {
        private DataTipListBox resultsListBox;
        private DataTipScrollButton upScrollButton;
        private DataTipScrollButton downScrollButton;

        public DataTipPopupContentControl()
        {
            this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            this.SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IDataTipInternal DataTip { get; set; }

        public int ItemHeight => this.ResultsListBox.ItemHeight;

        public int ItemsCount => this.ResultsListBox.Items.Count;

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public int TopItemIndex
        {
            get { return this.resultsListBox.TopIndex; }
            // Setting a new value refreshes both buttons so that each repaints with its new
            // can-scroll state; an unchanged value is ignored.
            set
            {
                if (this.resultsListBox.TopIndex == value)
                    return;

                this.resultsListBox.TopIndex = value;
                this.upScrollButton.Refresh();
                this.downScrollButton.Refresh();
            }
        }

        internal int SelectedIndex => this.ResultsListBox.SelectedIndex;

        /// <summary>
        /// Created on first access, so the first call to SetEvaluationResults or a size query is
        /// what builds the list box.
        /// </summary>
        private DataTipListBox ResultsListBox 
        {
            get
            {
                if(this.resultsListBox == null)
                {
                    this.resultsListBox = new DataTipListBox(this.DataTip);
                    this.Controls.Add(this.resultsListBox);
                }
                return this.resultsListBox;
            }
        }

        private DataTipScrollButton UpScrollButton
        {
            get
            {
                if(this.upScrollButton == null)
                {
                    this.upScrollButton = new DataTipScrollButton(this.DataTip, true);
                    this.Controls.Add(this.upScrollButton);
                }
                return this.upScrollButton;
            }
        }

        private DataTipScrollButton DownScrollButton
        {
            get
            {
                if(this.downScrollButton == null)
                {
                    this.downScrollButton = new DataTipScrollButton(this.DataTip, false);
                    this.Controls.Add(this.downScrollButton);
                }
                return this.downScrollButton;
            }
        }

        public void SetEvaluationResults(IEnumerable<EvaluationResult> items, DataTipEvaluationMode evaluationMode)
        {
            this.ResultsListBox.SetItems(items, evaluationMode);
        }

        /// <summary>
        /// The list's preferred size grown by the painter's popup padding. OnResize compares the
        /// control's height against this to decide whether scroll buttons are needed.
        /// </summary>
        public override Size GetPreferredSize(Size proposedSize)
        {
            return this.ResultsListBox.PreferredSize + this.DataTip.Painter.PopupPadding.Size;
        }

        /// <summary>
        /// Height needed for the given number of rows plus room for both scroll buttons and the
        /// vertical padding; the popup uses it to cap tall lists.
        /// </summary>
        public int GetMaxHeight(int maxVisibleItemsCount)
        {
            var painter = this.DataTip.Painter;
            return this.ResultsListBox.CalculateItemsSize(maxVisibleItemsCount).Height
                + painter.ScrollButtonHeight * 2 + painter.PopupPadding.Vertical;
        }

        public bool CanScroll(bool up)
        {
            // Scrolling up is possible while the first row is not visible, and scrolling down
            // while the last row is not.
            return !this.resultsListBox.IsItemVisible(up ? 0 : this.resultsListBox.Items.Count - 1);
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            
            var painter = this.DataTip.Painter;
            // The list area is the client rectangle minus the border thickness, then minus the
            // popup padding.
            var editArea = this.ClientRectangle
                .DeflatedWithPadding(new Padding(painter.PopupBorderThickness))
                .DeflatedWithPadding(painter.PopupPadding);
            
            // A popup shorter than its preferred height turns scroll buttons on.
            bool verticalScrollNeeded = this.PreferredSize.Height > this.Height;

            this.UpScrollButton.Visible = this.DownScrollButton.Visible = verticalScrollNeeded;

            if (verticalScrollNeeded)
            {
                // Example: with border thickness 1 and button height 12, the up button spans the
                // client width less 1 on each side, starts 1 below the top and is 12 high. The
                // down button mirrors it at the bottom, and the list area loses a further 12 at
                // the top and bottom.
                int scrollButtonHeight = painter.ScrollButtonHeight;
                int borderThickness = painter.PopupBorderThickness;
                Padding scrollButtonPadding = new Padding(borderThickness, 0, borderThickness, 0);
                this.UpScrollButton.Bounds = new Rectangle(
                        this.ClientRectangle.Left,
                        this.ClientRectangle.Top,
                        this.ClientRectangle.Width,
                        scrollButtonHeight)
                    .DeflatedWithPadding(scrollButtonPadding)
                    .WithOffset(0, borderThickness);
                this.DownScrollButton.Bounds = new Rectangle(
                        this.ClientRectangle.Left,
                        this.ClientRectangle.Bottom - scrollButtonHeight,
                        this.ClientRectangle.Width,
                        scrollButtonHeight)
                    .DeflatedWithPadding(scrollButtonPadding)
                    .WithOffset(0, -borderThickness);
                editArea = editArea.DeflatedWithPadding(new Padding(0, scrollButtonHeight, 0, scrollButtonHeight));
            }

            this.ResultsListBox.Bounds = editArea;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            // The background is painted first, then the border is drawn on top of it.
            this.DataTip.Painter.PaintItemBackground(e.Graphics, this.ClientRectangle, this.DataTip, false);
            this.DataTip.Painter.PaintPopupBorder(e.Graphics, this.ClientRectangle, this.DataTip);
        }
    }
}
