/*
 * The popup windows of code completion (WPF): a borderless, non-activating window shown at a
 * screen point while the owner control keeps the keyboard and passes keys on. Close raises
 * ClosePopup with whether an item was accepted.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Veldevik.Syntax.CodeCompletion;

namespace Veldevik.Editor.Wpf
{
    public class CodeCompletionWindowBase : Window
    {
        private ICodeCompletionProvider provider;

        public CodeCompletionWindowBase(Control owner)
        {
            OwnerControl = owner;
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            ShowActivated = false;
            Topmost = true;
            SizeToContent = SizeToContent.WidthAndHeight;
            WindowStartupLocation = WindowStartupLocation.Manual;
            BorderThickness = new Thickness(1);
            BorderBrush = System.Windows.SystemColors.ActiveBorderBrush;
        }

        public event EventHandler<ClosingEventArgs> ClosePopup;

        public Control OwnerControl { get; }

        public virtual ICodeCompletionProvider Provider
        {
            get
            {
                return provider;
            }

            set
            {
                provider = value;
                OnProviderChanged();
            }
        }

        public bool DoNotFocusPopupControl { get; set; } = true;

        /// <summary>Shows the window with its top left corner at a screen point (device pixels).</summary>
        public virtual void PopupAt(Point screenPosition)
        {
            var source = OwnerControl != null ? PresentationSource.FromVisual(OwnerControl) : null;
            Point p = source?.CompositionTarget != null ? source.CompositionTarget.TransformFromDevice.Transform(screenPosition) : screenPosition;
            Left = p.X;
            Top = p.Y;
            if (!IsVisible)
            {
                var ownerWindow = OwnerControl != null ? Window.GetWindow(OwnerControl) : null;
                if (ownerWindow != null && ownerWindow != this)
                    Owner = ownerWindow;
                Show();
            }

            if (DoNotFocusPopupControl && OwnerControl != null && OwnerControl.Focusable)
                OwnerControl.Focus();
        }

        public void Close(bool accept)
        {
            if (!IsVisible)
                return;
            var args = new ClosingEventArgs(accept);
            args.InsertText = accept ? GetAcceptedText() : null;
            OnClosePopup(args);
            if (!args.Cancel)
                Hide();
        }

        /// <summary>Handles a key the owner got while the window shows; gives true when used.</summary>
        public virtual bool ProcessOwnerKey(Key key)
        {
            if (key == Key.Escape)
            {
                Close(false);
                return true;
            }

            return false;
        }

        /// <summary>Whether the mouse of the event is over this window.</summary>
        protected bool IsMouseWithinPopupBounds(MouseEventArgs e)
        {
            Point p = e.GetPosition(this);
            return p.X >= 0 && p.Y >= 0 && p.X < ActualWidth && p.Y < ActualHeight;
        }

        protected virtual void OnClosePopup(ClosingEventArgs args)
        {
            ClosePopup?.Invoke(this, args);
        }

        protected virtual string GetAcceptedText()
        {
            return null;
        }

        protected virtual void OnProviderChanged()
        {
        }

        internal static string StripHtml(string text, bool html)
        {
            if (string.IsNullOrEmpty(text) || !html)
                return text ?? string.Empty;
            text = Regex.Replace(text, "<br\\s*/?>", "\r\n", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, "<[^>]+>", string.Empty);
            return System.Net.WebUtility.HtmlDecode(text);
        }
    }
}
