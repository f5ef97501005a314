using System;

namespace Veldevik.Common
{
    /// <summary>
    /// Reports errors to whoever listens (MessageBoxHandler shows them in a message box).
    /// </summary>
    public static class ErrorHandler
    {
        public static event Action<ErrorEventArgs> OnError;

        public static void Error(Exception exception, string caption = null)
        {
            Error(exception.Message, caption);
        }

        public static void Error(string message, string caption = null)
        {
            OnError?.Invoke(new ErrorEventArgs(message, caption));
        }
    }

    public class ErrorEventArgs : EventArgs
    {
        public ErrorEventArgs(string message, string caption)
        {
            Message = message;
            Caption = caption;
        }

        public string Message { get; }

        public string Caption { get; }
    }
}
