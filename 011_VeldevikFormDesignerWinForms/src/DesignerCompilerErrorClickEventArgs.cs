using System;

namespace Veldevik.FormDesigner.WinForms;

/// <summary>
/// A class providing data for the <see cref="FormDesignerViewBase.CompilerErrorClick" />
/// event.
/// </summary>
public class DesignerCompilerErrorClickEventArgs : EventArgs
{
    /// <summary>
    /// Initializes a new instance of the <see cref="DesignerCompilerErrorClickEventArgs"/>
    /// class.
    /// </summary>
    /// <param name="error">The designer error.</param>
    public DesignerCompilerErrorClickEventArgs(DesignerCompilerError error)
    {
        Error = error;
    }

    /// <summary>
    /// Gets the designer error that is clicked.
    /// </summary>
    public DesignerCompilerError Error { get; private set; }
}
