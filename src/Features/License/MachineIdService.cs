using System;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;

namespace WpfApp1.Features.License
{
    /// <summary>
    /// Identifies this machine for the licence: a SHA-256 hex fingerprint of Windows' MachineGuid
    /// with the machine name, or of the machine name alone where there is no registry.
    /// </summary>
    public sealed class MachineIdService
    {
        public string GetMachineFingerprint()
        {
            var source = ReadMachineGuid() + "|" + Environment.MachineName;
            var hash = SHA256.HashData(Encoding.UTF8.GetBytes(source));

            return Convert.ToHexString(hash);
        }

        private static string ReadMachineGuid()
        {
            if (!OperatingSystem.IsWindows())
            {
                return "";
            }

            using var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography");
            return key?.GetValue("MachineGuid")?.ToString() ?? "";
        }
    }
}
