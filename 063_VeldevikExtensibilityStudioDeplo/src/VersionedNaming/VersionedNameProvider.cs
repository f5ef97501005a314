namespace Veldevik.ExtensibilityStudio.Deployment.VersionedNaming
{
    /// <summary>
    /// Gives the fixer agents the versioned name of an assembly. It is only handed to
    /// ReferencesFixerAgent; no agent asks it for a name yet.
    /// </summary>
    public class VersionedNameProvider
    {
    }
}
