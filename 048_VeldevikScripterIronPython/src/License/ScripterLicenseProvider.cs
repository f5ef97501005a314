/*
 * The licence provider ScriptRun names in its [LicenseProvider] attribute: a licence is granted only
 * for a signed licence file of the IronPython scripter product (see NetLicenseProvider).
 */
using Veldevik.Common.License;

namespace Veldevik.Scripter.IronPython.License
{
    public class ScripterLicenseProvider : NetLicenseProvider
    {
        protected override string Product => "VeldeVik Scripter for IronPython 3";

        protected override LicenseKind LicenseKind => LicenseKind.Scripter;
    }
}
