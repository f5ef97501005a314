using System;

namespace Veldevik.FormDesigner.WinForms
{
/// <summary>
/// Represents a set of event data for a click event in which a <see cref="DesignerCompilerError" />
/// reference is the event data.
/// </summary>
public class DesignerCompilerErrorClickEventArgs : EventArgs
{
    /// <summary>
    /// Initializes a new instance of the <see cref="DesignerCompilerErrorClickEventArgs" /> with
    /// the specified designer compiler error.
    /// </summary>
    /// <param name="error">The designer compiler error to use as event data.</param>
    public DesignerCompilerErrorClickEventArgs(DesignerCompilerError error)
    {
        Error = error;
    }

    /// <summary>
    /// Gets the <see cref="DesignerCompilerError" /> which was clicked.
    /// </summary>
    /// <value>
    /// A <see cref="DesignerCompilerError" /> object describing the designer compiler error
    /// that was clicked.
    /// </value>
    public DesignerCompilerError Error
    {
        get;
        private set;
    }
}
}
