using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Keys = System.Windows.Forms.Keys;

namespace GarneLor
{
    /// <summary>
    /// One row of the shortcut settings: a label and the keys that trigger it. A click on the keys
    /// asks MainWindow to record new ones; the row only shows them.
    /// </summary>
    public partial class KeyboardShortcut : UserControl
    {
        public enum Role { PushToTalk, ToggleEffect, Feedback, Record, Voice }

        public static event EventHandler<KeyboardShortcut> ModifiedShortCut;
        public static event EventHandler<KeyboardShortcut> LeaveShortCut;
        public static event EventHandler<KeyboardShortcut> DeletedShortCut;

        public Role role;
        /// <summary>True while the row is recording new keys.</summary>
        public bool Clicked;
        /// <summary>True while a push-to-talk shortcut is held down.</summary>
        public bool pressed;
        public string FriendlyName;
        public string voiceName;
        public int VoiceKey;

        private List<Keys> keyList = new List<Keys>();

        /// <summary>
        /// The keys, shown as "Control + Shift + E", or as off when there are none.
        /// </summary>
        public List<Keys> KeyList
        {
            get { return keyList; }
            set
            {
                keyList = value;
                fShortcut.Text = value.Count == 0 ? Properties.Resources.off : string.Join(" + ", value);
            }
        }

        /// <summary>
        /// Every role but Voice reads its keys from its setting, stored as "PTT#Control#Shift#E":
        /// the keys follow the first '#'.
        /// </summary>
        public KeyboardShortcut(Role role, string label)
        {
            InitializeComponent();
            this.role = role;
            LabelText.Text = role == Role.PushToTalk ? label + " (push to talk)" : label;

            string saved = "";
            switch (role)
            {
                case Role.PushToTalk: saved = Properties.Settings.Default.PushToTalk; break;
                case Role.ToggleEffect: saved = Properties.Settings.Default.ToggleEffect; break;
                case Role.Feedback: saved = Properties.Settings.Default.Feedback; break;
                case Role.Record: saved = Properties.Settings.Default.Record; break;
            }
            KeyList = saved.Split('#').Skip(1).Select(key => (Keys)Enum.Parse(typeof(Keys), key, true)).ToList();
        }

        private void Shortcut_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ModifiedShortCut?.Invoke(this, this);
        }

        private void Shortcut_LostFocus(object sender, RoutedEventArgs e)
        {
            LeaveShortCut?.Invoke(this, this);
        }

        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            DeletedShortCut?.Invoke(this, this);
        }
    }
}
