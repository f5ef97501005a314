/*
 * Describes a target framework by moniker and display name. GetEqualityComponents yields only the
 * moniker, so the name takes no part in what the ValueObject base compares.
 */
using Veldevik.ExtensibilityStudio.Deployment.Utilities;
using System.Collections.Generic;

namespace Veldevik.ExtensibilityStudio.Deployment.NuGet.Packages
{
    public class TargetFramework : ValueObject
    {
        public TargetFramework(string moniker, string name)
        {
            Moniker = moniker;
            Name = name;
        }

        public string Moniker { get; }
        public string MonikerWithoutPlatform
        {
            get
            {
                // Removes every "-windows" in the moniker, so "net8.0-windows" gives "net8.0" and
                // "net462" is unchanged.
                return Moniker.Replace("-windows", ""); ;
            }
        }
        public string Name { get; }

        protected override IEnumerable<object> GetEqualityComponents()
        {
            yield return Moniker;
        }
    }
}
