/*
 * Immutable edit action: description, per-file text changes and optional commands.
 */
using System.Collections.Generic;
using System.Linq;

namespace Veldevik.Common.TypeScript.Types
{
    public class CodeAction
    {
        public CodeAction(
            string description, IEnumerable<FileTextChanges> changes, IEnumerable<CodeActionCommand> commands)
        {
            Description = description;
            // changes must not be null, as ToArray throws on null; commands may be null and then
            // stays null.
            Changes = changes.ToArray();
            Commands = commands == null
                ? null
                : commands.ToArray();
        }

        public string Description { get; }

        public FileTextChanges[] Changes { get; }

        public CodeActionCommand[] Commands { get; }
    }
}
