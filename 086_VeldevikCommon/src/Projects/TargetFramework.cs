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

        /// <summary>The name shown in lists of frameworks: ".NET 10.0 (windows)", ".NET Framework 4.8", or the moniker.</summary>
        public string DisplayName
        {
            get
            {
                string m = Moniker.ToLowerInvariant();
                int dash = m.IndexOf('-');
                string head = dash >= 0 ? m.Substring(0, dash) : m;
                string os = OS != null ? " (" + OS + ")" : string.Empty;
                if (head.StartsWith("netstandard", StringComparison.Ordinal))
                    return ".NET Standard " + head.Substring(11) + os;
                if (head.StartsWith("netcoreapp", StringComparison.Ordinal))
                    return ".NET Core " + head.Substring(10) + os;
                if (head.StartsWith("net", StringComparison.Ordinal) && head.Length > 3 && char.IsDigit(head[3]))
                {
                    string version = head.Substring(3);
                    if (IsDotNetCore)
                        return ".NET " + version + os;
                    return ".NET Framework " + string.Join(".", version.ToCharArray()) + os;
                }

                return Moniker;
            }
        }

        public override string ToString() => Moniker;
    }
}
