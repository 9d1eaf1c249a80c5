/*
 * Lets the user choose a capture and a render device from radio-button lists and start audio on
 * them. DevicePage builds both lists from the AudioManager and writes each click back as its
 * selected name. Continue_Click reads those selected names to start the stream and saves them only
 * when the start succeeds.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using GarneLor.Properties;
using static AlreniaSDKDotNET.Alrenia;

namespace GarneLor
{
    /// <summary>
    /// First start: the user picks the capture and render devices. Continue starts the stream on
    /// them and keeps them for the next start; a failed start is reported through
    /// StreamErrorManagementCallback and the window stays open.
    /// </summary>
    public partial class BoardingWindow : Window
    {
        /// <summary>
        /// Static, so one handler serves every BoardingWindow; the sender is the window whose start
        /// failed.
        /// </summary>
        public static event EventHandler<StreamInfo> StreamErrorManagementCallback;

        private readonly AudioManager audioManager;
        public DevicePage devicePage;

        public BoardingWindow(AudioManager audioManager)
        {
            InitializeComponent();
            this.audioManager = audioManager;
            devicePage = new DevicePage(audioManager);
            DevicePageHost.Content = devicePage;
        }

        private void Continue_Click(object sender, RoutedEventArgs e)
        {
            StreamInfo info = audioManager.Init(audioManager.SelectedCaptureName, audioManager.SelectedRenderName);
            // Only negative error values count as failure; zero and positive values go on to
            // saving and closing.
            if (info.error < 0)
            {
                StreamErrorManagementCallback?.Invoke(this, info);
                return;
            }
            Settings.Default.CaptureNameOnExit = audioManager.SelectedCaptureName;
            Settings.Default.RenderNameOnExit = audioManager.SelectedRenderName;
            Settings.Default.Save();
            Close();
        }
    }

    /// <summary>
    /// The capture and render devices as two lists; checking one selects it in the AudioManager.
    /// </summary>
    public class DevicePage : StackPanel
    {
        private readonly AudioManager audioManager;

        public DevicePage(AudioManager audioManager)
        {
            this.audioManager = audioManager;
            InitDevices();
        }

        public void InitDevices()
        {
            // Clearing first lets this run again to rebuild both lists without doubling entries.
            Children.Clear();
            Children.Add(new TextBlock { Text = "Microphone", FontWeight = FontWeights.SemiBold });
            foreach (InputDeviceInfo capture in audioManager.CaptureDevices)
            {
                // TabIndex is Children.Count, so tab order counts the headers too: with two
                // microphones they get 1 and 2, the second header 3, and the first headphone 4.
                DeviceItem item = new DeviceItem(capture.deviceName, Children.Count) { id = capture.id, GroupName = "Capture" };
                // An item is checked only when its name equals the selected name; if none matches,
                // the group starts with nothing checked.
                item.IsChecked = item.name == audioManager.SelectedCaptureName;
                item.Click += (sender, e) => audioManager.SelectedCaptureName = item.name;
                Children.Add(item);
            }
            Children.Add(new TextBlock { Text = "Headphones", FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 12, 0, 0) });
            foreach (OutputDeviceInfo render in audioManager.RenderDevices)
            {
                // A separate GroupName keeps a render choice from unchecking the capture choice,
                // since all items share this panel.
                DeviceItem item = new DeviceItem(render.deviceName, Children.Count) { id = render.id, GroupName = "Render" };
                item.IsChecked = item.name == audioManager.SelectedRenderName;
                item.Click += (sender, e) => audioManager.SelectedRenderName = item.name;
                Children.Add(item);
            }
        }
    }
}
