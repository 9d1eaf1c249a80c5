using System.Reflection;
using Microsoft.Win32;

namespace GarneLor.Util
{
    /// <summary>
    /// Starts the program with Windows through the user's Run key.
    /// </summary>
    public static class StartupLauncher
    {
        private const string RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";
        private const string ValueName = "GarneLor";

        public static void SetStartupLaunch(bool launch)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RunKey))
            {
                if (launch)
                    key.SetValue(ValueName, "\"" + Assembly.GetExecutingAssembly().Location + "\"");
                else
                    key.DeleteValue(ValueName, false);
            }
        }

        public static bool IsStartupItem()
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RunKey))
            {
                return key != null && key.GetValue(ValueName) != null;
            }
        }
    }
}
