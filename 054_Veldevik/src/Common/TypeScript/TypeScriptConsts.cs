namespace Veldevik.Common.TypeScript
{
/// <summary>
/// File constant values
/// </summary>
public class TypeScriptConsts
    {
    }
}
