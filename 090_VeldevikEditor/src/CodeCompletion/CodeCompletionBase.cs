/*
 * The popup windows of code completion: a borderless window shown at a screen point without
 * taking the focus from the control that owns it (the owner keeps the keyboard and passes the
 * keys on). Close raises ClosePopup with whether an item was accepted.
 */
using System;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Veldevik.Syntax.CodeCompletion;

namespace Veldevik.Editor.CodeCompletion
{
    /// <summary>
    /// A code completion popup window.
    /// </summary>
    public class CodeCompletionBase : Form
    {
        private ICodeCompletionProvider provider;

        public CodeCompletionBase(Control owner)
        {
            OwnerControl = owner;
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            TopMost = true;
            BackColor = SystemColors.Window;
            Font = owner?.Font ?? SystemFonts.DefaultFont;
        }

        /// <summary>Raised when the popup closes.</summary>
        public event EventHandler<ClosingEventArgs> ClosePopup;

        /// <summary>The control the popup belongs to (the keyboard stays with it).</summary>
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

        /// <summary>Whether the focus goes back to the owner when the popup shows.</summary>
        public bool DoNotFocusPopupControl { get; set; }

        public bool IsVisible => Visible;

        protected override bool ShowWithoutActivation => true;

        /// <summary>Shows the popup with its top left corner at <paramref name="screenPosition"/>.</summary>
        public virtual void PopupAt(Point screenPosition)
        {
            Size = GetPopupSize();
            var area = Screen.FromPoint(screenPosition).WorkingArea;
            int x = Math.Max(area.Left, Math.Min(screenPosition.X, area.Right - Width));
            int y = screenPosition.Y;
            if (y + Height > area.Bottom)
                y = Math.Max(area.Top, y - Height - (OwnerControl?.Font.Height ?? 16));
            Location = new Point(x, y);
            if (!Visible)
            {
                Form ownerForm = OwnerControl?.FindForm();
                if (ownerForm != null && ownerForm != this)
                    Show(ownerForm);
                else
                    Show();
            }

            Invalidate(true);
            if (DoNotFocusPopupControl && OwnerControl != null && OwnerControl.CanFocus)
                OwnerControl.Focus();
        }

        /// <summary>Closes the popup; <paramref name="accept"/> tells whether the selected item is taken.</summary>
        public void Close(bool accept)
        {
            if (!Visible)
                return;
            var args = new ClosingEventArgs(accept);
            args.InsertText = accept ? GetAcceptedText() : null;
            OnClosePopup(args);
            if (!args.Cancel)
                Hide();
        }

        /// <summary>Handles a key the owner received while the popup shows; true when it was used.</summary>
        public virtual bool ProcessOwnerKey(Keys keyData)
        {
            if (keyData == Keys.Escape)
            {
                Close(false);
                return true;
            }

            return false;
        }

        protected virtual void OnClosePopup(ClosingEventArgs args)
        {
            ClosePopup?.Invoke(this, args);
        }

        /// <summary>Returns true if popup form must be closed when it lost focus.</summary>
        protected virtual bool NeedCloseOnLostFocus()
        {
            return true;
        }

        /// <summary>The text an accepted close completes with.</summary>
        protected virtual string GetAcceptedText()
        {
            return null;
        }

        protected virtual void OnProviderChanged()
        {
        }

        protected virtual Size GetPopupSize()
        {
            return Size;
        }

        protected override void OnDeactivate(EventArgs e)
        {
            base.OnDeactivate(e);
            if (NeedCloseOnLostFocus())
                Close(false);
        }

        /// <summary>Plain text of a description that may hold the simple HTML tags of the parsers.</summary>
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
