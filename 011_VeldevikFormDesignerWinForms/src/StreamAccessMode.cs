namespace Veldevik.FormDesigner.WinForms
{
    /// <summary>
    /// Whether a form file's stream is opened for reading or for writing.
    /// </summary>
    public enum StreamAccessMode
    {
        Read,
        Write,
    }

    /// <summary>
    /// Which code of a form a parser is reading.
    /// </summary>
    public enum DesignCodeType
    {
        User,
        Designer,
        GlobalUsing,
        Resources,
    }

    /// <summary>
    /// Opens the user code of a form for reading.
    /// </summary>
    public delegate System.IO.Stream OpenStreamForReadingDelegate();

    /// <summary>
    /// Inserts text into the user code of a form.
    /// </summary>
    public delegate void InsertTextIntoCodeDelegate(FormDesignerTextSourceOperations.TextInsertionOperation[] operations);

    /// <summary>
    /// Replaces text in the designer code of a form.
    /// </summary>
    public delegate void ReplaceTextInCodeDelegate(FormDesignerTextSourceOperations.TextReplacementOperation[] operations);
}
