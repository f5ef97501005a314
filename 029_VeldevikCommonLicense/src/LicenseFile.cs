namespace Veldevik.Common.License
{
    using System;
    using System.Xml;

    /// <summary>
    /// The ExtendedLicense version 2 file object
    /// </summary>
    public class LicenseFile
    {
        private XmlDocument licenseContent;

        private string location;
        private string originalLocation;

        public string OriginalLocation
        {
            get
            {
                return this.originalLocation;
            }
        }

        /// <summary>
        /// Gets the location of the license file
        /// </summary>
        public string Location
        {
            get
            {
                return location;
            }
        }

        /// <summary>
        /// Gets the content of the license file
        /// </summary>
        internal XmlDocument LicenseContent
        {
            get
            {
                return this.licenseContent;
            }
        }

        /// <summary>
        /// Creates a new LicenseFile object
        /// </summary>
        public LicenseFile()
        {
            licenseContent = null;
        }

        /// <summary>
        /// Creates a new license file
        /// </summary>
        /// <param name="fileName">The file name</param>
        public LicenseFile(string fileName)
        {
            Load(fileName);
        }

        /// <summary>
        /// Loads the license from the XML string of the license
        /// </summary>
        /// <param name="content">The XML string of the license</param>
        public void FromXmlString(string content)
        {
            XmlDocument doc = new XmlDocument();
            try
            {
                doc.LoadXml(content);
            }
            catch (Exception ex)
            {
                throw new ExtendedLicenseException("The license file is not valid XML file", ex);
            }

            this.licenseContent = doc;
        }

        /// <summary>
        /// Gets the XML string of the license
        /// </summary>
        /// <returns>The XML string of the license</returns>
        public string ToXmlString()
        {
            if (this.licenseContent == null)
            {
                throw new ExtendedLicenseException("The license file has not been initalized. Please load a license file using the Load method");
            }

            return this.LicenseContent.OuterXml;
        }

        /// <summary>
        /// Saves the license file to the same location it was loaded
        /// </summary>
        public void Save()
        {
            if (string.IsNullOrEmpty(this.location))
            {
                throw new ExtendedLicenseException("The license file has not been initalized. Please load a license file using the Load method");
            }

            this.Save(this.location);
        }

        /// <summary>
        /// Saves the license file to the indicated location
        /// </summary>
        /// <param name="fileName">The file name to save the license file</param>
        public void Save(string fileName)
        {
            if (this.licenseContent == null)
            {
                throw new ExtendedLicenseException("The license file has not been initalized. Please load a license file using the Load method");
            }

            using (System.IO.StreamWriter sw = new System.IO.StreamWriter(System.IO.File.Create(fileName)))
            {
                sw.WriteLine(this.LicenseContent.OuterXml);
            }

            this.location = fileName;
        }

        /// <summary>
        /// Loads a license file from the indicated location
        /// </summary>
        /// <param name="fileName">The file name to load</param>
        public void Load(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentException("The parameter fileName cannot be empty", "fileName");
            }

            if (!System.IO.File.Exists(fileName))
            {
                throw new ExtendedLicenseException("The license file doesn't exists");
            }

            var doc = new XmlDocument();
            try
            {
                doc.Load(fileName);
            }
            catch (Exception ex)
            {
                throw new ExtendedLicenseException("The license file is not valid XML file", ex);
            }

            this.location = fileName;
            this.originalLocation = fileName;
            this.licenseContent = doc;
        }
    }
}
