using System;

namespace Veldevik.FormDesigner.WinForms;

/// <summary>
/// Provides data for the <see cref="FormDesignerViewBase.NavigateToUserMethodRequested"/>
/// event.
/// </summary>
public class NavigateToUserMethodRequestedEventArgs : EventArgs
{
    /// <summary>
    /// Initializes a new instance of the <see cref="NavigateToUserMethodRequestedEventArgs" />
    /// class.
    /// </summary>
    /// <param name="methodName">Name of the method.</param>
    /// <param name="lineNumber">The line number, or <c>null</c> if unavailable.</param>
    internal NavigateToUserMethodRequestedEventArgs(string methodName, int? lineNumber)
    {
        // The constructor is internal, so only this assembly raises this event; a null LineNumber
        // means the position is unknown.
        MethodName = methodName;
        LineNumber = lineNumber;
    }

    /// <summary>
    /// Gets the line number, or <c>null</c> if unavailable.
    /// </summary>
    public int? LineNumber
    {
        get;
        private set;
    }

    /// <summary>
    /// Gets the name of the method.
    /// </summary>
    public string MethodName
    {
        get;
        private set;
    }
}
