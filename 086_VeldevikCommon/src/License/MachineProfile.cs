/*
 * Identifies this computer for activation-based licences: a hash of the machine name, the operating system,
 * the processor count and, where present, the system's machine id.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Veldevik.Common.License
{
    public static class MachineProfile
    {
        public static string GetHardwareId()
        {
            var sb = new StringBuilder();
            sb.Append(Environment.MachineName).Append('|');
            sb.Append(Environment.OSVersion.Platform).Append('|');
            sb.Append(Environment.ProcessorCount).Append('|');
            foreach (var file in new[] { "/etc/machine-id", "/var/lib/dbus/machine-id" })
            {
                if (File.Exists(file))
                {
                    sb.Append(File.ReadAllText(file).Trim());
                    break;
                }
            }

            using (var sha = SHA256.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(sb.ToString()));
                var id = new StringBuilder();
                for (int i = 0; i < 16; i++)
                {
                    if (i > 0 && i % 4 == 0)
                        id.Append('-');
                    id.Append(hash[i].ToString("X2"));
                }
                return id.ToString();
            }
        }
    }
}
