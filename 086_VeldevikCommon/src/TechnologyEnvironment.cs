/*
 * The technology a script or project targets; chooses the default assemblies it references.
 */
namespace Veldevik.Common
{
    public enum TechnologyEnvironment
    {
        /// <summary>The base system assemblies only.</summary>
        System,
        WindowsForms,
        Wpf,
        WpfAndWindowsForms,
        /// <summary>.NET Framework assemblies.</summary>
        NetFramework,
        /// <summary>.NET (Core) assemblies.</summary>
        NetCore,
        NetStandard,
        // Mobile platforms (006 detects them from a project's target framework OS).
        Android,
        iOS,
        MacCatalyst,
    }
}
