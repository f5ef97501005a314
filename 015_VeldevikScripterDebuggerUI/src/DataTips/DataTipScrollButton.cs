/*
 * Scroll button that scrolls the data tip continuously while the mouse rests on it. Hovering
 * starts a one-shot starter timer; after 200 ms it stops itself and starts a repeating 20 ms timer
 * that calls Scroll in this button's direction on each tick. Leaving the button stops both timers.
 * Painting asks the painter to draw the button, passing whether scrolling in that direction is
 * still possible.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Veldevik.Common;
using Veldevik.Scripter.Debugger.UI.DataTips.Painting;
using Veldevik.Scripter.Debugger.UI.Evaluation.CodeCompletion;

namespace Veldevik.Scripter.Debugger.UI.DataTips
{
    [DesignerCategory("Code")]
    internal class DataTipScrollButton : Control
    {
        private readonly IDataTipInternal dataTip;
        private readonly bool up;
        private Timer scrollingTimer;
        private Timer scrollingStarterTimer;

        public DataTipScrollButton(IDataTipInternal dataTip, bool up)
        {
            this.dataTip = dataTip;
            this.up = up;
            this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            this.SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
        }

        private Timer ScrollingTimer
        {
            get
            {
                if (this.scrollingTimer == null)
                {
                    // Example: one second of hovering after the 200 ms delay gives about 40 ticks,
                    // each moving one row. Ticks at either end do nothing because Scroll checks
                    // first.
                    this.scrollingTimer = new Timer { Interval = 20 };
                    this.scrollingTimer.Tick += (o, e) => this.dataTip.Scroll(this.up);
                }
                return this.scrollingTimer;
            }
        }

        private Timer ScrollingStarterTimer
        {
            get
            {
                if (this.scrollingStarterTimer == null)
                {
                    this.scrollingStarterTimer = new Timer { Interval = 200 }; // 0.2 sec
                    this.scrollingStarterTimer.Tick += (o, e) =>
                        {
                            this.scrollingStarterTimer.Stop();
                            this.ScrollingTimer.Start();
                        };
                }
                return this.scrollingStarterTimer;
            }
        }

        public override System.Drawing.Size GetPreferredSize(System.Drawing.Size proposedSize)
        {
            // A width of 0 leaves the width to the layout; only the height comes from the painter.
            return new System.Drawing.Size(0, this.dataTip.Painter.ScrollButtonHeight);
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
            {
                // Releases whichever of the lazily created timers exist.
                Utilities.Dispose(ref this.scrollingStarterTimer);
                Utilities.Dispose(ref this.scrollingTimer);
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            this.dataTip.Painter.PaintScrollButton(e.Graphics, this.ClientRectangle, this.dataTip, this.up, this.dataTip.CanScroll(this.up));
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            base.OnMouseEnter(e);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            // Both timers are stopped, so a starter still pending when the mouse
            // leaves does not begin scrolling.
            this.ScrollingStarterTimer.Stop();
            this.ScrollingTimer.Stop();
        }

        protected override void OnMouseHover(EventArgs e)
        {
            base.OnMouseHover(e);
            // Prevents a restart while either timer is already running, so a repeated hover does
            // not reset the start delay.
            if (this.ScrollingStarterTimer.Enabled || this.ScrollingTimer.Enabled)
                return;
            this.ScrollingStarterTimer.Start();
        }
    }
}
