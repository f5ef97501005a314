using System;
using System.ComponentModel;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Xml;
using Veldevik.Common.License;
using Xunit;

namespace Veldevik.Common.Tests
{
    // A licensed class as the products declare them; its provider asks for product "Test Product".
    [LicenseProvider(typeof(TestLicenseProvider))]
    public class LicensedThing
    {
        public LicensedThing() => ComponentLicenseManager.ValidateLicense(typeof(LicensedThing), this);
    }

    public class TestLicenseProvider : NetLicenseProvider
    {
        protected override string Product => "Test Product";
        protected override LicenseKind LicenseKind => LicenseKind.Scripter;
    }

    // One class: the tests point the licence folder (an environment variable) at their own temporary folder.
    public class LicenseTests : IDisposable
    {
        private readonly string folder = Directory.CreateDirectory(
            Path.Combine(Path.GetTempPath(), "veldevik-lic-" + Guid.NewGuid().ToString("N"))).FullName;

        public LicenseTests() => Environment.SetEnvironmentVariable("VELDEVIK_STUDIO_LICENSE_DIRECTORY", folder);

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("VELDEVIK_STUDIO_LICENSE_DIRECTORY", null);
            Directory.Delete(folder, true);
        }

        private static string LicenseXml(string serial, string trialEnd) =>
            "<License><SerialNumber>" + serial + "</SerialNumber><Product>Test Product</Product><Owner>Jo</Owner>" +
            "<Limits><Limit type=\"Trial\"><EndDate>" + trialEnd + "</EndDate></Limit></Limits></License>";

        private static string Sign(string xml, RSA key)
        {
            var doc = new XmlDocument { PreserveWhitespace = true };
            doc.LoadXml(xml);
            var signed = new SignedXml(doc) { SigningKey = key };
            var reference = new Reference("");
            reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
            signed.AddReference(reference);
            signed.ComputeSignature();
            doc.DocumentElement.AppendChild(doc.ImportNode(signed.GetXml(), true));
            return doc.OuterXml;
        }

        [Fact]
        public void ValidateLicense_RefusesWithoutLicenseAndWithForeignSignature()
        {
            var ex = Assert.Throws<LicenseException>(() => new LicensedThing());
            Assert.Equal("No license was found", ex.Message);

            // A licence signed with a key that is not the product's does not verify.
            string serial = Guid.NewGuid().ToString();
            File.WriteAllText(Path.Combine(folder, "license.lic"),
                Sign(LicenseXml(serial, DateTime.Now.AddDays(30).ToString("s")), RSA.Create(2048)));
            ex = Assert.Throws<LicenseException>(() => new LicensedThing());
            Assert.Equal("The signature is invalid", ex.Message);
        }

        [Fact]
        public void Validate_KeepsStateInLocalDataFolderThatDidNotExist()
        {
            string data = Path.Combine(folder, "data");
            string oldData = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            string oldDirectory = Directory.GetCurrentDirectory();
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", data);
            Directory.SetCurrentDirectory(folder);
            try
            {
                string file = Path.Combine(folder, "state.lic");
                File.WriteAllText(file, LicenseXml(Guid.NewGuid().ToString(), DateTime.Now.AddDays(3).ToString("s")));
                ExtendedLicenseManager.GetLicense(typeof(LicensedThing), null,
                    new LicenseValidationInfo { LicenseFile = new LicenseFile(file) }).Validate();
            }
            finally
            {
                Directory.SetCurrentDirectory(oldDirectory);
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", oldData);
            }

            Assert.Single(Directory.GetFiles(Path.Combine(data, "VeldeVikSoft", "LicenseState")));
            Assert.False(Directory.Exists(Path.Combine(folder, "VeldeVikSoft")));
        }

        [Fact]
        public void ExtendedLicense_ReadsFileAndChecksSignatureAndTrial()
        {
            string file = Path.Combine(folder, "read.lic");
            string serial = Guid.NewGuid().ToString();
            File.WriteAllText(file, LicenseXml(serial, DateTime.Now.AddDays(10.5).ToString("s")));

            var info = new LicenseValidationInfo { LicenseFile = new LicenseFile(file) };
            var license = ExtendedLicenseManager.GetLicense(typeof(LicensedThing), null, info);
            Assert.Equal(serial, license.SerialNumber);
            Assert.Equal("Jo", license.GetProperty("owner"));
            Assert.Equal("Trial", Assert.Single(license.Limits).Name);
            Assert.True(license.IsTrial);
            Assert.False(license.IsActivation);
            Assert.Equal(10, license.TrialDaysRemaining());
            // Unsigned, and the type's assembly embeds no public key.
            Assert.False(license.Validate());
            Assert.Equal("The public key is invalid", license.InvalidReason);

            // Signed with a caller's key, the limits decide: an expired trial is refused.
            using (var key = RSA.Create(2048))
            {
                string publicKey = key.ToXmlString(false);
                File.WriteAllText(file, Sign(LicenseXml(serial, DateTime.Now.AddDays(3).ToString("s")), key));
                var valid = ExtendedLicenseManager.GetLicense(typeof(LicensedThing), null,
                    new LicenseValidationInfo { LicenseFile = new LicenseFile(file) }, publicKey);
                Assert.True(valid.Validate());

                File.WriteAllText(file, Sign(LicenseXml(Guid.NewGuid().ToString(), DateTime.Now.AddDays(-1).ToString("s")), key));
                var expired = ExtendedLicenseManager.GetLicense(typeof(LicensedThing), null,
                    new LicenseValidationInfo { LicenseFile = new LicenseFile(file) }, publicKey);
                Assert.False(expired.Validate());
                Assert.Equal("The trial period has expired", expired.InvalidReason);
            }
        }
    }
}
