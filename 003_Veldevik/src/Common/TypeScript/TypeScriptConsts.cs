namespace Veldevik.Common.TypeScript;

/// <summary>
/// Contains constants for controls in this library.
/// </summary>
public class TypeScriptConsts
{
}
