/*
 * Immutable record of an applicable refactoring: name, description, inlineable flag and the
 * actions it offers.
 */
using System.Collections.Generic;
using System.Linq;
using Veldevik.Common.TypeScript.Helpers;

namespace Veldevik.Common.TypeScript.Types
{
    public class ApplicableRefactorInfo
    {
        public ApplicableRefactorInfo(
            string name, string description, bool inlineable, IEnumerable<RefactorActionInfo> actions)
        {
            Name = name;
            Description = description;
            Inlineable = inlineable;
            // Null stays null; any other sequence is copied into an array, so later changes to the
            // source don't reach Actions.
            Actions = actions == null
                ? null
                : actions.ToArray();
        }

        public string Name { get; }

        public string Description { get; }

        public bool Inlineable { get; }

        public RefactorActionInfo[] Actions { get; }
    }
}
