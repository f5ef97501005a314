/*
 * Holds one shared instance per supported framework, plus arrays that group those instances: all
 * four, the .NET Framework one alone, and the three .NET ones.
 */
namespace Veldevik.ExtensibilityStudio.Deployment.NuGet.Packages
{
    public static class TargetFrameworks
    {
        public static readonly TargetFramework DotNet4_62 = new TargetFramework("net462", ".NETFramework4.6.2");
        /// <summary>
        /// The .NET monikers carry the "-windows" platform suffix, which MonikerWithoutPlatform
        /// removes, so "net6.0-windows" becomes "net6.0"; the .NET Framework moniker has no suffix.
        /// </summary>
        public static readonly TargetFramework DotNetCore6_0 = new TargetFramework("net6.0-windows", ".net6.0");
        public static readonly TargetFramework DotNetCore7_0 = new TargetFramework("net7.0-windows", ".net7.0");
        public static readonly TargetFramework DotNetCore8_0 = new TargetFramework("net8.0-windows", ".net8.0");
    }

    public static class TargetFrameworkSets
    {
        /// <summary>
        /// The sets hold the same instances as TargetFrameworks, not new ones, and All lists AllFx
        /// followed by AllDotNetCore in that order.
        /// </summary>
        public static readonly TargetFramework[] All = new[]
        {
            TargetFrameworks.DotNet4_62,
            TargetFrameworks.DotNetCore6_0,
            TargetFrameworks.DotNetCore7_0,
            TargetFrameworks.DotNetCore8_0
        };

        public static readonly TargetFramework[] AllFx = new[]
        {
            TargetFrameworks.DotNet4_62,
        };


        public static readonly TargetFramework[] AllDotNetCore = new[]
        {
            TargetFrameworks.DotNetCore6_0,
            TargetFrameworks.DotNetCore7_0,
            TargetFrameworks.DotNetCore8_0
        };
    }
}
