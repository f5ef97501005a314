/*
 * Scrolls a data tip while the mouse rests over this button. Entering starts a 200 ms starter
 * timer. When it fires it stops itself and starts a 20 ms repeating timer, and each tick calls
 * DataTip.Scroll with the Up value. Leaving stops both timers. Both timers are created on first
 * use and reused on later hovers.
 */
namespace Veldevik.Scripter.Debugger.UI.Wpf.DataTips
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Threading;

    [DesignerCategory("Code")]
    internal class DataTipScrollButton : Control
    {
        /// <summary>
        /// Passed unchanged to DataTip.Scroll on every tick, so it selects the direction. It
        /// defaults to false.
        /// </summary>
        public static readonly DependencyProperty UpProperty =
            DependencyProperty.Register(
                "Up",
                typeof(bool),
                typeof(DataTipScrollButton),
                new PropertyMetadata(false));

        private DispatcherTimer scrollingTimer;
        private DispatcherTimer scrollingStarterTimer;

        public bool Up
        {
            get { return (bool)this.GetValue(DataTipScrollButton.UpProperty); }
            set { this.SetValue(DataTipScrollButton.UpProperty, value); }
        }

        /// <summary>
        /// Must be set before a hover lasts 200 ms, because each scroll tick calls through it.
        /// </summary>
        public IDataTipInternal DataTip { get; set; }

        private DispatcherTimer ScrollingTimer
        {
            get
            {
                if (this.scrollingTimer == null)
                {
                    // A 20 ms interval asks for about 50 scroll steps per second, as the
                    // dispatcher allows.
                    this.scrollingTimer = new DispatcherTimer() { Interval = TimeSpan.FromMilliseconds(20) };
                    this.scrollingTimer.Tick += (o, e) =>
                    {
                        this.DataTip.Scroll(this.Up);
                    };
                }

                return this.scrollingTimer;
            }
        }

        private DispatcherTimer ScrollingStarterTimer
        {
            get
            {
                if (this.scrollingStarterTimer == null)
                {
                    this.scrollingStarterTimer = new DispatcherTimer() { Interval = TimeSpan.FromMilliseconds(200) };
                    this.scrollingStarterTimer.Tick += (o, e) =>
                    {
                        // Stopping here makes the starter fire once per hover and then hand over
                        // to the repeating timer.
                        this.scrollingStarterTimer.Stop();
                        this.ScrollingTimer.Start();
                    };
                }

                return this.scrollingStarterTimer;
            }
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            // Entering again while either timer runs keeps the current scrolling and does not
            // restart the delay.
            if (this.ScrollingStarterTimer.IsEnabled || this.ScrollingTimer.IsEnabled)
            {
                return;
            }

            this.ScrollingStarterTimer.Start();
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            // Both timers stop, so the next hover waits the full 200 ms again.
            this.ScrollingStarterTimer.Stop();
            this.ScrollingTimer.Stop();
        }
    }
}
