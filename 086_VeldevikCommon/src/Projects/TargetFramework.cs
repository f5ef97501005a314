/*
 * A target framework moniker such as "net48", "net10.0" or "net10.0-android".
 */
using System;

namespace Veldevik.Common.Projects.DotNet
{
    public class TargetFramework
    {
        public TargetFramework(string moniker)
        {
            Moniker = moniker;
            int dash = moniker.IndexOf('-');
            if (dash >= 0)
                OS = moniker.Substring(dash + 1);
        }

        public string Moniker { get; }

        /// <summary>
        /// The platform part of the moniker ("windows", "android" ...), or null.
        /// </summary>
        public string OS { get; }

        /// <summary>
        /// Whether the moniker names .NET (Core) or .NET Standard rather than .NET Framework: "net" followed
        /// by a version with a dot ("net10.0"), "netcoreapp..." or "netstandard...".
        /// </summary>
        public bool IsDotNetCore
        {
            get
            {
                string m = Moniker.ToLowerInvariant();
                if (m.StartsWith("netcoreapp", StringComparison.Ordinal) || m.StartsWith("netstandard", StringComparison.Ordinal))
                    return true;
                int dash = m.IndexOf('-');
                string version = (dash >= 0 ? m.Substring(0, dash) : m).Substring(3);
                return m.StartsWith("net", StringComparison.Ordinal) && version.Contains(".");
            }
        }

        public override string ToString() => Moniker;
    }
}
