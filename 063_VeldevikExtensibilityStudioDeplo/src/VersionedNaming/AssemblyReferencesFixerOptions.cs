namespace Veldevik.ExtensibilityStudio.Deployment.VersionedNaming
{
    /// <summary>
    /// Options of one reference-fixing run. They are only passed through
    /// ReferencesFixerAgent; no agent reads one yet.
    /// </summary>
    public class AssemblyReferencesFixerOptions
    {
    }
}
