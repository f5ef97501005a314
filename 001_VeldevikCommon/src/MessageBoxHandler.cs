using System;
using MitaVo;

namespace Veldevik.Common
{
    /// <summary>
    /// Displays a message window, also known as a dialog box, which presents
    /// a message to the user and optionally a caption.
    /// </summary>
    public class MessageBoxHandler
    {
        /// <summary>
        /// The static constructor subscribes OnError only once, on the first use of this type; Init
        /// exists so callers can force that subscription before any error is reported.
        /// </summary>
        static MessageBoxHandler()
        {
            ErrorHandler.OnError += OnError;
        }

        /// <summary>
        /// Initializes this class. Calling this method is optional.
        /// </summary>
        public static void Init()
        {
        }

        /// <summary>
        /// Handles <see cref="ErrorHandler.OnError"/> event. 
        /// </summary>
        /// <param name="e">Error information to display.</param>
        public static void OnError(ErrorEventArgs e)
        {
            // A null caption is turned into an empty string; the message box is always shown with
            // an OK button and the error icon.
            Show(e.Message, e.Caption ?? string.Empty, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Displays a message box with specified text.
        /// </summary>
        /// <param name="message">A string that specifies the text to display.</param>
        /// <param name="onClose">An action that should be performed when window closes.</param>
        public static void Show(string message, Action<DialogResult>? onClose = null)
        {
            // The optional close callback is adapted to the toolkit delegate; when it is null the
            // adapter still exists and just does nothing.
            UI.MessageBox.Show(message, ToDelegate(onClose));
        }

        /// <summary>
        /// Displays a message box with specified text and caption.
        /// </summary>
        /// <param name="message">A string that specifies the text to display.</param>
        /// <param name="caption">A string that specifies the caption to display.</param>
        /// <param name="onClose">An action that should be performed when window closes.</param>
        public static void Show(string message, string caption, Action<DialogResult>? onClose = null)
        {
            UI.MessageBox.Show(message, caption, ToDelegate(onClose));
        }

        /// <summary>
        /// This overload shows the box with the given owner window as its parent.
        /// </summary>
        public static void Show(Window owner, string message, string caption, Action<DialogResult>? onClose = null)
        {
            UI.MessageBox.Show(owner, message, caption, ToDelegate(onClose));
        }

        /// <summary>
        /// Displays a message box with specified text, caption, and buttons.
        /// </summary>
        /// <param name="message">A string that specifies the text to display.</param>
        /// <param name="caption">A string that specifies the caption to display.</param>
        /// <param name="buttons">A <see cref="MessageBoxButtons"/> value that specifies which buttons to display.</param>
        /// <param name="onClose">An action that should be performed when window closes.</param>
        public static void Show(
            string message,
            string caption,
            MessageBoxButtons buttons,
            Action<DialogResult>? onClose = null)
        {
            UI.MessageBox.Show(message, caption, buttons, ToDelegate(onClose));
        }

        /// <summary>
        /// Displays a message box with specified text, caption, buttons, and icon.
        /// </summary>
        /// <param name="message">A string that specifies the text to display.</param>
        /// <param name="caption">A string that specifies the caption to display.</param>
        /// <param name="buttons">A <see cref="MessageBoxButtons"/> value that specifies which buttons to display.</param>
        /// <param name="icon">A <see cref="MessageBoxIcon"/> value that specifies the icon to display.</param>
        /// <param name="onClose">An action that should be performed when window closes.</param>
        public static void Show(
            string message,
            string caption,
            MessageBoxButtons buttons,
            MessageBoxIcon icon,
            Action<DialogResult>? onClose = null)
        {
            UI.MessageBox.Show(message, caption, buttons, icon, ToDelegate(onClose));
        }

        /// <summary>
        /// Displays a message box with specified text, caption, buttons, and icon.
        /// </summary>
        /// <param name="owner">A <see cref="Window"/> that represents the owner window of the message box.</param>
        /// <param name="message">A string that specifies the text to display.</param>
        /// <param name="caption">A string that specifies the caption to display.</param>
        /// <param name="buttons">A <see cref="MessageBoxButtons"/> value that specifies which buttons to display.</param>
        /// <param name="icon">A <see cref="MessageBoxIcon"/> value that specifies the icon to display.</param>
        /// <param name="onClose">An action that should be performed when window closes.</param>
        public static void Show(Window owner, string message, string caption, MessageBoxButtons buttons,
            MessageBoxIcon icon, Action<DialogResult>? onClose = null)
        {
            UI.MessageBox.Show(owner, message, caption, buttons, icon, ToDelegate(onClose));
        }

        /// <summary>
        /// Wraps the callback so the toolkit receives a non-null delegate every time; the callback
        /// receives only the Result from the close info.
        /// </summary>
        private static MessageBoxResultDelegate ToDelegate(Action<DialogResult>? value)
        {
            return (info) =>
            {
                // Null-conditional invoke: closing without a callback does nothing instead of
                // throwing.
                value?.Invoke(info.Result);
            };
        }
    }
}
