namespace Veldevik.ExtensibilityStudio.Deployment.VersionedNaming
{
    /// <summary>
    /// Gives the fixer agents the versioned name of an assembly. The first commit only hands it to
    /// ReferencesFixerAgent; no agent asks it for a name yet.
    /// </summary>
    public class VersionedNameProvider
    {
    }
}
