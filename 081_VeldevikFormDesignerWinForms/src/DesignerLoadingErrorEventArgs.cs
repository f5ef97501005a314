using System;
using System.Collections.Generic;
using System.Collections;
using System.Dynamic;

namespace Veldevik.FormDesigner.WinForms
{
/// <summary>
/// Provides data for the <see cref="EditorFormDesigner.DesignerLoadingError" />,
/// <see cref="WizardFormDesigner.DesignerLoadingError" /> events.
/// </summary>
public class DesignerLoadingErrorEventArgs : EventArgs
{
    /// <summary>
    /// Initializes a new instance of the <see cref="DesignerLoadingErrorEventArgs" /> class
    /// with the specified collection of errors which occurred while
    /// preparing the designer for loading the form.
    /// </summary>
    /// <param name="errors">The designer loading errors.</param>
    public DesignerLoadingErrorEventArgs(IEnumerable<DesignerCompilerError> errors)
    {
        // With this constructor Message stays null; with the string constructor Errors stays null.
        // Callers need to check which one is set.
        Errors = errors;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="DesignerLoadingErrorEventArgs" /> class
    /// with the specified error message which occurred while
    /// preparing the designer for loading the form.
    /// </summary>
    /// <param name="message">The designer loading error message.</param>
    public DesignerLoadingErrorEventArgs(string message)
    {
        Message = message;
    }

    /// <summary>
    /// Gets the collection of errors which occurred while preparing
    /// the designer for loading the form.
    /// </summary>
    /// <value>
    /// A collection of <see cref="DesignerCompilerError" /> describing the errors that occurred.
    /// </value>
    public IEnumerable<DesignerCompilerError> Errors
    {
        get;
        private set;
    }

    /// <summary>
    /// Gets the error message which occurred while preparing
    /// the designer for loading the form.
    /// </summary>
    public string Message { get; private set; }
}
}
