namespace Veldevik.Common.License
{
    using System;
    using System.Collections.Generic;
    using System.Security.Cryptography;
    using System.Security.Cryptography.Xml;
    using System.Xml;
    using System.Net;
    using System.Web;
    using System.Runtime.InteropServices;

    /// <summary>
    /// The ExtendedLicense class represents a license
    /// </summary>
    public class ExtendedLicense
    {
        private string serialNumber;

        private List<Property> properties;

        private List<Limit> limits;

        private string publicKey;

        private XmlDocument licenseContent;
        private Type licensedType;
        private string invalidReason;

        private object instanceObject;

        private IWebProxy proxy;

        private string apiUrl;

        private DateTime createdDate;
        private LicenseFile licenseFile;

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern IntPtr LoadLibraryExW(
            [MarshalAs(UnmanagedType.LPWStr)]
            string filename,
            IntPtr hFile,
            uint flags);

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern int FreeLibrary(IntPtr hModule);
        
        private bool iisIsAvailable;

        private bool sharepointIsAvailable;

        private bool disableSecureStorage;

        internal bool UseSecureStorage
        {
            get
            {
                return CheckForSecureStorage();
            }
        }

        internal LicenseState LicenseState
        {
            get
            {
                var storage = new SecureStorage(this);
                return storage.GetState();
            }
        }

        public string HardwareID
        {
            get
            {
                return GetHardwareId();
            }
        }

        /// <summary>
        /// Gets the license file
        /// </summary>
        public LicenseFile LicenseFile
        {
            get
            {
                return licenseFile;
            }
        }

        /// <summary>
        /// Gets the date when the license was created
        /// </summary>
        public DateTime CreatedDate
        {
            get
            {
                return this.createdDate;
            }
        }

        /// <summary>
        /// Gets the api used to validate the licenses
        /// </summary>
        public string ApiUrl
        {
            get
            {
                return this.apiUrl;
            }

            set
            {
                this.apiUrl = value;
            }
        }

        /// <summary>
        /// Gets the proxy used to connect to the API
        /// </summary>
        public IWebProxy Proxy
        {
            get
            {
                return this.proxy;
            }

            set
            {
                this.proxy = value;
            }
        }

        /// <summary>
        /// Gets the object that is loading the license
        /// </summary>
        public object InstanceObject
        {
            get
            {
                return this.instanceObject;
            }
        }



        /// <summary>
        /// Gets the reason why the license is invalid
        /// </summary>
        public string InvalidReason
        {
            get
            {
                return invalidReason;
            }

            set
            {
                invalidReason = value;
            }
        }

        /// <summary>
        /// Gets the Type the license belongs to
        /// </summary>
        public Type LicensedType
        {
            get
            {
                return this.licensedType;
            }
        }

        /// <summary>
        /// Gets or sets the public public that is used to verify the signature of the license
        /// </summary>
        public string PublicKey
        {
            get
            {
                return this.publicKey;
            }

            set
            {
                this.publicKey = value;
            }
        }

        /// <summary>
        /// Gets the limits for the license
        /// </summary>
        public List<Limit> Limits
        {
            get
            {
                return this.limits;
            }
        }

        /// <summary>
        /// Gets the properties associated to the license
        /// </summary>
        public List<Property> Properties
        {
            get
            {
                return this.properties;
            }
        }

        /// <summary>
        /// Gets the serial number of the license
        /// </summary>
        public string SerialNumber
        {
            get
            {
                return this.serialNumber;
            }
        }

        /// <summary>
        /// Gets whether the license has been activated
        /// </summary>
        public bool IsActivated
        {
            get
            {
                var activation = (LimitActivation)GetLimit("Activation");
                if (activation == null)
                {
                    return false;
                }

                return activation.IsActivated;
            }
        }

        /// <summary>
        /// Gets the hardware id embedded on the license
        /// </summary>
        public string StoredHardwareId
        {
            get
            {
                var activation = (LimitActivation)GetLimit("Activation");
                if (activation != null)
                {
                    return activation.HardwareId;
                }

                return HardwareID;
            }
        }

