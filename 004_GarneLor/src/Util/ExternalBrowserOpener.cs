using System;
using System.Diagnostics;
using System.Windows;

namespace GarneLor.Util
{
    public static class ExternalBrowserOpener
    {
        /// <summary>
        /// Opens the URL (web page or mailto:) with the user's default program; when that fails
        /// and showError is set, says so in a message over the owner window.
        /// </summary>
        public static void Navigate(Window owner, string url, bool showError)
        {
            try
            {
                Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                LogWriter.LogWrite("Could not open " + url + ": " + ex.Message);
                if (showError)
                    MessageBox.Show(owner, "Could not open " + url, "GarneLor");
            }
        }
    }
}
