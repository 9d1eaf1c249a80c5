using System;
using Microsoft.Win32;

namespace GarneLor.Util
{
    /// <summary>
    /// The running operating system, as reported in the log and the analytics.
    /// </summary>
    public static class OSInfo
    {
        /// <summary>
        /// The product name Windows keeps in the registry (e.g. "Windows 10 Pro"), else the
        /// platform.
        /// </summary>
        public static string Name
        {
            get
            {
                using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion"))
                {
                    object name = key == null ? null : key.GetValue("ProductName");
                    return name != null ? name.ToString() : Environment.OSVersion.Platform.ToString();
                }
            }
        }

        public static int Bits
        {
            get { return Environment.Is64BitOperatingSystem ? 64 : 32; }
        }

        public static string VersionString
        {
            get { return Environment.OSVersion.Version.ToString(); }
        }
    }
}