        /// <summary>
        /// Gets whether the subscription for the serial number is active
        /// </summary>
        public bool IsSubscriptionActive
        {
            get
            {
                var api = new LicenseSpotServer(ApiUrl, Proxy);
                var content = api.IsSubscriptionActive(this.serialNumber);
                content = this.HandleApiResponse(content);

                var doc = new XmlDocument();
                doc.LoadXml(content);
                return bool.Parse(doc.DocumentElement.ChildNodes[0].InnerText);
            }
        }

        /// <summary>
        /// Gets whether this is a subscription based license
        /// </summary>
        public bool IsSubscription
        {
            get
            {
                return GetLimit("Subscription") != null;
            }
        }

        /// <summary>
        /// Gets whether this is an activation based license
        /// </summary>
        public bool IsActivation
        {
            get
            {
                return GetLimit("Activation") != null;
            }
        }

        /// <summary>
        /// Gets whether this is a trial license
        /// </summary>
        public bool IsTrial
        {
            get
            {
                return GetLimit("Trial") != null || GetLimit("Time") != null;
            }
        }

        /// <summary>
        /// Gets whether this is a beta license
        /// </summary>
        public bool IsBeta
        {
            get
            {
                return GetLimit("Beta") != null;
            }
        }

        /// <summary>
        /// Gets whether this is a network license
        /// </summary>
        public bool IsNetwork
        {
            get
            {
                return GetLimit("Network") != null;
            }
        }

