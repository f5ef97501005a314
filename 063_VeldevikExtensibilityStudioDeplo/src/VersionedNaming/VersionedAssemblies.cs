namespace Veldevik.ExtensibilityStudio.Deployment.VersionedNaming
{
    /// <summary>
    /// The assemblies whose references the fixer agents rewrite to their versioned names. The first
    /// commit only passes it through ReferencesFixerAgent; no agent reads it yet.
    /// </summary>
    public class VersionedAssemblies
    {
    }
}
