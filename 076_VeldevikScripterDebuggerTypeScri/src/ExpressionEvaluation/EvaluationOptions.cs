/*
 * Flags the caller passes to the factory when a provider is chosen.
 */
using System;

namespace Veldevik.Scripter.Debugger.TypeScript.ExpressionEvaluation
{
    [Flags]
    internal enum EvaluationOptions
    {
        None = 0,
        LegacyAllMembersMode = 1
    }
}
