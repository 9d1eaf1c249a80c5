using System.Windows;
using GarneLor.Util;

namespace GarneLor
{
    /// <summary>
    /// Offers an update; Result says whether the user chose to install it. A mandatory update
    /// can't be put off.
    /// </summary>
    public partial class UpdateAlert : Window
    {
        public enum UpdaterResult { Update, Later }

        private readonly string changelogUrl;

        public string CurrentVersion { get; set; }
        public string InstalledVersion { get; set; }
        public bool MandatoryUpdate { get; set; }
        public UpdaterResult Result { get; private set; } = UpdaterResult.Later;

        public UpdateAlert(string changelogUrl)
        {
            InitializeComponent();
            this.changelogUrl = changelogUrl;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            VersionText.Text = "Version " + CurrentVersion + " is available. You have version " + InstalledVersion + ".";
            LaterButton.Visibility = MandatoryUpdate ? Visibility.Collapsed : Visibility.Visible;
        }

        private void Changelog_Click(object sender, RoutedEventArgs e)
        {
            ExternalBrowserOpener.Navigate(this, changelogUrl, true);
        }

        private void Update_Click(object sender, RoutedEventArgs e)
        {
            Result = UpdaterResult.Update;
            Close();
        }
    }
}
