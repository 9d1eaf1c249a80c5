// Stands in for Hardcodet.NotifyIcon.Wpf (not served on NuGet): its TaskbarIcon, a tray icon that
// sits in XAML as tb:TaskbarIcon, opens its WPF ContextMenu on a right click and shows balloon tips.
using System;
using System.Drawing;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Markup;
using Forms = System.Windows.Forms;

[assembly: XmlnsDefinition("http://www.hardcodet.net/taskbar", "Hardcodet.Wpf.TaskbarNotification")]

namespace Hardcodet.Wpf.TaskbarNotification
{
    public enum BalloonIcon
    {
        None = (int)Forms.ToolTipIcon.None
    }

    public class TaskbarIcon : FrameworkElement, IDisposable
    {
        readonly Forms.NotifyIcon icon = new Forms.NotifyIcon();

        public TaskbarIcon()
        {
            // The program's own icon, as Explorer shows it.
            icon.Icon = Icon.ExtractAssociatedIcon(Assembly.GetEntryAssembly().Location);
            icon.MouseUp += OnIconMouseUp;
            icon.Visible = true;
        }

        public void ShowBalloonTip(string title, string message, BalloonIcon symbol)
        {
            icon.ShowBalloonTip(5000, title, message, (Forms.ToolTipIcon)symbol);
        }

        public void Dispose()
        {
            icon.Dispose();
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == VisibilityProperty)
                icon.Visible = Visibility == Visibility.Visible;
        }

        void OnIconMouseUp(object sender, Forms.MouseEventArgs e)
        {
            if (e.Button != Forms.MouseButtons.Right || ContextMenu == null)
                return;

            ContextMenu.Placement = PlacementMode.MousePoint;
            ContextMenu.IsOpen = true;
            // A menu opened from the tray closes on a click elsewhere only once its window is in front.
            if (PresentationSource.FromVisual(ContextMenu) is HwndSource source)
                SetForegroundWindow(source.Handle);
        }

        [DllImport("user32.dll")]
        static extern bool SetForegroundWindow(IntPtr window);
    }
}
