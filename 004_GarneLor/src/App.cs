using System.Threading;
using System.Windows;

namespace GarneLor
{
    /// <summary>
    /// Starts the main window. Only one copy runs: a second start signals the first to come to the
    /// front, then ends.
    /// </summary>
    public partial class App : Application
    {
        private const string BundleID = "GarneLor";

        // Kept for the life of the program: while it exists, the name belongs to this copy.
        private static EventWaitHandle showRunningWindow;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            showRunningWindow = new EventWaitHandle(false, EventResetMode.AutoReset, BundleID + ".BringToForeground", out bool firstCopy);
            if (!firstCopy)
            {
                showRunningWindow.Set();
                Shutdown();
                return;
            }

            MainWindow window = new MainWindow(BundleID);
            new Thread(() =>
            {
                while (showRunningWindow.WaitOne())
                    window.Dispatcher.Invoke(window.BringToForeground);
            }) { IsBackground = true }.Start();
            window.Show();
        }
    }
}
