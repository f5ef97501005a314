namespace Veldevik.Common.License
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Security.Cryptography;

    /// <summary>
    /// Provides license activation functionality.
    /// </summary>
    internal class LicenseActivator
    {
        /// <summary>
        /// Gets the license folder.
        /// </summary>
        /// <returns>The license folder.</returns>
        public static string GetLicenseFolder()
        {
            string licDir = Environment.GetEnvironmentVariable("VELDEVIK_STUDIO_LICENSE_DIRECTORY");
            if (string.IsNullOrEmpty(licDir))
            {
                return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\VeldeVikSoft\Licenses";
            }
            else
            {
                return licDir;
            }
        }

        /// <summary>
        /// Gets all the installed licenses in the computer.
        /// </summary>
        /// <returns>An IEnumerable of ExtendedLicense objects.</returns>
        public static IEnumerable<ExtendedLicense> GetAllInstalledLicenses()
        {
            string folder = LicenseActivator.GetLicenseFolder();
            if (Directory.Exists(folder))
            {
                DirectoryInfo folderInfo = new DirectoryInfo(folder);
                foreach (var file in folderInfo.GetFiles("*.lic"))
                {
                    ExtendedLicense l = new ExtendedLicense();
                    l.FromLicenseFile(new LicenseFile(file.FullName));
                    yield return l;
                }
            }
        }

        /// <summary>
        /// Searches a license with the specified serial number installed in the computer.
        /// </summary>
        /// <param name="serialNumber">The serial number of the license to search.</param>
        /// <returns>The license, if found.</returns>
        public static ExtendedLicense SearchLicense(string serialNumber)
        {
            string folder = GetLicenseFolder();
            IList<ExtendedLicense> licenses = new List<ExtendedLicense>();
            if (Directory.Exists(folder))
            {
                DirectoryInfo folderInfo = new DirectoryInfo(folder);
                foreach (var file in folderInfo.GetFiles("*.lic"))
                {
                    ExtendedLicense l = new ExtendedLicense();
                    l.FromLicenseFile(new LicenseFile(file.FullName));
                    if (string.Compare(l.SerialNumber, serialNumber, true) == 0 && l.StoredHardwareId == MachineProfile.GetHardwareId())
                    {
                        return l;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Searches the licenses with the specified serial number installed in the computer.
        /// </summary>
        /// <param name="serialNumber">The serial number of the license to search.</param>
        /// <returns>The licenses found.</returns>
        private static IList<ExtendedLicense> SearchLicenses(string serialNumber)
        {
            string folder = GetLicenseFolder();
            IList<ExtendedLicense> licenses = new List<ExtendedLicense>();
            if (Directory.Exists(folder))
            {
                DirectoryInfo folderInfo = new DirectoryInfo(folder);
                foreach (var file in folderInfo.GetFiles("*.lic"))
                {
                    ExtendedLicense l = new ExtendedLicense();
                    l.FromLicenseFile(new LicenseFile(file.FullName));
                    if (l.SerialNumber == serialNumber)
                    {
                        licenses.Add(l);
                    }
                }
            }

            return licenses;
        }
        /// <summary>
        /// Searches the licenses for the specified product installed in the computer.
        /// </summary>
        /// <param name="product">Product of the license to search.</param>
        /// <returns>The licenses found.</returns>
        private static IList<ExtendedLicense> SearchLicensesForProduct(string product)
        {
            string folder = GetLicenseFolder();
            IList<ExtendedLicense> licenses = new List<ExtendedLicense>();
            if (Directory.Exists(folder))
            {
                DirectoryInfo folderInfo = new DirectoryInfo(folder);
                foreach (var file in folderInfo.GetFiles("*.lic"))
                {
                    ExtendedLicense l = new ExtendedLicense();
                    l.FromLicenseFile(new LicenseFile(file.FullName));
                    if (l.GetProperty("Product") == product)
                    {
                        licenses.Add(l);
                    }
                }
            }

            return licenses;
        }

        /// <summary>
        /// Searches the available licenses installed in the computer.
        /// </summary>
        /// <returns>A collection of licenses installed in the computer.</returns>
        public static IList<ExtendedLicense> SearchLicenses()
        {
            string folder = GetLicenseFolder();
            IList<ExtendedLicense> licenses = new List<ExtendedLicense>();

            if (Directory.Exists(folder))
            {
                DirectoryInfo folderInfo = new DirectoryInfo(folder);
                foreach (var file in folderInfo.GetFiles("*.lic"))
                {
                    ExtendedLicense l = new ExtendedLicense();
                    l.FromLicenseFile(new LicenseFile(file.FullName));
                    licenses.Add(l);
                }
            }

            return licenses;
        }

        /// <summary>
        /// Activates a license.
        /// </summary>
        /// <param name="serialNumber">The serial number of the license to activate.</param>
        /// <returns>The activated license.</returns>
        public static ExtendedLicense ActivateLicense(string serialNumber)
        {
            ExtendedLicense license = new ExtendedLicense();
            license.PublicKey = LicenseConsts.PublicKey;
            license.Activate(serialNumber, true, "lic-" + serialNumber);
            return license;
        }

        /// <summary>
        /// Deactivates a license.
        /// </summary>
        /// <param name="product">The name of the product in the license.</param>
        /// <returns>True when the license get deactivates otherwise false.</returns>
        public static bool DeactivateLicenseForProduct(string product)
        {
            var licenses = SearchLicensesForProduct(product);
            if (licenses.Count == 0)
            {
                return false;
            }

            bool result = false;
            foreach (var license in licenses)
            {
                string fileName = license.LicenseFile.Location;
                bool isTrial = license.IsTrial;
                if (license.Deactivate())
                {
                    if (File.Exists(fileName))
                    {
                        File.Delete(fileName);
                    }

                    result = true;
                }

                // remove the config file beside the license file
                if (!isTrial)
                {
                    fileName = Path.ChangeExtension(fileName, ".config");
                    if (File.Exists(fileName))
                    {
                        File.Delete(fileName);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Deactivates a license.
        /// </summary>
        /// <param name="serialNumber">The serial number of the license to deactivate.</param>
        /// <returns>True when license gets deactivated otherwise false.</returns>
        public static bool DeactivateLicense(string serialNumber)
        {
            var licenses = SearchLicenses(serialNumber);
            if (licenses.Count == 0)
            {
                return false;
            }

            bool result = false;
            foreach (var license in licenses)
            {
                string fileName = license.LicenseFile.Location;
                bool isTrial = license.IsTrial;
                if (license.Deactivate())
                {
                    if (File.Exists(fileName))
                    {
                        File.Delete(fileName);
                    }

                    result = true;
                }

                // remove the config file beside the license file
                if (!isTrial)
                {
                    fileName = Path.ChangeExtension(fileName, ".config");
                    if (File.Exists(fileName))
                    {
                        File.Delete(fileName);
                    }
                }
            }

            return result;
        }
    }
}
