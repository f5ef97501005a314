using System.IO;

namespace Veldevik.FormDesigner.WinForms
{
/// <summary>
/// Represents an error occurring during compilation of designed code.
/// </summary>
public class DesignerCompilerError
{
    /// <summary>
    /// Initializes a new instance of the <see cref="DesignerCompilerError" /> class containing information
    /// about the source and cause of the designer compiler error.
    /// </summary>
    /// <param name="filePath">The path to the source file that caused the error.</param>
    /// <param name="lineNumber">The line number of the code containing the error.</param>
    /// <param name="characterNumber">The character number where the error occurred.</param>
    /// <param name="message">The description of the error that occurred.</param>
    public DesignerCompilerError(string filePath, int lineNumber, int characterNumber, string message)
    {
        FilePath = filePath;
        LineNumber = lineNumber;
        CharacterNumber = characterNumber;
        Message = message;
    }

    /// <summary>
    /// Gets the character number where the error occurred.
    /// </summary>
    /// <value>The character number of the character in the line that caused the error.</value>
    public int CharacterNumber
    {
        get;
        private set;
    }

    /// <summary>
    /// Gets the path to the source file that caused the error.
    /// </summary>
    /// <value>A path to the source file that resulted in a <see cref="DesignerCompilerError" />.</value>
    public string FilePath
    {
        get;
        private set;
    }

    /// <summary>
    /// Gets the line number of the code containing the error.
    /// </summary>
    /// <value>The line number of the code that caused the error.</value>
    public int LineNumber
    {
        get;
        private set;
    }

    /// <summary>
    /// Gets the description of the error that occurred.
    /// </summary>
    /// <value>A description of the error that occurred.</value>
    public string Message
    {
        get;
        private set;
    }

    /// <summary>
    /// Returns a string containing the source file name, line number, character number and the error
    /// description about the current <see cref="DesignerCompilerError" />.
    /// </summary>
    /// <returns>The string represented an object of the <see cref="DesignerCompilerError" /> class.</returns>
    public override string ToString()
    {
        // Only the file name is shown, not the directory. For example, "C:\p\Form1.cs" with line
        // 12, char 5 and message "x" gives "Form1.cs(12,5): x".
        return string.Format(
            "{0}({1},{2}): {3}",
            Path.GetFileName(FilePath),
            LineNumber,
            CharacterNumber,
            Message);
    }
}
}
