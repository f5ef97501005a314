/*
 * Groups the text changes that apply to one file.
 */
using System.Collections.Generic;
using System.Linq;

namespace Veldevik.Common.TypeScript.Types
{
    public class FileTextChanges
    {
        public FileTextChanges(string fileName, IEnumerable<TextChange> textChanges)
        {
            FileName = fileName;
            // Copied into an array; a null sequence makes ToArray throw.
            TextChanges = textChanges.ToArray();
        }

        public string FileName { get; }

        public TextChange[] TextChanges { get; }
    }
}
