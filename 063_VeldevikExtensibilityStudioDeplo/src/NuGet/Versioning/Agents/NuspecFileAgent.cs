/*
 * Rewrites .nuspec files line by line so that the package version element and matching dependency
 * version attributes carry the first three parts of the given version. The base class passes each
 * line to ProcessLine, which tries the package version pattern first and the dependency pattern
 * second. A line that matches neither pattern comes back unchanged.
 */
using System.IO;
using System.Text.RegularExpressions;

namespace Veldevik.ExtensibilityStudio.Deployment.NuGet.Versioning.Agents
{
    /// <summary>
    /// Stamps the version into a .nuspec package version and into version attributes of
    /// dependencies on VeldeVik.ExtensibilityStudio packages.
    /// </summary>
    internal class NuspecFileAgent : VersionApplicatorAgent
    {
        /// <summary>
        /// The lazy group stops at the first closing tag, so the element must open and close on one
        /// line; any &lt;version&gt; element on a line matches, wherever it sits in the file.
        /// </summary>
        private static readonly Regex packageVersionRegex =
            new Regex("<version>(?<version>.*?)<\\/version>", RegexOptions.CultureInvariant);

        /// <summary>
        /// The id must come before version with only whitespace between them, and the id prefix is
        /// matched case-sensitively.
        /// </summary>
        private static readonly Regex dependencyVersionRegex =
            new Regex("<dependency\\s+id\\s*=\\s*\"VeldeVik\\.ExtensibilityStudio\\.\\S+\"\\s+version\\s*=\\s*\"(?<version>.*?)\"",
                RegexOptions.CultureInvariant);

        public override bool IsFileSupported(FileInfo file)
        {
           // The extension is compared ordinally and without case, so ".NUSPEC" is accepted too.
           return Path.GetExtension(file.FullName).Equals(".nuspec", System.StringComparison.OrdinalIgnoreCase);
         }

        protected override string ProcessLine(string line, PackagesVersion packagesVersion)
        {
            string changedLine = TryFixLine(line, packageVersionRegex, packagesVersion);
            if (changedLine != null)
                return changedLine;

            changedLine = TryFixLine(line,  dependencyVersionRegex, packagesVersion);
            if (changedLine != null)
                return changedLine;

            return line;
        }

        private string TryFixLine(string line, Regex regex, PackagesVersion packagesVersion)
        {
            Match match = regex.Match(line);
            if (!match.Success)
                return null;

            Group versionGroup = match.Groups["version"];

            return line.Remove(versionGroup.Index, versionGroup.Length).Insert(versionGroup.Index, packagesVersion.Version.ToString(3));
        }
    }
}
