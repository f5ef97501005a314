/*
 * Tells ExtendedLicenseManager where to take a licence from: a loaded licence file and/or folders to search.
 */
namespace Veldevik.Common.License
{
    public class LicenseValidationInfo
    {
        public LicenseFile LicenseFile { get; set; }

        public string[] SearchPaths { get; set; }
    }
}
