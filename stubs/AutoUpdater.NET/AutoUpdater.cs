// Stands in for AutoUpdater.NET (not served on NuGet): its AutoUpdater, which reads the update XML
// (version, url, changelog, mandatory) at a URL, reports it to CheckForUpdateEvent against the
// running program's version, and downloads and starts the installer on request.
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace AutoUpdaterDotNET
{
    public class UpdateInfoEventArgs : EventArgs
    {
        public bool IsUpdateAvailable { get; internal set; }
        public string ChangelogURL { get; internal set; }
        public Version CurrentVersion { get; internal set; }
        public Version InstalledVersion { get; internal set; }
        public bool Mandatory { get; internal set; }
        internal Uri DownloadURL { get; set; }
    }

    public static class AutoUpdater
    {
        public delegate void CheckForUpdateEventHandler(UpdateInfoEventArgs args);

        // Raised on the thread that called Start, with null when the update XML could not be read.
        public static event CheckForUpdateEventHandler CheckForUpdateEvent;

        // Options of the library's own update dialog; it is not shown here, the event's handler asks.
        public static bool LetUserSelectRemindLater { get; set; }
        public static bool ShowRemindLaterButton { get; set; }
        public static bool ShowSkipButton { get; set; }
        public static string AppTitle { get; set; }

        static UpdateInfoEventArgs lastUpdate;

        public static void Start(string appCast)
        {
            Uri uri = new Uri(appCast);
            SynchronizationContext context = SynchronizationContext.Current;
            Version installed = Assembly.GetEntryAssembly().GetName().Version;
            Task.Run(() =>
            {
                UpdateInfoEventArgs args = null;
                try
                {
                    args = Read(uri, installed);
                }
                catch (Exception)
                {
                }
                lastUpdate = args;
                if (context != null)
                    context.Post(_ => CheckForUpdateEvent?.Invoke(args), null);
                else
                    CheckForUpdateEvent?.Invoke(args);
            });
        }

        // Fetches the installer of the last update read by Start to a temp file and starts it.
        public static bool DownloadUpdate()
        {
            UpdateInfoEventArgs update = lastUpdate;
            if (update == null || !update.IsUpdateAvailable)
                return false;

            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            string installer = Path.Combine(folder, Path.GetFileName(update.DownloadURL.LocalPath));
            using (WebClient client = new WebClient())
                client.DownloadFile(update.DownloadURL, installer);
            return Process.Start(installer) != null;
        }

        static UpdateInfoEventArgs Read(Uri appCast, Version installed)
        {
            XElement item;
            using (WebClient client = new WebClient())
                item = XElement.Parse(client.DownloadString(appCast));

            Version current = new Version((string)item.Element("version"));
            return new UpdateInfoEventArgs
            {
                CurrentVersion = current,
                InstalledVersion = installed,
                IsUpdateAvailable = current > installed,
                ChangelogURL = (string)item.Element("changelog"),
                DownloadURL = new Uri(appCast, (string)item.Element("url")),
                Mandatory = (bool?)item.Element("mandatory") ?? false,
            };
        }
    }
}
