using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace GarneLor
{
    /// <summary>
    /// One audio device in a device list; checking it chooses the device.
    /// </summary>
    public class DeviceItem : RadioButton
    {
        public string name;
        public int id;

        public DeviceItem(string name, int index)
        {
            this.name = name;
            Content = name;
            TabIndex = index;
            Foreground = Brushes.White;
            Margin = new Thickness(0, 4, 0, 4);
        }
    }
}
