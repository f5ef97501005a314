/*
 * The licence provider ScriptRun names in its [LicenseProvider] attribute: a licence is granted only
 * for a signed licence file of the TypeScript scripter product (see NetLicenseProvider).
 */
using Veldevik.Common.License;

namespace Veldevik.Scripter.TypeScript.License
{
    public class ScripterLicenseProvider : NetLicenseProvider
    {
        protected override string Product => "VeldeVik Scripter for TypeScript";

        protected override LicenseKind LicenseKind => LicenseKind.Scripter;
    }
}