        /// <summary>
        /// Gets whether this license object is empty
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                return string.IsNullOrEmpty(this.SerialNumber);
            }
        }

        internal bool IisIsAvailable
        {
            get
            {
                return iisIsAvailable;
            }
        }

        internal bool SharePointIsAvailable
        {
            get
            {
                return sharepointIsAvailable;
            }
        }
        private void CheckIfSharePointIsAvailable()
        {
            sharepointIsAvailable = false;
        }

        private void CheckIfIISIsAvailable()
        {
            iisIsAvailable = false;
        }
        
        /// <summary>
        /// Creates a new license
        /// </summary>
        public ExtendedLicense()
        {
            this.properties = new List<Property>();
            this.limits = new List<Limit>();

            this.proxy = null;

            CheckIfIISIsAvailable();
            CheckIfSharePointIsAvailable();

            this.disableSecureStorage = false;
        }

        public void DisableSecureStorage()
        {
            this.disableSecureStorage = true;
        }

        /// <summary>
        /// Calculates the number of days remaining for the trial or 0 if not a trial license
        /// </summary>
        /// <returns>The number of days remaining for the trial or 0 if not a trial license</returns>
        public int TrialDaysRemaining()
        {
            int days = 0;

            if (this.IsTrial)
            {
                // get the limit
                var trialLimit = GetTrialLimit();
                days = trialLimit.EndDate.Subtract(Utility.LocalNow).Days;
            }

            return days;
        }

        private string HandleApiResponse(string content)
        {
            string result = string.Empty;
            var doc = new XmlDocument();
            try
            {
                doc.LoadXml(content);
            }
            catch
            {
                this.InvalidReason = "The license response has an invalid format";
                throw new ExtendedLicenseException(this.InvalidReason);
            }

            if (doc.DocumentElement.Attributes["stat"].Value == "ok")
            {
                result = doc.DocumentElement.InnerXml;
            }
            else
            {
                string message = doc.DocumentElement.ChildNodes[0].Attributes["msg"].Value;
                this.InvalidReason = message;
                result = doc.DocumentElement.ChildNodes[0].Attributes["code"].Value;
                throw new ExtendedLicenseException(this.InvalidReason);
            }

            return result;
        }

        internal string GetHardwareId()
        {
            string value = MachineProfile.GetHardwareId();
            return value;
        }

        /// <summary>
        /// Activates the license
        /// </summary>
        /// <returns>In case of success operation, returns the updated license, otherwise throws ExtendedLicenseException</returns>
        public string Activate()
        {
            return this.Activate(this.SerialNumber, true);
        }

        /// <summary>
        /// Activates the license
        /// </summary>
        /// <param name="serialNumber">The serial number of the license</param>
        /// <returns>In case of success operation, returns the updated license, otherwise throws ExtendedLicenseException</returns>
        public string Activate(string serialNumber)
        {
            return this.Activate(serialNumber, true);
        }

        /// <summary>
        /// Activates the license
        /// </summary>
        /// <param name="serialNumber">The serial number of the license</param>
        /// <param name="saveFile">Whether to save the license file in the license folder.</param>
        /// <returns>In case of success operation, returns the updated license, otherwise throws ExtendedLicenseException</returns>
        public string Activate(string serialNumber, bool saveFile)
        {
            return this.Activate(serialNumber, saveFile, "license");
        }

        public string GetContent(string serialNumber)
        {
            var api = new LicenseSpotServer(ApiUrl, Proxy);

            string hardwareId = GetHardwareId();

            return api.LicenseGetContent(serialNumber, hardwareId);
        }

        /// <summary>
        /// Activates the license
        /// </summary>
        /// <param name="serialNumber">The serial number of the license</param>
        /// <param name="saveFile">Whether to save the license file in the license folder.</param>
        /// <param name="fileName">The name of the license file to save, without extension.</param>
        /// <returns>In case of success operation, returns the updated license, otherwise throws ExtendedLicenseException</returns>
        public string Activate(string serialNumber, bool saveFile, string fileName)
        {
            var api = new LicenseSpotServer(ApiUrl, Proxy);

            string hardwareId = GetHardwareId();

            string result = api.Activate(serialNumber, hardwareId);
            result = HandleApiResponse(result);

            if (saveFile)
            {
                // check for existence of the default folder
                string folder = LicenseActivator.GetLicenseFolder();
                if (!System.IO.Directory.Exists(folder))
                {
                    System.IO.Directory.CreateDirectory(folder);
                }

                // save the license file in the folder
                using (System.IO.StreamWriter sw = new System.IO.StreamWriter(System.IO.File.Create(System.IO.Path.Combine(folder, fileName + ".lic"))))
                {
                    sw.WriteLine(result);
                }
            }

            this.FromXmlString(result);

            return result;
        }

        /// <summary>
        /// Gets the refreshed license content from the server.
        /// </summary>
        /// <returns>The content of the license</returns>
        public string HeartBeat()
        {
            var api = new LicenseSpotServer(ApiUrl, Proxy);
            string hardwareId = GetHardwareId();

            string result = api.HeartBeat(serialNumber, hardwareId);
            result = HandleApiResponse(result);
            return result;
        }

        /// <summary>
        /// Checks the license in on the server.
        /// </summary>
        /// <returns>The response content</returns>
        public string CheckIn()
        {
            var api = new LicenseSpotServer(ApiUrl, Proxy);
            string hardwareId = GetHardwareId();

            string result = api.CheckIn(serialNumber, hardwareId);
            result = HandleApiResponse(result);
            return result;
        }

        /// <summary>
        /// Checks the license out on the server at the current date.
        /// </summary>
        /// <returns>The response content</returns>
        public string CheckOut()
        {
            return CheckOut(Utility.LocalNow);
        }

        /// <summary>
        /// Checks the license out on the server at the indicated date.
        /// </summary>
        /// <param name="checkoutDate">The checkout date</param>
        /// <returns>The response content</returns>
        public string CheckOut(DateTime checkoutDate)
        {
            var api = new LicenseSpotServer(ApiUrl, Proxy);
            string hardwareId = GetHardwareId();

            string result = api.CheckOut(serialNumber, hardwareId, checkoutDate);
            result = HandleApiResponse(result);
            return result;
        }

        /// <summary>
        /// Validates the license against the signature, the public key and the running application.  A license is valid if it can be used to open the application.
        /// </summary>
        /// <returns>If the license is valid it returns true, otherwise false.</returns>
        public bool Validate()
        {
            if (this.IsEmpty)
            {
                this.InvalidReason = "No license was found";
                return false;
            }


            this.InitializeStorage();

            bool valid = this.VerifyXmlDocument(this.licenseContent);
            if (valid)
            {
                // verify the limits
                foreach (var limit in this.Limits)
                {
                    valid = limit.Validate(this.LicensedType, this.InstanceObject);
                    if (!valid)
                    {
                        break;
                    }
                }
            }

            // save the validation date if valid
            if (valid)
            {
                SaveLastValidationDate();
            }

            return valid;
        }

        private void SaveLastValidationDate()
        {
            if (UseSecureStorage)
            {
                var state = LicenseState;
                state.LastValidation = Utility.LocalNow;
                state.IsDaylightSavingsTime = Utility.IsDaylightTimeSavings();
                var storage = new SecureStorage(this);
                storage.SaveState(state);
            }
        }

        private void SaveLastIsGenuineDate()
        {
            if (UseSecureStorage)
            {
                var state = LicenseState;
                state.LastIsGenuine = Utility.LocalNow;
                var storage = new SecureStorage(this);
                storage.SaveState(state);
            }
        }

        private bool CheckForSecureStorage()
        {
            bool useSecureStorage = true;
            if (this.SharePointIsAvailable)
            {
                useSecureStorage = false;
            }

            if (this.disableSecureStorage)
            {
                useSecureStorage = false;
            }

            return useSecureStorage;
        }

        private void InitializeStorage()
        {
            if (UseSecureStorage)
            {
                if (LicenseState == null)
                {
                    var state = new LicenseState();
                    state.FirstUse = Utility.LocalNow;
                    state.Uses = 1;
                    state.LastValidation = Utility.LocalNow;
                    state.IsDaylightSavingsTime = Utility.IsDaylightTimeSavings();
                    var storage = new SecureStorage(this);
                    storage.SaveState(state);
                }
            }
        }

        internal void SetTypeAndInstance(Type type, object instance)
        {
            this.licensedType = type;
            this.instanceObject = instance;
        }

        private bool VerifyXmlDocument(XmlDocument doc)
        {
            return VerifyXmlDocument(doc, null);
        }

        private bool VerifyXmlDocument(XmlDocument doc, string publicKey)
        {
            bool result = false;
            RSA key = System.Security.Cryptography.RSA.Create();

            if (string.IsNullOrEmpty(publicKey))
            {
                publicKey = this.PublicKey;
            }

            if (!string.IsNullOrEmpty(publicKey))
            {
                key.FromXmlString(publicKey);

                try
                {
                    if (VerifyXmlDocument(key, doc))
                    {
                        result = true;
                    }
                    else
                    {
                        this.invalidReason = "The signature is invalid";
                    }
                }
                catch (Exception)
                {
                }
            }
            else
            {
                this.invalidReason = "The public key is invalid";
            }

            return result;
        }

        /// <summary>
        /// Verifies an XmlDocument license using the RSA key
        /// </summary>
        /// <param name="key">The public key to use to verify the document</param>
        /// <param name="doc">The license</param>
        /// <returns>True if the document has a valid signature, false otherwise</returns>
        private bool VerifyXmlDocument(RSA key, XmlDocument doc)
        {
            // Create a new SignedXml object and pass it
            // the XML document class.
            SignedXml signedXml = new SignedXml(doc);

            // Find the "Signature" node and load it.
            try
            {
                XmlNode signatureNode = doc.GetElementsByTagName("Signature")[0];
                signedXml.LoadXml((XmlElement)signatureNode);
            }
            catch
            {
                return false;
            }

            // Check the signature and return the result.
            return signedXml.CheckSignature(key);
        }

        public void FromXmlString(string xml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            this.licenseContent = doc;
            this.LoadFromXml(doc.DocumentElement);
        }

        internal void FromLicenseFile(LicenseFile file)
        {
            this.licenseFile = file;
            this.FromXmlString(file.LicenseContent.OuterXml);
        }

        /// <summary>
        /// Gets the value of the property indicated
        /// </summary>
        /// <param name="name">The name of the property</param>
        /// <returns>The value of the property</returns>
        public string GetProperty(string name)
        {
            foreach (var p in this.properties)
            {
                if (p.Name.ToLower() == name.ToLower())
                {
                    return p.Value;
                }
            }

            return null;
        }

        public LimitTrial GetTrialLimit()
        {
            Limit limit = null;
            foreach (var l in this.limits)
            {
                if (l.Name.ToLower() == "trial")
                {
                    limit = l;
                    break;
                }
            }

            return (LimitTrial)limit;
        }

        /// <summary>
        /// Gets the limit with the indicated name
        /// </summary>
        /// <param name="name">The name of the limit</param>
        /// <returns>The limit</returns>
        private Limit GetLimit(string name)
        {
            foreach (var l in this.limits)
            {
                if (l.Name.ToLower() == name.ToLower())
                {
                    return l;
                }
            }

            return null;
        }

        private bool LoadFromXml(XmlNode node)
        {
            try
            {
                if (node["License"] != null)
                {
                    return LoadFromXml(node["License"]);
                }

                if (node["SerialNumber"] != null)
                {
                    this.serialNumber = node["SerialNumber"].InnerText;
                }

                if (node["CreatedDate"] != null)
                {
                    this.createdDate = DateTime.Parse(node["CreatedDate"].InnerText);
                }
            }
            catch
            {
                return false;
            }
            
            LoadProperties(node);

            LoadLimits(node["Limits"]);

            return true;
        }

        private void LoadLimits(XmlNode node)
        {
            this.limits.Clear();
            foreach (XmlNode limitNode in node.ChildNodes)
            {
                if (limitNode.Attributes["type"].Value == "Trial")
                {
                    var l = new LimitTrial(this, "Trial");
                    l.LoadFromXml(limitNode);
                    this.limits.Add(l);
                }
                else
                if (limitNode.Attributes["type"].Value == "Beta")
                {
                    var l = new LimitBeta(this, "Beta");
                    l.LoadFromXml(limitNode);
                    this.limits.Add(l);
                }
                else if (limitNode.Attributes["type"].Value == "Activation")
                {
                    var l = new LimitActivation(this, "Activation");
                    l.LoadFromXml(limitNode);
                    this.limits.Add(l);
                }
                else if (limitNode.Attributes["type"].Value == "Subscription")
                {
                    var l = new LimitSubscription(this, "Subscription");
                    l.LoadFromXml(limitNode);
                    this.limits.Add(l);
                }
                else if (limitNode.Attributes["type"].Value == "Time")
                {
                    var l = new LimitTime(this, "Time");
                    l.LoadFromXml(limitNode);
                    this.limits.Add(l);
                }
                else if (limitNode.Attributes["type"].Value == "Network")
                {
                    var l = new LimitNetwork(this, "Network");
                    l.LoadFromXml(limitNode);
                    this.limits.Add(l);
                }
            }
        }

        private void LoadProperties(XmlNode node)
        {
            this.properties.Clear();

            var names = new List<string>();
            names.AddRange(new string[] { "SerialNumber", "Limits" });
            foreach (XmlNode pNode in node.ChildNodes)
            {
                if (!names.Contains(pNode.Name))
                {
                    Property prop = new Property(pNode.Name, pNode.InnerText);
                    this.properties.Add(prop);
                }
            }
        }

        /// <summary>
        /// Gets whether the subscription for the serial number is active.
        /// </summary>
        /// <param name="serialNumber">The serial number of license.</param>
        /// <returns>A boolean indicating whether the subscription is active.</returns>
        public bool IsSubscriptionActiveSerial(string serialNumber)
        {
            return IsSubscriptionActiveSerial(serialNumber, false, null);
        }

        /// <summary>
        /// Gets whether the subscription for the serial number is active.
        /// </summary>
        /// <param name="serialNumber">The serial number of license.</param>
        /// <param name="validate">A boolean that indicates whether the response should be validated.</param>
        /// <param name="publicKey">The public key used to verify the response from the API. If empty, uses the public key contained in the license.</param>
        /// <returns>A boolean indicating whether the subscription is active.</returns>
        public bool IsSubscriptionActiveSerial(string serialNumber, bool validate, string publicKey)
        {
            bool result = false;
            var api = new LicenseSpotServer(ApiUrl, Proxy);
            string content = api.IsSubscriptionActive(serialNumber);
            content = this.HandleApiResponse(content);

            var doc = new XmlDocument();
            doc.LoadXml(content);

            if (validate)
            {
                result = this.VerifyXmlDocument(doc, publicKey);
            }

            if (!validate || result)
            {
                result = bool.Parse(doc.DocumentElement.ChildNodes[0].InnerText);
            }

            return result;
        }

        /// <summary>
        /// Gets whether the license is genuine using default days.
        /// </summary>
        /// <returns>A value indicating whether the license is genuine and the license status</returns>
        public GenuineResult IsGenuineEx()
        {
            return IsGenuineEx(90);
        }

        /// <summary>
        /// Gets whether the license is genuine, checking online when the last check is older than the indicated days.
        /// </summary>
        /// <param name="days">The number of days after which the license is checked online again.</param>
        /// <returns>A value indicating whether the license is genuine and the license status</returns>
        public GenuineResult IsGenuineEx(int days)
        {
            GenuineResult result = GenuineResult.NotGenuine;
            bool valid = this.Validate();
            if (valid)
            {
                DateTime lastGenuineDate = LicenseState.LastIsGenuine;

                if (Utility.LocalNow.Subtract(lastGenuineDate).Days > days)
                {
                    // Invalid date
                    bool connected = Utility.CheckForInternetConnection();
                    if (connected)
                    {
                        // Check again
                        valid = this.IsGenuine();
                        if (valid)
                        {
                            // Update date
                            result = GenuineResult.Genuine;

                            SaveLastIsGenuineDate();
                        }
                        else
                        {
                            result = GenuineResult.NotGenuine;
                        }
                    }
                    else
                    {
                        result = GenuineResult.InternetError;
                    }
                }
                else
                {
                    // Valid date, just continue
                    result = GenuineResult.Genuine;
                }
            }
            else
            {
                result = GenuineResult.NotGenuine;
            }

            return result;
        }

        /// <summary>
        /// Gets whether the license is genuine.  This method is used for the activation based licenses to verify that the license is still in use on the computer used in the activation, otherwise the method removes the activation from the list of computers associated with the license and returns false. The activation can be requested again in the future but not until the grace period has passed.
        /// </summary>
        /// <returns>Whether the license is genuine.</returns>
        public bool IsGenuine()
        {
            return IsGenuine(false, null);
        }

        /// <summary>
        /// Deactivates the license on the server for the activated computer.
        /// </summary>
        /// <returns>The deactivation result.</returns>
        public bool Deactivate()
        {
            bool result = false;
            var api = new LicenseSpotServer(ApiUrl, Proxy);
            string hardwareId = GetHardwareId();

            foreach (var l in this.Limits)
            {
                if (l is LimitActivation)
                {
                    LimitActivation la = (LimitActivation)l;
                    hardwareId = la.HardwareId;
                }
            }

            string content = api.Deactivate(this.serialNumber, hardwareId);
            content = this.HandleApiResponse(content);

            var doc = new XmlDocument();
            doc.LoadXml(content);
            result = bool.Parse(doc.DocumentElement.ChildNodes[0].InnerText);
            return !result;
        }

        /// <summary>
        /// Gets whether the license is genuine.  This method is used for the activation based licenses to verify that the license is still in use on the computer used in the activation, otherwise the method removes the activation from the list of computers associated with the license and returns false. The activation can be requested again in the future but not until the grace period has passed.
        /// </summary>
        /// <param name="validate">If the response from the API should also be verified.</param>
        /// <param name="publicKey">The public key used to verify the response from the API. If empty, the public key included in the license is used.</param>
        /// <returns>Whether the license is genuine.</returns>
        public bool IsGenuine(bool validate, string publicKey)
        {
            bool result = false;
            var api = new LicenseSpotServer(ApiUrl, Proxy);
            string hardwareId = GetHardwareId();
            string content = api.IsGenuine(serialNumber, hardwareId);
            content = this.HandleApiResponse(content);

            var doc = new XmlDocument();
            doc.LoadXml(content);

            if (validate)
            {
                result = this.VerifyXmlDocument(doc, publicKey);
            }

            if (!validate || result)
            {
                result = bool.Parse(doc.DocumentElement.ChildNodes[0].InnerText);
            }

            return result;
        }
    }
}
