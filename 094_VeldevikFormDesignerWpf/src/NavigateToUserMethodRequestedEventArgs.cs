using System;

namespace Veldevik.FormDesigner.Wpf
{
    /// <summary>
    /// Asks the host to show a method of the code-behind (by name, and by zero-based line when known).
    /// </summary>
    public class NavigateToUserMethodRequestedEventArgs : EventArgs
    {
        public NavigateToUserMethodRequestedEventArgs(string methodName, int? lineNumber)
        {
            MethodName = methodName;
            LineNumber = lineNumber;
        }

        public string MethodName { get; }

        public int? LineNumber { get; }
    }
}
