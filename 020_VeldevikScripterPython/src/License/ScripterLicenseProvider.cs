/*
 * The licence provider ScriptRun names in its [LicenseProvider] attribute: a licence is granted only
 * for a signed licence file of the Python scripter product (see NetLicenseProvider).
 */
using Veldevik.Common.License;

namespace Veldevik.Scripter.Python.License
{
    public class ScripterLicenseProvider : NetLicenseProvider
    {
        protected override string Product => "VeldeVik Scripter for Python";

        protected override LicenseKind LicenseKind => LicenseKind.Scripter;
    }
}
