using System;
using System.Collections.Generic;

namespace Veldevik.FormDesigner.WinForms;

/// <summary>
/// An exception which is thrown when a designer loading compiler error occurs.
/// </summary>
/// <seealso cref="Exception" />
public class DesignerLoadingCompilerErrorsException : Exception
{
    /// <summary>
    /// Initializes a new instance of the <see cref="DesignerLoadingCompilerErrorsException"/>
    /// class.
    /// </summary>
    /// <param name="errors">The compiler errors.</param>
    public DesignerLoadingCompilerErrorsException(
        IEnumerable<DesignerCompilerError> errors)
    {
        // The sequence is stored as given and not copied, so a lazy enumerable is evaluated each
        // time it is read.
        CompilerErrors = errors;
    }

    /// <summary>
    /// Gets the compiler errors.
    /// </summary>
    public IEnumerable<DesignerCompilerError> CompilerErrors
    {
        get;
        private set;
    }
}
