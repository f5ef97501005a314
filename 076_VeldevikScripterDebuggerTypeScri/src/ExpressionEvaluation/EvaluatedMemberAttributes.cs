using System;

namespace Veldevik.Scripter.Debugger.TypeScript.ExpressionEvaluation
{
    /// <summary>
    /// Combine a scope flag (Instance or Static) with one or both visibility flags.
    /// </summary>
    [Flags]
    internal enum EvaluatedMemberAttributes
    {
        Instance = 1 << 0, // member is not Static
        Static = 1 << 1, // member is Static
        PublicAndProtected = 1 << 2, // member is Public or Protected
        PrivateAndInternal = 1 << 3, // member is Private or Internal
        All = Instance | Static | PublicAndProtected | PrivateAndInternal
    }
}
