using System;
using System.Windows;
using GarneLor.Util;

namespace GarneLor
{
    /// <summary>
    /// A dialog with a title, a text and OK, and at most one more button; the app's other simple
    /// dialogs (Alerts.cs) are this window with their own texts and button.
    /// </summary>
    public partial class AlertWindow : Window
    {
        protected const string TutorialUrl = "https://www.vendor.example/alrenia-windows-sample-rate/";
        protected const string ContactUrl = "https://www.vendor.example/info-alrenia-windows/";

        private readonly Action<AlertWindow> extraClick;

        public AlertWindow(string title, string text, bool tutorial)
            : this(title, text, tutorial ? "Tutorial" : null, window => ExternalBrowserOpener.Navigate(window, TutorialUrl, true))
        {
        }

        /// <param name="extraText">The extra button's text; null leaves it hidden.</param>
        protected AlertWindow(string title, string text, string extraText = null, Action<AlertWindow> extraClick = null)
        {
            InitializeComponent();
            Title = title;
            TitleText.Text = title;
            MessageText.Text = text;
            this.extraClick = extraClick;
            if (extraText != null)
            {
                ExtraButton.Content = extraText;
                ExtraButton.Visibility = Visibility.Visible;
            }
        }

        private void ExtraButton_Click(object sender, RoutedEventArgs e)
        {
            extraClick(this);
        }
    }
}
