namespace Veldevik.ExtensibilityStudio.Deployment.VersionedNaming
{
    /// <summary>
    /// Options of one reference-fixing run. The first commit only passes them through
    /// ReferencesFixerAgent; no agent reads one yet.
    /// </summary>
    public class AssemblyReferencesFixerOptions
    {
    }
}
