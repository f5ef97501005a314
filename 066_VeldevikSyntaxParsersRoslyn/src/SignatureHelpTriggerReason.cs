/*
 * Why signature help was requested. Roslyn's Microsoft.CodeAnalysis.SignatureHelp.SignatureHelpTriggerReason
 * is internal to Microsoft.CodeAnalysis.Features, so the parser keeps its own with the same members;
 * declared in this namespace, it is the one SignatureHelpTriggerInfo binds to.
 */
namespace Veldevik.Syntax.Parsers.Roslyn
{
    /// <summary>
    /// Signature help trigger reason.
    /// </summary>
    public enum SignatureHelpTriggerReason
    {
        /// <summary>Signature help was asked for explicitly.</summary>
        InvokeSignatureHelpCommand,

        /// <summary>A character that starts or moves through an argument list was typed.</summary>
        TypeCharCommand,

        /// <summary>Signature help shown already is updated after the caret moved or text changed.</summary>
        RetriggerCommand,
    }
}
