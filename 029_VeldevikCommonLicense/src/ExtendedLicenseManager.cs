namespace Veldevik.Common.License
{
    using System;
    using System.IO;
    using System.Reflection;
    using System.Web;
    using System.Xml;

    /// <summary>
    /// Provides methods to get the license.
    /// </summary>
    public class ExtendedLicenseManager
    {
        /// <summary>
        /// Gets the license of an assembly.
        /// </summary>
        /// <param name="publicKey">The public key used to verify the license.</param>
        /// <returns>The license of the assembly.</returns>
        public static ExtendedLicense GetLicense(string publicKey)
        {
            return GetLicense(null, null, null, publicKey);
        }

        /// <summary>
        /// Searches a license in the license folders.  If no files are found an empty license object is returned.  The computer that calls this method can use the license to do a trial request.  The implementation will require checking whether ExtendedLicense.IsEmpty returns true.
        /// </summary>
        /// <param name="type">The Type to which the license applies to.</param>
        /// <param name="instance">The instance object that is requesting the license.</param>
        /// <returns>The requested license.</returns>
        public static ExtendedLicense GetLicense(Type type, object instance)
        {
            return GetLicense(type, instance, null, null);
        }

        /// <summary>
        /// Gets the license based on LicenseValidationInfo class.
        /// </summary>
        /// <param name="type">The Type to which the license applies to.</param>
        /// <param name="instance">The instance object that is requesting the license.</param>
        /// <param name="info">The license validation information.</param>
        /// <returns>The requested license.</returns>
        public static ExtendedLicense GetLicense(Type type, object instance, LicenseValidationInfo info)
        {
            return GetLicense(type, instance, info, null);
        }

        /// <summary>
        /// Gets the license for a given type.
        /// </summary>
        /// <param name="type">The type to get the license for.</param>
        /// <param name="publicKey">The public key used to verify the license</param>
        /// <param name="instance">The instance object that is requesting the license.</param>
        /// <returns>The license for the given type</returns>
        public static ExtendedLicense GetLicense(Type type, object instance, string publicKey)
        {
            return GetLicense(type, instance, null, publicKey);
        }

        /// <summary>
        /// Gets the given license.
        /// </summary>
        /// <param name="type">The type to get the license from.</param>
        /// <param name="instance">The instance object that is requesting the license.</param>
        /// <param name="info">The license request.</param>
        /// <param name="publicKey">The public key used to verify the license.</param>
        /// <returns>The license object with the license information.</returns>
        public static ExtendedLicense GetLicense(Type type, object instance, LicenseValidationInfo info, string publicKey)
        {
            ExtendedLicense license = null;

            license = new ExtendedLicense();

            if (string.IsNullOrEmpty(publicKey))
            {
                license.PublicKey = GetEmbeddedPublicKey(type);
            }
            else
            {
                license.PublicKey = publicKey;
            }

            license.SetTypeAndInstance(type, instance);

            if (info == null)
            {
                // the info is null, not required, so search files by using the executing assembly
                string fileName = SearchFile();
                if (!string.IsNullOrEmpty(fileName))
                {
                    var doc = new XmlDocument();
                    doc.Load(fileName);
                    license.FromXmlString(doc.OuterXml);
                }
            }
            else
            {
                // the info is not null, so check if we have a license file and load it
                if (info.LicenseFile != null)
                {
                    license.FromLicenseFile(info.LicenseFile);
                }

                // search in the directories indicated
                if (info.SearchPaths != null && info.SearchPaths.Length > 0)
                {
                    foreach (var path in info.SearchPaths)
                    {
                        DirectoryInfo di = new DirectoryInfo(path);
                        foreach (var file in di.GetFiles())
                        {
                            if (file.Extension == ".lic")
                            {
                                string fullPath = file.FullName;

                                // found a license
                                LicenseFile lf = new LicenseFile(fullPath);
                                license.FromLicenseFile(lf);

                                break;
                            }
                        }
                    }
                }
            }

            return license;
        }

        /// <summary>
        /// Replaces the license in the current physical application with the indicated content.  If previous license exists, it gets deleted and a new license is created with the indicated content.
        /// </summary>
        /// <param name="content">The XML content to write in the license file.</param>
        public static void SaveNewFile(string content)
        {
            SaveNewFile(content, null);
        }

        /// <summary>
        /// Replaces the license in the current physical application with the indicated content.  If previous license exists, it gets deleted and a new license is created with the indicated content.
        /// </summary>
        /// <param name="content">The XML content to write in the license file.</param>
        /// <param name="path">The path to write the license file.</param>
        public static void SaveNewFile(string content, string path)
        {
            string folder = path;

            // if folder parameter is null, use the default
            if (string.IsNullOrEmpty(folder))
            {
                if (HttpContext.Current != null)
                {
                    // check if it is a web application.
                    HttpContext context = HttpContext.Current;
                    folder = context.Server.MapPath("~/App_Data");
                }
                else
                {
                    string path2 = Assembly.GetExecutingAssembly().Location;
                    folder = Path.GetDirectoryName(path2);
                }
            }

            DirectoryInfo folderInfo = new DirectoryInfo(folder);

            // delete existing licenses
            foreach (var file in folderInfo.GetFiles())
            {
                if (file.Extension == ".lic")
                {
                    file.Delete();
                }
            }

            // save the new license
            using (StreamWriter sw = new StreamWriter(File.Create(folderInfo.FullName + @"\license.lic")))
            {
                sw.WriteLine(content);
            }
        }

        /// <summary>
        /// This function reads the public key from a license file embedded as an assembly resource.
        /// </summary>
        /// <param name="type">The type to get the embedded license from.</param>
        /// <returns>The public key used in the embedded license</returns>
        private static string GetEmbeddedPublicKey(Type type)
        {
            string result = null;
            var stream = GetEmbeddedFile(type, "runtime.lic");
            if (stream != null)
            {
                var sr = new System.IO.StreamReader(stream);
                string content = sr.ReadToEnd();
                sr.Close();
                result = content;
            }

            return result;
        }

        /// <summary>
        /// This function searches for an embedded file in the assembly of the type.
        /// </summary>
        /// <param name="type">The type to search the license file from.</param>
        /// <param name="fileName">The license file to search for.</param>
        /// <returns>The Stream of the embedded file.</returns>
        private static Stream GetEmbeddedFile(Type type, string fileName)
        {
            Stream result = null;
            foreach (string s in type.Assembly.GetManifestResourceNames())
            {
                if (s.EndsWith(fileName))
                {
                    result = type.Assembly.GetManifestResourceStream(s);
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Searches a license in the application folder and then in the license folder.
        /// </summary>
        /// <returns>The license file.</returns>
        private static string SearchFile()
        {
            string result = string.Empty;
            string folder = string.Empty;

            // if it's web application, try to get the license from its App_Data folder
            if (HttpContext.Current != null)
            {
                // check if it is a web application.
                HttpContext context = HttpContext.Current;
                folder = context.Server.MapPath("~/App_Data");
            }
            else
            {
                string path = Assembly.GetExecutingAssembly().Location;
                folder = Path.GetDirectoryName(path);
            }

            result = FindFileLocation(folder);

            // if no result, then search in the default license folder
            if (string.IsNullOrEmpty(result))
            {
                string dir = LicenseActivator.GetLicenseFolder();
                if (Directory.Exists(dir))
                {
                    result = FindFileLocation(dir);
                }
            }

            return result;
        }

        /// <summary>
        /// Searches a folder for a license file.
        /// </summary>
        /// <param name="dir">Directory to search.</param>
        /// <returns>The license file location.</returns>
        private static string FindFileLocation(string dir)
        {
            string result = string.Empty;
            try
            {
                DirectoryInfo folderInfo = new DirectoryInfo(dir);
                foreach (var file in folderInfo.GetFiles())
                {
                    if (file.Extension == ".lic")
                    {
                        result = file.FullName;
                        break;
                    }
                }
            }
            catch
            {
            }

            return result;
        }
    }
}
