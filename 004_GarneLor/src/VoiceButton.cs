/*
 * Builds one selectable voice tile for the "VoiceGroup" radio group. It creates its own visual
 * tree in code: an icon, the name, a shortcut line, and favourite and config toggles that appear
 * on hover. It styles itself by its pro flag and reports clicks to its host through events.
 * Checking the tile raises onClickVoice, or onClickVoiceUnavailable when isAvailable is false. It
 * also saves the voice as the last used one unless handledClick was set during the event. The
 * favourite and config toggles raise their own event first and then check the tile, which leads
 * back into VoiceButton_Checked.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using GarneLor.Util;

namespace GarneLor
{
    public class VoiceButton : RadioButton
    {
        /// <summary>
        /// Read only inside InitializeComponent, so a change after a tile is built does not add or
        /// remove that tile's toggle Click handlers.
        /// </summary>
        public static bool isAppPro = false;

        private ToggleButton ConfigButton;
        private ToggleButton favButton;

        public event EventHandler onClickVoice;
        public event EventHandler onClickVoiceUnavailable;
        public event EventHandler onClickFavourite;
        public event EventHandler onClickConfig;

        /// <summary>
        /// Set by MainWindow's favourite handlers, so the Checked pass that a favourite click causes
        /// does not save the voice as the last used one; cleared when the favourite or config click
        /// ends.
        /// </summary>
        public bool handledClick;

        public int voiceNumber;
        /// <summary>
        /// Set to -1 for the "nofx" voice; saved as VoiceOnExit when the tile is chosen.
        /// </summary>
        public int voiceNumberEngine;
        public bool isParam;

        private bool _isAvailable;
        public string friendlyName;

        private Grid grid;
        private TextBlock textVoiceName;
        public TextBlock textShortcut;
        private Image image;
        private bool pro;

        private bool _ConfigChecked;
        /// <summary>
        /// Setting IsChecked from code does not raise Click, so this setter never runs
        /// onVoiceConfig.
        /// </summary>
        public bool ConfigChecked
        {
            get
            {
                return this._ConfigChecked;
            }
            set
            {
                _ConfigChecked = value;
                ConfigButton.IsChecked = value;
            }
        }

        private bool _FavoriteChecked;
        public bool favoriteChecked
        {
            get
            {
                return this._FavoriteChecked;
            }
            set
            {
                this._FavoriteChecked = value;
                this.favButton.IsChecked = value;
            }
        }

        public string textVoice;

        private string ConfigJson = "";

        /// <summary>
        /// InitializeComponent has already subscribed Checked; the remove-then-add keeps exactly
        /// one subscription.
        /// </summary>
        public VoiceButton(bool Pro, string Text, int iNumVoice)
        {
            this.voiceNumber = iNumVoice;
            this.textVoice = Text;
            this.pro = Pro;
            InitializeComponent();
            this.Checked -= this.VoiceButton_Checked;
            this.Checked += this.VoiceButton_Checked;

            this.MouseEnter -= this.VoiceButton_MouseEnter;
            this.MouseEnter += this.VoiceButton_MouseEnter;
            this.MouseLeave -= this.VoiceButton_MouseLeave;
            this.MouseLeave += this.VoiceButton_MouseLeave;
        }

        /// <summary>
        /// This constructor attaches no hover handlers, so the toggles on this tile stay hidden.
        /// </summary>
        public VoiceButton(bool Pro, string Text)
        {
            this.voiceNumber = 0;
            this.textVoice = Text;
            this.pro = Pro;
            InitializeComponent();
            
            this.Background = (Brush)this.FindResource("BackgroundColor");
        }

        public override String ToString()
        {
            return textVoice;
        }

        /// <summary>
        /// The tile is 120 or 180 square, depending on SmallIcons, but the inner grid is always
        /// 180. A missing icon falls back to nofx.png, and the pro flag then overwrites the style
        /// either way. "nofx" tiles get only the config toggle and engine number -1. Voices listed
        /// in AudioManager.newVoicesShare start unavailable at 0.4 opacity.
        /// </summary>
        private void InitializeComponent()
        {
            if (Properties.Settings.Default.SmallIcons)
            {
                this.Height = 120;
                this.Width = 120;
            }
            else
            {
                this.Height = 180;
                this.Width = 180;
            }
            
            this.GroupName = "VoiceGroup";
            
            this.HorizontalAlignment = HorizontalAlignment.Left;

            this.grid = new Grid();
            this.grid.Height = 180;
            this.grid.Width = 180;
            this.AddChild(this.grid);

            this.favButton = new ToggleButton();
            this.favButton.Style = (Style)this.FindResource("ToggleFav");
            this.favButton.HorizontalAlignment = HorizontalAlignment.Right;
            this.favButton.VerticalAlignment = VerticalAlignment.Top;
            this.favButton.Margin = new Thickness(0, 10, 10, 0);
            this.favButton.Height = 56;
            this.favButton.Width = 56;

            this.ConfigButton = new ToggleButton();
            this.ConfigButton.Style = (Style)this.FindResource("VoiceConfigIcon");
            this.ConfigButton.HorizontalAlignment = HorizontalAlignment.Left;
            this.ConfigButton.VerticalAlignment = VerticalAlignment.Top;
            this.ConfigButton.Margin = new Thickness(10, 10, 0, 0);
            this.ConfigButton.Height = 56;
            this.ConfigButton.Width = 56;

            this.image = new Image();
            this.image.Visibility = Visibility.Visible;
            this.image.Width = 108;
            this.image.Height = 108;
            this.image.Stretch = Stretch.Fill;

            this.textVoiceName = new TextBlock();
            this.textShortcut = new TextBlock();

            BitmapImage biImg = new BitmapImage();
            biImg.BeginInit();
            String ComposeIconName = "Resources\\VoicesIcons\\" + this.textVoice + ".png";
            if (ResourcesUtil.Exist(ComposeIconName))
            {
                biImg.UriSource = new Uri("pack://application:,,,/" + ComposeIconName);
            } else
            {
                this.Style = (Style)this.FindResource("VoiceButtonPro");
                biImg.UriSource = new Uri("pack://application:,,,/Resources/VoicesIcons/nofx.png");
            }

            if (pro)
            {
                this.Style = (Style)this.FindResource("VoiceButtonPro");
            }
            else
            {
                this.Style = (Style)this.FindResource("VoiceButtonFree");
            }
            
            biImg.CacheOption = BitmapCacheOption.OnLoad;
            biImg.EndInit();
            image.Source = biImg;
            image.Stretch = Stretch.Uniform;

            // if the voice is no-effects
            if (this.textVoice.Contains("nofx"))
            {
                this.friendlyName = "No Effects";
                this.Checked -= this.VoiceButton_Checked;
                this.Checked += this.VoiceButton_Checked;
                this.textVoiceName.Text = this.friendlyName;
                this.voiceNumberEngine = -1;
                if (pro == true)
                {
                    this.grid.Children.Add(this.ConfigButton);
                    Panel.SetZIndex(this.ConfigButton, 1);
                    if (isAppPro == true)
                    {
                        this.ConfigButton.Click += this.onVoiceConfig;
                    }
                }
                
            } else
            {
                this.Checked -= this.VoiceButton_Checked;
                this.Checked += this.VoiceButton_Checked;
                this.friendlyName = ParseName(this.textVoice);
                this.textVoiceName.Text = this.friendlyName;
                if (pro == true)
                {
                    this.grid.Children.Add(this.favButton);
                    Panel.SetZIndex(this.favButton, 1);

                    this.grid.Children.Add(this.ConfigButton);
                    Panel.SetZIndex(this.ConfigButton, 1);

                    if (isAppPro == true)
                    {
                        this.favButton.Click += this.onMouseFavourite;
                        this.ConfigButton.Click += this.onVoiceConfig;
                    }
                }
            }

            this.textVoiceName.HorizontalAlignment = HorizontalAlignment.Center;
            this.textVoiceName.VerticalAlignment = VerticalAlignment.Bottom;
            this.textVoiceName.FontSize = 14;
            this.textVoiceName.Foreground = Brushes.White;
            this.textVoiceName.FontWeight = FontWeights.Normal;
            this.textVoiceName.Visibility = Visibility.Visible;
            this.textVoiceName.FontFamily = new FontFamily("Segoe UI");

            this.textShortcut.HorizontalAlignment = HorizontalAlignment.Center;
            this.textShortcut.VerticalAlignment = VerticalAlignment.Bottom;
            this.textShortcut.FontSize = 11;
            this.textShortcut.Foreground = Brushes.Gray;
            this.textShortcut.FontWeight = FontWeights.Normal;
            this.textShortcut.Visibility = Visibility.Visible;
            this.textShortcut.FontFamily = new FontFamily("Segoe UI");
            this.textShortcut.Margin = new Thickness(0, 0, 0, -15);
            this.favButton.Visibility = Visibility.Hidden;
            this.ConfigButton.Visibility = Visibility.Hidden;
            this.grid.Children.Add(this.image);
            this.grid.Children.Add(this.textVoiceName);
            this.grid.Children.Add(this.textShortcut);

            if (AudioManager.newVoicesShare.Contains(textVoice))
            {
                this.Opacity = 0.4;
                this.isAvailable = false;
            } else
            {
                this.Opacity = 1;
                this.isAvailable = true;
            }

            this.Focusable = false;
            this.favButton.Focusable = false;
            this.ConfigButton.Focusable = false;
        }        
        
        private void VoiceButton_Checked(object sender, RoutedEventArgs e)
        {
            if (isAvailable == true)
            {
                // Captured before clearing, because the onClickVoice handlers may set handledClick
                // again.
                bool prevHandledClick = handledClick;
                this.handledClick = false;
                if (this.onClickVoice != null)
                {
                    this.onClickVoice(this, null);
                }
                
                this.handledClick = false;

                // IsLoaded keeps checks made before the tile is shown, such as restoring a
                // selection, from being saved.
                if (sender != null && ((VoiceButton)sender).IsLoaded && !prevHandledClick)
                {
                    Properties.Settings.Default.VoiceNameOnExit = ((VoiceButton)sender).textVoice;
                    Properties.Settings.Default.VoiceOnExit = ((VoiceButton)sender).voiceNumberEngine;
                    Properties.Settings.Default.Save();
                }
            }
            else
            {
                this.handledClick = false;
                if (this.onClickVoiceUnavailable != null && this != null)
                {                    
                    this.onClickVoiceUnavailable(this, null);
                }
                this.handledClick = false;
            }
        }

        private void VoiceButton_MouseEnter(object sender, MouseEventArgs e)
        {            
            this.favButton.Visibility = Visibility.Visible;
            this.ConfigButton.Visibility = Visibility.Visible;
        }

        private void VoiceButton_MouseLeave(object sender, MouseEventArgs e)
        {
            this.favButton.Visibility = Visibility.Hidden;
            this.ConfigButton.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Raises the favourite event before selecting the voice. handledClick is cleared last so a
        /// later plain selection of this voice is saved again.
        /// </summary>
        private void onMouseFavourite(object sender, RoutedEventArgs e)
        {
            // Unavailable tiles ignore favourite clicks entirely.
            if (this.isAvailable == true)
            {
                handledClick = false;
                if (onClickFavourite != null)
                {
                    onClickFavourite(this, null);
                }
                this.IsChecked = true;
                this.handledClick = false;
            }
        }

        /// <summary>
        /// Unlike the favourite path, this runs without checking isAvailable. If the tile is
        /// already checked, setting IsChecked raises no Checked event.
        /// </summary>
        private void onVoiceConfig(object sender, RoutedEventArgs e)
        {
            handledClick = false;
            if (onClickConfig != null)
            {
                onClickConfig(this, null);
            }
            this.IsChecked = true;
            this.handledClick = false;
        }

        private string UppercaseFirst(string s)
        {
            if (string.IsNullOrEmpty(s))
            {
                return string.Empty;
            }
            return char.ToUpper(s[0]) + s.Substring(1);
        }

        /// <summary>
        /// Capitalises only the first letter and turns hyphens into spaces: "old-man" gives "Old
        /// man".
        /// </summary>
        private string ParseName(string s)
        {
            if (string.IsNullOrEmpty(s))
            {
                return string.Empty;
            }
            if (!s.Contains("-"))
            {
                return UppercaseFirst(s);
            }
            else
            {
                s = UppercaseFirst(s);
                return s.Replace("-", " ");
            }
        }

        /// <summary>
        /// Opacity mirrors availability: 1 when available, 0.4 when not.
        /// </summary>
        public bool isAvailable
        {
            get
            {
                return this._isAvailable;
            }
            set
            {
                this._isAvailable = value;
                if (value == true)
                {
                    this.Opacity = 1;
                } else
                {
                    this.Opacity = 0.4;
                }
            }
        }
        
        public bool isPro
        {
            get
            {
                return this.pro;
            }
        }
    }
}
