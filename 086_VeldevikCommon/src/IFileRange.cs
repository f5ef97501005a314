/*
 * A range inside a named file, with the text of its line.
 */
namespace Veldevik.Common
{
    public interface IFileRange : IRange
    {
        string FileName { get; set; }

        string SourceText { get; set; }
    }
}
