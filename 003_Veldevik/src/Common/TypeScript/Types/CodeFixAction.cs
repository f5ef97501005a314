/*
 * CodeAction plus a fix identifier; the base constructor copies changes and commands.
 */
using System.Collections.Generic;

namespace Veldevik.Common.TypeScript.Types
{
    public class CodeFixAction : CodeAction
    {
        public CodeFixAction(
            string description, IEnumerable<FileTextChanges> changes, IEnumerable<CodeActionCommand> commands,
            object fixId)
            : base(description, changes, commands)
        {
            // Stored as given with no check; may be null.
            FixId = fixId;
        }

        public object FixId { get; }
    }
}
