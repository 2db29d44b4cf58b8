// Stand-in for the Xam.Plugin.DeviceInfo package (not served here): the id is a stable id of this
// machine, made from its name.
using System;
using System.Security.Cryptography;
using System.Text;

namespace Plugin.DeviceInfo
{
    public class CrossDeviceInfo
    {
        public static CrossDeviceInfo Current { get; } = new CrossDeviceInfo();

        public string Id { get; }

        CrossDeviceInfo()
        {
            using (var sha = SHA256.Create())
            {
                var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName));
                Id = BitConverter.ToString(hash, 0, 8).Replace("-", "").ToLowerInvariant();
            }
        }
    }
}
