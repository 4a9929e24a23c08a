// Stand-in for the QLicense library's HardwareInfo: a stable id of this machine, hashed from its identity.
using System;
using System.Security.Cryptography;
using System.Text;

namespace QLicense
{
    public static class HardwareInfo
    {
        public static string GenerateUID(string appName)
        {
            string hash = Hash(appName).Substring(0, 20);
            return $"{appName}-{hash.Substring(0, 5)}-{hash.Substring(5, 5)}-{hash.Substring(10, 5)}-{hash.Substring(15, 5)}";
        }

        public static string GenerateUID_Old(string appName)
        {
            return Hash(appName);
        }

        private static string Hash(string appName)
        {
            string identity = string.Join("|", appName, Environment.MachineName, Environment.ProcessorCount, Environment.OSVersion.VersionString);
            using (SHA256 sha = SHA256.Create())
            {
                return BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(identity))).Replace("-", "");
            }
        }
    }
}
