using System.Collections.Generic;

namespace Veldevik.FormDesigner.WinForms
{
/// <summary>
/// The different subclasses of this class correspond to different types of designer loading exceptions.
/// </summary>
public class DesignerLoadingCompilerErrorsException : System.Exception
{
    /// <summary>
    /// Initializes a new instance of the <see cref="DesignerLoadingCompilerErrorsException" /> class
    /// with specified errors.
    /// </summary>
    /// <param name="errors">The errors found during compilation.</param>
    public DesignerLoadingCompilerErrorsException(IEnumerable<DesignerCompilerError> errors)
    {
        // The collection is stored as given: not copied, not checked for null, and the exception
        // message is left as the default.
        CompilerErrors = errors;
    }

    /// <summary>
    /// Gets the errors found during compilation.
    /// </summary>
    /// <value>
    /// A collection of <see cref="DesignerCompilerError" /> describing the errors that occurred.
    /// </value>
    public IEnumerable<DesignerCompilerError> CompilerErrors
    {
        get;
        private set;
    }
}
}
