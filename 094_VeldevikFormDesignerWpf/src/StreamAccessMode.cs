namespace Veldevik.FormDesigner.Wpf
{
    /// <summary>
    /// Whether a form file's stream is opened for reading or for writing.
    /// </summary>
    public enum StreamAccessMode
    {
        Read,
        Write,
    }
}
