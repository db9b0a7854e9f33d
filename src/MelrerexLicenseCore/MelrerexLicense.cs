using System;
using System.Security.Cryptography;
using System.Text;

namespace MelrerexLicenseCore
{
    public static class MelrerexLicense
    {
        // A short id of this machine, e.g. 1A2B-3C4D-5E6F-7A8B: the same on every call and every start.
        public static string GetDeviceId()
        {
            string machine = $"{Environment.MachineName}|{Environment.OSVersion.Platform}|{Environment.ProcessorCount}";
            string hex = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(machine)));
            return string.Join("-", hex.Substring(0, 4), hex.Substring(4, 4), hex.Substring(8, 4), hex.Substring(12, 4));
        }
    }
}
