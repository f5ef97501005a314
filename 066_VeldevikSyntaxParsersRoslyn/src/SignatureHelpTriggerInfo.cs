/*
 * Holds the two values that describe why signature help was requested: the Roslyn trigger reason
 * and, when one applies, the typed character.
 */
using Microsoft.CodeAnalysis.SignatureHelp;

namespace Veldevik.Syntax.Parsers.Roslyn
{
    /// <summary>
    /// Signature help trigger info structure.
    /// </summary>
    public struct SignatureHelpTriggerInfo
    {
        /// <summary>
        /// Gets or sets trigger reason.
        /// </summary>
        public SignatureHelpTriggerReason TriggerReason
        {
            get;
            set;
        }

        /// <summary>
        /// Trigger character.
        /// </summary>
        public char? TriggerCharacter
        {
            // Null means no character is recorded.
            get;
            set;
        }
    }
}
