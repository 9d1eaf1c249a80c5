using System.Windows;

namespace GarneLor
{
    /// <summary>
    /// Asks for the buyer's e-mail and has the license sent to it; the answer comes through
    /// WebCommunicator's recover events.
    /// </summary>
    public partial class EmailInputWindow : Window
    {
        public EmailInputWindow()
        {
            InitializeComponent();
            EmailBox.Focus();
        }

        private void Send_Click(object sender, RoutedEventArgs e)
        {
            WebCommunicator.RecoverLicense(EmailBox.Text.Trim());
            Close();
        }
    }
}
