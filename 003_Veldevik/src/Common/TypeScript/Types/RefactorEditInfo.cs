/*
 * Immutable result of applying a refactoring: per-file changes, a file name with a position, and
 * optional commands.
 */
using System.Collections.Generic;
using System.Linq;

namespace Veldevik.Common.TypeScript.Types
{
    public class RefactorEditInfo
    {
        public RefactorEditInfo(
            IEnumerable<FileTextChanges> changes, string fileName, int position, IEnumerable<CodeActionCommand> commands)
        {
            // Both sequences accept null and keep it; non-null ones are copied into arrays.
            Changes = changes == null
                ? null
                : changes.ToArray();
            FileName = fileName;
            // Stored as given; there is no range check.
            Position = position;
            Commands = commands == null
                ? null
                : commands.ToArray();
        }

        public FileTextChanges[] Changes { get; }

        public string FileName { get; }

        public int Position { get; }

        public CodeActionCommand[] Commands { get; }
    }
}
