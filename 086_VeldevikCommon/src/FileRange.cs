/*
 * A range inside a named file, with the text of its line.
 */
using System.Drawing;

namespace Veldevik.Common
{
    public class FileRange : Range, IFileRange
    {
        public FileRange()
        {
        }

        public FileRange(Point startPoint, Point endPoint, string fileName, string sourceText)
            : base(startPoint, endPoint)
        {
            FileName = fileName;
            SourceText = sourceText;
        }

        public string FileName { get; set; }

        public string SourceText { get; set; }
    }
}
