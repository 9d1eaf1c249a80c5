using System;
using System.IO;

namespace GarneLor.Util
{
    /// <summary>
    /// Appends time-stamped lines to %LOCALAPPDATA%\Alrenia\error.txt, the log that Feedback sends.
    /// </summary>
    public static class LogWriter
    {
        private static readonly object fileLock = new object();

        private static string LogPath
        {
            get { return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Alrenia\error.txt"; }
        }

        /// <summary>
        /// Starts a session in the log with the running version and OS.
        /// </summary>
        public static void InitLog()
        {
            LogWrite("Session started, version " + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version
                + " on " + OSInfo.Name + " " + OSInfo.VersionString + " x" + OSInfo.Bits);
        }

        public static void LogWrite(string text)
        {
            lock (fileLock)
            {
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(LogPath));
                    File.AppendAllText(LogPath, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + text + Environment.NewLine);
                }
                catch (IOException)
                {
                    // A log that cannot be written must not stop the program.
                }
            }
        }
    }
}
