using System;

namespace Veldevik.FormDesigner.WinForms
{
/// <summary>
/// Represents a set of event data for <see cref="EditorFormDesigner.NavigateToUserMethodRequested" />
/// and <see cref="WizardFormDesigner.NavigateToUserMethodRequested" /> events.
/// </summary>
public class NavigateToUserMethodRequestedEventArgs : EventArgs
{
    /// <summary>
    /// Only this assembly can create these event args. A null lineNumber means the method was not
    /// editable.
    /// </summary>
    internal NavigateToUserMethodRequestedEventArgs(string methodName, int? lineNumber)
    {
        MethodName = methodName;
        LineNumber = lineNumber;
    }

    /// <summary>
    /// Gets the line number corresponding to the beginning of the method.
    /// </summary>
    /// <value>If <c>null</c>, corresponding method was not editable.</value>
    public int? LineNumber
    {
        get;
        private set;
    }

    /// <summary>
    /// Gets the name of the user method.
    /// </summary>
    public string MethodName
    {
        get;
        private set;
    }
}
}
