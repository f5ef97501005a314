namespace Veldevik.Editor.Common
{
    /// <summary>
    /// How a form file opens from the project explorer: its code, or its designer.
    /// </summary>
    public enum FormOpenMode
    {
        Code,
        Design,
    }
}
