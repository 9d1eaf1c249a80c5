using System.Windows;

namespace GarneLor
{
    /// <summary>
    /// Asks the user to share the app; the buttons share as the main window's do. Shared turns
    /// true once one was used, which unlocks the voices kept for sharing.
    /// </summary>
    public partial class Share : Window
    {
        public bool Shared { get; private set; }

        public Share(AudioManager audioManager)
        {
            InitializeComponent();
            MessageText.Text = AudioManager.newVoicesShare.Count == 0
                ? "Tell your friends about GarneLor."
                : "Share GarneLor to unlock these voices: " + string.Join(", ", AudioManager.newVoicesShare) + ".";
        }

        private void Share_Click(object sender, RoutedEventArgs e)
        {
            ((MainWindow)Application.Current.MainWindow).Share_Click(sender, e);
            Shared = true;
            Close();
        }
    }
}
