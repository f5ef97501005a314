/*
 * Keeps a licence's LicenseState between runs, in a file of the user's local application data named after
 * the licence's serial number, encrypted with a key bound to the serial number and this computer.
 */
using System;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace Veldevik.Common.License
{
    internal class SecureStorage
    {
        private readonly ExtendedLicense license;

        public SecureStorage(ExtendedLicense license)
        {
            this.license = license;
        }

        private string FileName
        {
            get
            {
                string folder = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "VeldeVikSoft", "LicenseState");
                return Path.Combine(folder, ToHex(Hash("file|" + license.SerialNumber)).Substring(0, 32) + ".dat");
            }
        }

        /// <summary>
        /// The stored state, or null when none was stored or it cannot be read.
        /// </summary>
        public LicenseState GetState()
        {
            string fileName = FileName;
            if (!File.Exists(fileName))
                return null;
            try
            {
                byte[] data = File.ReadAllBytes(fileName);
                using (var aes = CreateAes())
                {
                    aes.IV = SubArray(data, 0, 16);
                    using (var decryptor = aes.CreateDecryptor())
                    {
                        byte[] plain = decryptor.TransformFinalBlock(data, 16, data.Length - 16);
                        var doc = new XmlDocument();
                        doc.LoadXml(Encoding.UTF8.GetString(plain));
                        var root = doc.DocumentElement;
                        return new LicenseState
                        {
                            FirstUse = ReadDate(root, "FirstUse"),
                            Uses = int.Parse(root["Uses"].InnerText, CultureInfo.InvariantCulture),
                            LastValidation = ReadDate(root, "LastValidation"),
                            IsDaylightSavingsTime = bool.Parse(root["IsDaylightSavingsTime"].InnerText),
                            LastIsGenuine = ReadDate(root, "LastIsGenuine"),
                        };
                    }
                }
            }
            catch (Exception ex) when (ex is CryptographicException || ex is XmlException || ex is FormatException
                || ex is NullReferenceException || ex is IOException)
            {
                return null;
            }
        }

        public void SaveState(LicenseState state)
        {
            var sb = new StringBuilder("<State>");
            sb.Append("<FirstUse>").Append(state.FirstUse.Ticks).Append("</FirstUse>");
            sb.Append("<Uses>").Append(state.Uses.ToString(CultureInfo.InvariantCulture)).Append("</Uses>");
            sb.Append("<LastValidation>").Append(state.LastValidation.Ticks).Append("</LastValidation>");
            sb.Append("<IsDaylightSavingsTime>").Append(state.IsDaylightSavingsTime).Append("</IsDaylightSavingsTime>");
            sb.Append("<LastIsGenuine>").Append(state.LastIsGenuine.Ticks).Append("</LastIsGenuine>");
            sb.Append("</State>");

            string fileName = FileName;
            Directory.CreateDirectory(Path.GetDirectoryName(fileName));
            using (var aes = CreateAes())
            {
                aes.GenerateIV();
                using (var encryptor = aes.CreateEncryptor())
                {
                    byte[] plain = Encoding.UTF8.GetBytes(sb.ToString());
                    byte[] cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
                    using (var stream = File.Create(fileName))
                    {
                        stream.Write(aes.IV, 0, aes.IV.Length);
                        stream.Write(cipher, 0, cipher.Length);
                    }
                }
            }
        }

        private Aes CreateAes()
        {
            var aes = Aes.Create();
            aes.Key = Hash("key|" + license.SerialNumber + "|" + MachineProfile.GetHardwareId());
            return aes;
        }

        private static DateTime ReadDate(XmlElement root, string name) =>
            new DateTime(long.Parse(root[name].InnerText, CultureInfo.InvariantCulture));

        private static byte[] Hash(string text)
        {
            using (var sha = SHA256.Create())
                return sha.ComputeHash(Encoding.UTF8.GetBytes(text));
        }

        private static byte[] SubArray(byte[] data, int start, int length)
        {
            var result = new byte[length];
            Array.Copy(data, start, result, 0, length);
            return result;
        }

        private static string ToHex(byte[] data)
        {
            var sb = new StringBuilder();
            foreach (byte b in data)
                sb.Append(b.ToString("x2"));
            return sb.ToString();
        }
    }
}
