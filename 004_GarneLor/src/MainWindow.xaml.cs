/*
 * Runs the main window of a voice-changing desktop app: it wires an audio engine wrapper to device
 * lists, voice buttons, tray favourites and global keyboard shortcuts, and shows license state
 * received from a web service. OnLoad drives startup in a fixed order: update check,
 * shortcut-settings migration, AudioManager creation, event subscriptions, device setup, a
 * user-start request, then voice and toggle state restored from settings. Web replies and
 * System.Threading.Timer callbacks can arrive off the UI thread, so they pass through the
 * Dispatcher before touching controls. A low-level keyboard hook feeds the static RealKeylist,
 * SavedKeylist and repeatedshortcut fields, which are shared under a lock on RealKeylist, and
 * ModifiedShortCut uses them to record or trigger shortcuts. Most user choices are saved to
 * Properties.Settings at once so the next launch restores devices, voice, toggles and shortcuts.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Media;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Hardcodet.Wpf.TaskbarNotification;
using GarneLor.Util;
using AlreniaSDKDotNET;
using static AlreniaSDKDotNET.Alrenia;
using Keys = System.Windows.Forms.Keys;

namespace GarneLor
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Cached copy of the ShowedBetaTester setting; UserStarts_Received sets and saves it so
        /// the beta-tester thank-you dialog appears once per installation.
        /// </summary>
        private bool showedbetatester;
        /// <summary>
        /// License state last applied to the UI. UserStarts_Received compares against it so
        /// setPro(true) runs only on a free-to-pro change, which keeps periodic user-start replies
        /// from rebuilding every voice button while already pro.
        /// </summary>
        private bool isPro;
        /// <summary>
        /// Mirrors the Alertlicensemoved setting so the "license moved" alert is shown once.
        /// </summary>
        private bool alertlicensemoved;
        /// <summary>
        /// Mirrors the Alertlicenserefunded setting so the refunded-license alert is shown once.
        /// </summary>
        private bool alertlicenserefunded;
        /// <summary>
        /// Set just before programmatic shutdowns (failed foreground, mandatory or accepted
        /// update); OnClosing then skips the restore-config and default-device dialogs.
        /// </summary>
        private bool closeWithoutDialogs;
        private bool notShowPayment;

        public String companyName = "";
        /// <summary>
        /// Bundle id received by the constructor and handed to AudioManager in OnLoad.
        /// </summary>
        public String bundleid = "";
        /// <summary>
        /// Static handle to the one main window, set first thing in the constructor; AlertAsync
        /// reaches the window through it to darken the content.
        /// </summary>
        private static MainWindow window;
        /// <summary>
        /// Offer countdown minutes. With secondsForOffer, both zero means no countdown is running;
        /// UserStarts_Received starts one only in that state.
        /// </summary>
        public static int minutesForOffer;
        /// <summary>
        /// Offer countdown seconds, decremented once a second by SetAvailability on a timer thread.
        /// </summary>
        public static int secondsForOffer;
        /// <summary>
        /// Result of the latest audioManager.CheckVirtual call; false makes the caller offer to set
        /// the virtual device as the system default.
        /// </summary>
        private bool checkedVirtual;
        /// <summary>
        /// Becomes true only when the user-start reply carries a one-time-payment plan with an
        /// offer; the unlock, get-pro and locked-voice handlers open the payment window only after
        /// that.
        /// </summary>
        private bool StartStatusReceived = false;
        /// <summary>
        /// Static flag read after the payment dialog closes; when true it is reset and an email
        /// reminder is shown.
        /// </summary>
        public static bool clickOnCheckout = false;
        /// <summary>
        /// Construction time; OnClosing subtracts it from the current time to report session length
        /// in whole seconds.
        /// </summary>
        private System.DateTime start;

        /// <summary>
        /// Kept in a field so the delegate given to AudioManager stays reachable until OnClosing
        /// clears it.
        /// </summary>
        private Alrenia.ErrorCallback errorCallback;

        /// <summary>
        /// Analytics tracker, created late in OnLoad; several handlers check it for null because
        /// they can fire before it exists.
        /// </summary>
        private TelriRia analytics;

        private AudioManager audioManager;
        /// <summary>
        /// Buttons of both voice sets plus those added with AddvoiceButton_Click; handlers search
        /// it by engine number, textVoice or friendlyName.
        /// </summary>
        private List<VoiceButton> voiceButtons;
        /// <summary>
        /// Onboarding dialog shown on first run; StreamErrorManagement checks whether it is active
        /// to decide between jumping to Settings and refreshing the onboarding device page.
        /// </summary>
        private BoardingWindow boarding;
        private PaymentWindow paymentWindow;
        private AlertWindow LicenseAlert;
        private AlertWindow sampleRateWin;
        private AlertMessage ShowAlert;
        private AlertMessageBlue ShowBlueAlert;
        /// <summary>
        /// False while the microphone sample rate still has to be checked by CheckStatus; set true
        /// once checked or warned, and reset to false when the user picks a new capture device.
        /// </summary>
        bool closedSRWindow = false;
        public int opacitystart;

        /// <summary>
        /// One DeviceItem per output device; index i matches the position in
        /// audioManager.RenderDevices at the time of the last rebuild.
        /// </summary>
        private List<DeviceItem> RenderItems;
        /// <summary>
        /// One DeviceItem per input device, indexed like audioManager.CaptureDevices.
        /// </summary>
        private List<DeviceItem> CaptureItems;

        delegate void AlertCallback();
        delegate void ClientKeyCallback();
        /// <summary>
        /// Fires TaskStatus one second after startup and then every ten seconds; disposed in
        /// OnClosing.
        /// </summary>
        System.Threading.Timer timerSession;
        delegate void UpdateLatencyCallback();
        delegate void VolumeCallback();
        public delegate void AvailabilityCallback(String time);

        /// <summary>
        /// One-second countdown timer for the purchase offer; created once and disposed when the
        /// user becomes pro.
        /// </summary>
        System.Threading.Timer availableOfferTimer;
        private UpdateAlert updateWindow;
        /// <summary>
        /// Plans from the latest user-start reply; StartPayment passes them to PaymentWindow.
        /// </summary>
        private List<WebCommunicator.Plan> BuyingPlans = new List<WebCommunicator.Plan>();
        /// <summary>
        /// Tray favourite items; the same list is given to each FavouriteBarItem as its group so
        /// checking one clears the others.
        /// </summary>
        List<FavouriteBarItem> TaskBarFavourites;

        private FavouriteBarItem nofxBar;
        private KeyboardHook _hook;
        /// <summary>
        /// Static shortcut list. InitVoices puts PushToTalk, ToggleEffect and Feedback at indices 0
        /// to 2 and voice shortcuts from index 3, and the free-mode code in InitVoices and
        /// ModifiedShortCut relies on that offset of 3.
        /// </summary>
        public static List<KeyboardShortcut> shortcuts;
        private KeyboardShortcut nofxshortcut;

        private StringCollection favCollection;
        /// <summary>
        /// Keys currently held, with left and right Shift and Control folded into Shift and
        /// Control. The same field is used as the lock object for all shortcut state.
        /// </summary>
        private static List<Keys> RealKeylist = new List<Keys>();
        /// <summary>
        /// Snapshot of a shortcut's keys taken when editing starts; written back if the edit ends
        /// while the new combination clashes with another shortcut.
        /// </summary>
        private static List<Keys> SavedKeylist = new List<Keys>();
        /// <summary>
        /// True while the keys pressed during editing equal another shortcut's combination; while
        /// set, ModifiedShortCut neither saves nor triggers anything.
        /// </summary>
        private static bool repeatedshortcut = false;

        /// <summary>
        /// Base update URL; OnLoad appends the architecture folder, assembly version and user id (0
        /// when the id is empty) before starting the updater.
        /// </summary>
        private string UpdaterPath = "https://api.vendor.example/api.showcases/windowsb2c/checkupdate/";

        List<List<ToggleButton>> SwitchGroupChildren;
        List<TreeNode<ToggleButton>> SwitchGroups = new List<TreeNode<ToggleButton>>();

        /// <summary>
        /// Two-letter language prefixes for which OnRenderClick reports a headset choice to
        /// analytics.
        /// </summary>
        private List <string> availableCultures = new List<string>() { "en", "fr", "es" };
        /// <summary>
        /// Red warning label that InitVoices places at the top of ShortcutsPanel and the hook
        /// handlers show or hide.
        /// </summary>
        readonly Label lbRepeatedShortcut = new Label();

        /// <summary>
        /// True when the voice list must be fetched again from the server; computed from the saved
        /// refresh dates in OnLoad.
        /// </summary>
        bool actualizeVoices;
        /// <summary>
        /// Periodic user-start re-check, created by setPro(true) and disposed on downgrade or
        /// close.
        /// </summary>
        System.Threading.Timer callUserStarts;
        /// <summary>
        /// Passed to WebCommunicator when reading or querying the voice list, so the saved list
        /// isn't read and written at the same time.
        /// </summary>
        static readonly Mutex actualizeVoicesMutex = new Mutex();

        /// <summary>
        /// Guards the LastRefreshVoices and DueRefreshVoices settings between the reader in OnLoad
        /// and the writer in VoicesList_Received.
        /// </summary>
        static readonly Mutex DatesMutex = new Mutex();

        /// <summary>
        /// Last user-start reply; UpdateLicenseScreenUI and setPro read it, so both need a reply to
        /// have arrived first.
        /// </summary>
        WebCommunicator.UserData userData;


        /// <summary>
        /// Tray menu entry mirroring one voice button's check state. All entries share one group
        /// list, so checking one clears the rest and the tray behaves like a radio group.
        /// </summary>
        internal class FavouriteBarItem : MenuItem
        {
            public VoiceButton voice;
            private List<FavouriteBarItem> group;
            public string GroupName { get; set; }
            /// <summary>
            /// Subscribes to the voice button's click and uncheck events and copies its current
            /// check state.
            /// </summary>
            public FavouriteBarItem(VoiceButton voice, List<FavouriteBarItem> group)
            {
                this.group = group;
                Header = voice.friendlyName;
                IsCheckable = true;
                this.voice = voice;
                voice.Click += Voice_onClickVoice;
                voice.Unchecked += OnUnchecked;
                this.Click += OnClick;
                IsChecked = voice.IsChecked.Value;
            }

            /// <summary>
            /// Clears every entry in the group, then checks itself and the voice button so the tray
            /// choice selects that voice in the main window too.
            /// </summary>
            protected void OnClick(object sender, RoutedEventArgs e)
            {
                foreach (var other in group)
                {
                    other.IsChecked = false;
                }
                IsChecked = true;
                voice.IsChecked = true;
            }

            /// <summary>
            /// Keeps the tray entry in step when the voice button gets unchecked elsewhere.
            /// </summary>
            protected void OnUnchecked(object sender, EventArgs e)
            {
                IsChecked = false;
            }

            /// <summary>
            /// A click on the voice button clears the whole group first, then this entry takes the
            /// button's new state, so only the clicked voice stays checked in the tray.
            /// </summary>
            private void Voice_onClickVoice(object sender, EventArgs e)
            {
                foreach (var bar in group)
                {
                    bar.IsChecked = false;
                }
                IsChecked = voice.IsChecked.Value;
            }
        }

        /// <summary>
        /// Stores the static window reference, records the start time, makes sure an analytics
        /// client id exists, and writes that id to data.cfg under the local application data folder
        /// before building the XAML controls. Most setup waits for the Loaded event, which runs
        /// OnLoad.
        /// </summary>
        public MainWindow(String BundleID)
        {
            window = this;
            start = System.DateTime.Now;
            this.bundleid = BundleID;

            // An empty id means first run; a new GUID is saved so later runs report under the same
            // client id, which OnLoad passes to the analytics tracker.
            if (Properties.Settings.Default.anClientID == "")
            {
                Properties.Settings.Default.anClientID = Guid.NewGuid().ToString();
                Properties.Settings.Default.Save();
            }
        
            // CreateDirectory does nothing when the folder already exists, so this is fine on
            // every launch.
            string path = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Voicemod\";
            Directory.CreateDirectory(path);
            // The file is removed and recreated so it holds only the current id.
            if (File.Exists(path + "data.cfg"))
            {
                File.Delete(path + "data.cfg");
            }
            using (StreamWriter sw = File.CreateText(path + "data.cfg"))
            {
                sw.Write(Properties.Settings.Default.anClientID);
                sw.Close();
            }


            // Logging starts before InitializeComponent so failures while building controls can be
            // logged.
            LogWriter.InitLog();
            InitializeComponent();
            // The rest of startup needs the named controls and an existing window, so it is
            // deferred to OnLoad.
            this.Loaded += OnLoad;

        }

        /// <summary>
        /// Runs on a thread-pool timer once a second. It lowers the seconds, borrows a minute when
        /// seconds drop below zero and minutes remain, clamps both at zero and sends "mm:ss" to the
        /// payment window. Example: 3:00 becomes 2:59; at 0:00 no minute can be borrowed, so the
        /// result stays 00:00.
        /// </summary>
        private void SetAvailability(object state)
        {
            secondsForOffer--;

            if ((secondsForOffer < 0) && (minutesForOffer != 0))
            {
                secondsForOffer = 59;
                minutesForOffer--;
            }
            if (minutesForOffer < 0)
                minutesForOffer = 0;
            if (secondsForOffer < 0)
                secondsForOffer = 0;

            // Pads each part to two digits, for example 5 minutes 7 seconds gives "05:07".
            String secString = "";
            if (minutesForOffer < 10)
                secString += "0";
            secString += minutesForOffer.ToString() + ":";
            if (secondsForOffer < 10)
                secString += "0";
            secString += secondsForOffer.ToString();
            // Nothing is shown when no payment window exists; BeginInvoke hands the text to the UI
            // thread without waiting.
            if (paymentWindow != null)
            {

                Dispatcher.BeginInvoke(new AvailabilityCallback(paymentWindow.ActualizeDisponibleText), secString);
            }
        }

        /// <summary>
        /// Timer callback that asks the server again for user data; the reply arrives through
        /// UserStarts_Received.
        /// </summary>
        private void methodUserStarts(Object state)
        {
            WebCommunicator.UserStarts();
        }

        /// <summary>
        /// Rebuilds the License tab from the saved key and userData: every section is collapsed and
        /// every separator hidden first, then only the parts that fit the current state are shown.
        /// With a saved key it reads userData.LicenseKeyInfo, so it needs a user-start reply.
        /// </summary>
        void UpdateLicenseScreenUI()
        {
            LicenseInfo.Visibility = System.Windows.Visibility.Collapsed;
            CancelRenovation.Visibility = System.Windows.Visibility.Collapsed;
            ActivateLicense.Visibility = System.Windows.Visibility.Collapsed;
            ActivateNewLicense.Visibility = System.Windows.Visibility.Collapsed;

            SeparatorLicenseInfo.Visibility = System.Windows.Visibility.Hidden;
            SeparatorCancelRenovation.Visibility = System.Windows.Visibility.Hidden;
            SeparatorActivateLicense.Visibility = System.Windows.Visibility.Hidden;
            SeparatorActivateNewLicense.Visibility = System.Windows.Visibility.Hidden;

            // No saved key, so only the activation form is offered.
            if (Properties.Settings.Default.LicenseKey == "")
            {
                ActivateLicense.Visibility = System.Windows.Visibility.Visible;
                SeparatorActivateLicense.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                // LicenseInfo tells whether this installation is linked to the saved key.
                switch (userData.LicenseKeyInfo.LicenseInfo)
                {
                    // Linked key: fill in the key, product, status and payment method, then adjust
                    // the rows for subscription or one-time-payment licenses.
                    case "uuid_linked_with_license":
                        LicenseKeyText.Text = Properties.Settings.Default.LicenseKey;
                        LicenseType.Text = userData.LicenseKeyInfo.ProductName;
                        LicenseStatusText.Text = userData.LicenseKeyInfo.LicenseStatus;
                        PaymentMethod.Text = userData.LicenseKeyInfo.PaymentMethod;
                        LicenseTypeRow.Visibility = System.Windows.Visibility.Visible;
                        PaymentMethodRow.Visibility = System.Windows.Visibility.Visible;
                        // Subscription license: status and expiry rows are shown, and the payment
                        // and cancel controls depend on the subscription status.
                        if (userData.LicenseKeyInfo.TypeLicense == "subscription")
                        {
                            SubscriptionStatus.Text = userData.LicenseKeyInfo.SubscriptionStatus;
                            ExpirationDate.Text = userData.LicenseKeyInfo.ExpirationDate;
                            SubscriptionStatusRow.Visibility = System.Windows.Visibility.Visible;
                            ExpirationDateRow.Visibility = System.Windows.Visibility.Visible;

                            // An active license is green and tags the user as a subscription user
                            // in analytics.
                            if (userData.LicenseKeyInfo.LicenseStatus == "active")
                            {
                                LicenseStatusText.Foreground = System.Windows.Media.Brushes.LawnGreen;
                                TelriRia.SetUserCategory("subscription");

                                // An active subscription can be cancelled or have its payment
                                // method changed.
                                if (userData.LicenseKeyInfo.SubscriptionStatus == "active")
                                {
                                    SubscriptionStatus.Foreground = System.Windows.Media.Brushes.LawnGreen;
                                    ChangePaymentMethodSeparator.Visibility = System.Windows.Visibility.Visible;
                                    ChangePaymentMethod.Visibility = System.Windows.Visibility.Visible;
                                    CancelRenovation.Visibility = System.Windows.Visibility.Visible;
                                    SeparatorCancelRenovation.Visibility = System.Windows.Visibility.Visible;
                                }
                                else
                                {
                                    // A deleted or expired subscription can no longer change its
                                    // payment method; cancel stays collapsed from the reset at the
                                    // top.
                                    if (userData.LicenseKeyInfo.SubscriptionStatus == "deleted" ||
                                        userData.LicenseKeyInfo.SubscriptionStatus == "expired")
                                    {
                                        SubscriptionStatus.Foreground = System.Windows.Media.Brushes.OrangeRed;
                                        ChangePaymentMethodSeparator.Visibility = System.Windows.Visibility.Hidden;
                                        ChangePaymentMethod.Visibility = System.Windows.Visibility.Collapsed;
                                    }
                                    else
                                    {
                                        // Any other subscription status keeps both change-payment
                                        // and cancel available, but the status is shown in orange.
                                        SubscriptionStatus.Foreground = System.Windows.Media.Brushes.OrangeRed;
                                        ChangePaymentMethodSeparator.Visibility = System.Windows.Visibility.Visible;
                                        ChangePaymentMethod.Visibility = System.Windows.Visibility.Visible;
                                        CancelRenovation.Visibility = System.Windows.Visibility.Visible;
                                        SeparatorCancelRenovation.Visibility = System.Windows.Visibility.Visible;
                                    }
                                }
                            }
                            else
                            {
                                // An inactive license hides expiry and payment details and offers
                                // to activate a new license.
                                LicenseStatusText.Foreground = System.Windows.Media.Brushes.OrangeRed;
                                SubscriptionStatus.Foreground = System.Windows.Media.Brushes.OrangeRed;
                                ExpirationDateRow.Visibility = System.Windows.Visibility.Collapsed;
                                PaymentMethodRow.Visibility = System.Windows.Visibility.Collapsed;
                                ActivateNewLicense.Visibility = System.Windows.Visibility.Visible;
                                SeparatorActivateNewLicense.Visibility = System.Windows.Visibility.Visible;
                            }
                        }

                        // One-time-payment license: subscription rows and change-payment are
                        // hidden whatever the status.
                        if (userData.LicenseKeyInfo.TypeLicense == "oneTimePayment")
                        {
                            SubscriptionStatusRow.Visibility = System.Windows.Visibility.Collapsed;
                            ExpirationDateRow.Visibility = System.Windows.Visibility.Collapsed;
                            ChangePaymentMethodSeparator.Visibility = System.Windows.Visibility.Collapsed;
                            ChangePaymentMethod.Visibility = System.Windows.Visibility.Collapsed;
                            // An active lifetime license is green and tags the user as lifetime in
                            // analytics.
                            if (userData.LicenseKeyInfo.LicenseStatus == "active")
                            {
                                LicenseStatusText.Foreground = System.Windows.Media.Brushes.LawnGreen;
                                TelriRia.SetUserCategory("lifetime");
                            }
                            else
                            {
                                // An inactive lifetime license offers to activate a new one.
                                LicenseStatusText.Foreground = System.Windows.Media.Brushes.OrangeRed;
                                PaymentMethodRow.Visibility = System.Windows.Visibility.Collapsed;
                                ActivateNewLicense.Visibility = System.Windows.Visibility.Visible;
                                SeparatorActivateNewLicense.Visibility = System.Windows.Visibility.Visible;
                            }
                        }

                        LicenseInfo.Visibility = System.Windows.Visibility.Visible;
                        SeparatorLicenseInfo.Visibility = System.Windows.Visibility.Visible;
                        break;

                    // The key is known but linked elsewhere or replaced by another key; only the
                    // key and a reactivation message are shown.
                    case "license_not_linked_with_uuid":
                    case "user_related_other_licenseKey":
                        LicenseKeyText.Text = Properties.Settings.Default.LicenseKey;
                        LicenseStatusText.Text = "Something has changed. Please, reactivate the license.";
                        LicenseStatusText.Foreground = System.Windows.Media.Brushes.OrangeRed;
                        LicenseKeyText.Visibility = System.Windows.Visibility.Visible;
                        LicenseStatusText.Visibility = System.Windows.Visibility.Visible;
                        LicenseTypeRow.Visibility = System.Windows.Visibility.Collapsed;
                        SubscriptionStatusRow.Visibility = System.Windows.Visibility.Collapsed;
                        ExpirationDateRow.Visibility = System.Windows.Visibility.Collapsed;
                        PaymentMethodRow.Visibility = System.Windows.Visibility.Collapsed;
                        LicenseInfo.Visibility = System.Windows.Visibility.Visible;
                        ActivateNewLicense.Visibility = System.Windows.Visibility.Visible;
                        SeparatorLicenseInfo.Visibility = System.Windows.Visibility.Visible;
                        SeparatorActivateNewLicense.Visibility = System.Windows.Visibility.Visible;
                        break;

                    // Any other LicenseInfo value shows the info section with whatever it already
                    // holds.
                    default:
                        LicenseInfo.Visibility = System.Windows.Visibility.Visible;
                        SeparatorLicenseInfo.Visibility = System.Windows.Visibility.Visible;
                        break;
                }
            }
        }

        /// <summary>
        /// Adapter from BoardingWindow's static event, so onboarding errors get the same dialogs as
        /// errors raised here.
        /// </summary>
        private void StreamErrorManagementCallback(object sender, StreamInfo info)
        {
            StreamErrorManagement(info);
        }

        /// <summary>
        /// Maps a stream error code to a dialog and runs it synchronously on the UI thread with
        /// Dispatcher.Invoke, so callers on any thread wait until the user closes it. Codes not
        /// listed in the switch show nothing.
        /// </summary>
        private void StreamErrorManagement(StreamInfo info)
        {
            StackTrace t = null;
            MethodBase methodBase = null;
            // For the four codes that go to the exception dialog, the stack trace is captured on
            // the calling thread before dispatching; frame 0 is this method.
            if (info.error == VmErrorCode.PaWasapiDeviceInvalidated 
                || info.error == VmErrorCode.VmErrorSNLicency 
                || info.error == VmErrorCode.PaUnanticipatedHostError 
                || info.error == VmErrorCode.PaInvalidDevice)
            {
                t = new StackTrace();
                methodBase = t.GetFrame(0).GetMethod();
            }
            Action display = () =>
            {
                switch (info.error)
                {
                    // Input device failure: an empty name gets the "no device" text, otherwise the
                    // device name is appended to the message.
                    case VmErrorCode.VmErrorInputDevice:
                        new AlertMessage
                            (Properties.Resources.invaliddevice_title
                                , info.inputDeviceName == "" ? Properties.Resources.blankinputdevice_text : Properties.Resources.invaliddevice_text + "\n\r" + info.inputDeviceName
                                , false)
                            {
                                Owner = this
                            }.ShowDialog();
                        // Jumps to the Settings tab only for a named device and only when
                        // onboarding isn't the active window, so onboarding keeps focus.
                        if (info.inputDeviceName != "" && (boarding == null || boarding != null && !boarding.IsActive))
                        {
                            TabControlWindow.SelectedItem = SettingsScreen;
                        }
                        break;
                    case VmErrorCode.VmErrorOutputDevice:
                        new AlertMessage
                            (Properties.Resources.invaliddevice_title
                                , info.outputDeviceName == "" ? Properties.Resources.blankoutputdevice_text : Properties.Resources.invaliddevice_text + "\n\r" + info.outputDeviceName
                                , false)
                            {
                                Owner = this
                            }.ShowDialog();
                        if (info.outputDeviceName != "" && (boarding == null || boarding != null && !boarding.IsActive))
                        {
                            TabControlWindow.SelectedItem = SettingsScreen;
                        }
                        break;
                    // Missing driver: the window is dimmed around DriverAlert, devices are listed
                    // again without restarting, and the stream is then started with the current
                    // selection.
                    case VmErrorCode.VmErrorDriver:
                        SetWindowDark(true);
                        DriverAlert driveralert = new DriverAlert(audioManager)
                        {
                            Owner = this
                        };
                        driveralert.ShowDialog();
                        SetWindowDark(false);
                        RefreshDevices(false);
                        audioManager.Init(audioManager.SelectedCaptureName, audioManager.SelectedRenderName);
                        break;
                    // Microphone in use by another program: the capture selection is cleared, then
                    // either the Settings list or the onboarding device page is rebuilt so the
                    // user can choose again.
                    case VmErrorCode.PaDeviceUnavailable:
                        new AlertMessage
                            (Properties.Resources.deviceinuse_title
                                , info.inputDeviceName + " " + Properties.Resources.deviceinuse_text + "\n\r"
                                , false)
                            {
                                Owner = this
                            }.ShowDialog();
                        if (boarding == null || boarding != null && !boarding.IsActive)
                        {
                            TabControlWindow.SelectedItem = SettingsScreen;
                            audioManager.SelectedCaptureName = "";
                            RefreshDevices(false);
                        }
                        else
                        {
                            audioManager.SelectedCaptureName = "";
                            if (boarding.devicePage != null)
                                boarding.devicePage.InitDevices();
                        }
                        break;
                    // Unsupported input sample rate only gets an alert; the stream is not
                    // restarted here.
                    case VmErrorCode.VmErrorInvalidSampleRateInput:
                        new AlertMessage(
                            Properties.Resources.invalidInputSampleRate_title,
                            Properties.Resources.invalidInputSampleRate_text,
                            false)
                        {
                            Owner = this
                        }.ShowDialog();
                        break;
                    case VmErrorCode.VmErrorSNLicency:
                    case VmErrorCode.PaUnanticipatedHostError:
                    case VmErrorCode.PaInvalidDevice:
                    case VmErrorCode.PaWasapiDeviceInvalidated:
                        // Picks the device name reported with each code; PaInvalidDevice names the
                        // driver itself.
                        String deviceName = "";
                        if (info.error == VmErrorCode.VmErrorSNLicency)
                            deviceName = info.inputDeviceName;
                        if (info.error == VmErrorCode.PaUnanticipatedHostError)
                            deviceName = info.outputDeviceName;
                        if (info.error == VmErrorCode.PaInvalidDevice)
                            deviceName = "Alrenia Audio Driver";
                        if (info.error == VmErrorCode.PaWasapiDeviceInvalidated)
                            deviceName = info.inputDeviceName;
                        // Sends the code, device name and raw paError value, with the stack trace
                        // captured before dispatching, to the exception dialog.
                        var exc = ExceptionDialog.BuildFromNotException("AlreniaError : " + info.error.ToString(),
                                                                         new Dictionary<string, string> {
                                                                            { "deviceName", deviceName},
                                                                            { "paError", info.paError.ToString() }}, 
                                                                            t, methodBase, this);
                        exc.ShowDialog();
                        break;
                }
            };
            // Invoke blocks until the dialog chain ends, so the caller's next Init or refresh runs
            // after the user has acted.
            Dispatcher.Invoke(display);
        }

        /// <summary>
        /// Raises the window by making it topmost, restoring it when minimized or hidden,
        /// activating it and then clearing topmost, so it comes to the front without staying above
        /// other windows.
        /// </summary>
        public void BringToForeground()
        {
            try
            {
                Topmost = true;
                if (WindowState == WindowState.Minimized || Visibility == Visibility.Hidden)
                {
                    Show();
                    WindowState = WindowState.Normal;
                }
                Activate();
                Topmost = false;
                Focus();
            }
            catch (Exception ex)
            {
                // Any failure is logged and the application shuts down with closeWithoutDialogs
                // set, so OnClosing shows no prompts.
                LogWriter.LogWrite("Failed bringing main window to foreground:");
                LogWriter.LogWrite(ex.StackTrace.ToString());
                closeWithoutDialogs = true;
                System.Windows.Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// Encodes the UTF-8 bytes as Base64, for example "Hi" becomes "SGk="; OnLoad uses it to
        /// compare the update notes file with the saved value.
        /// </summary>
        private String Base64Encode(String plainText)
        {
            var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);
            return Convert.ToBase64String(plainTextBytes);
        }

        /// <summary>
        /// Shows a modal alert from any thread: Invoke runs it on the UI thread and returns only
        /// after it is closed.
        /// </summary>
        public void ShowAlertMessage(String title, String message, Boolean contactus)
        {
            Dispatcher.Invoke(
                new Action
                (() =>
                {
                    ShowAlert = new AlertMessage(title, message, contactus)
                    {
                        Owner = this
                    };
                    ShowAlert.ShowDialog();
                })
            );
        }

        /// <summary>
        /// Same as ShowAlertMessage but with the blue informational alert.
        /// </summary>
        public void ShowBlueAlertMessage(String title, String message)
        {
            Dispatcher.Invoke(
                new Action
                (() =>
                {
                    ShowBlueAlert = new AlertMessageBlue(title, message)
                    {
                        Owner = this
                    };
                    ShowBlueAlert.ShowDialog();
                })
            );
        }

        /// <summary>
        /// Assembly version of the running executable, used in the cancel and payment-method query
        /// strings.
        /// </summary>
        public static Version GetRunningVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version;
        }

        /// <summary>
        /// Marks a shortcut box as being edited (dimmed, accent colour) or as idle (full opacity,
        /// grey text, dark border).
        /// </summary>
        private void setVisualShortCut(KeyboardShortcut kb)
        {
            if (kb.Clicked)
            {
                kb.fShortcut.Opacity = 0.6;
                kb.fShortcut.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#FF5820");
                kb.fShortcut.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#FF5820");
            }
            else
            {
                kb.fShortcut.Opacity = 1;
                kb.fShortcut.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#AEAFB1");
                kb.fShortcut.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#4C4F56");
            }
        }

        /// <summary>
        /// Leaves edit mode for any shortcut being edited. When a repeated combination is pending,
        /// the saved keys are written back first so the clashing keys are not kept.
        /// </summary>
        private void LeaveShortCut_Received(object sender, KeyboardShortcut kb)
        {
            lock (RealKeylist)
            {
                foreach (var shortcut in shortcuts)
                {
                    if (shortcut.Clicked)
                    {
                        // repeatedshortcut is cleared before the write-back because
                        // ModifiedShortCut skips saving while it is set; with Clicked still true,
                        // ModifiedShortCut copies RealKeylist (now SavedKeylist) into KeyList and
                        // saves it.
                        if (repeatedshortcut)
                        {
                            lbRepeatedShortcut.Visibility = Visibility.Hidden;
                            repeatedshortcut = false;
                            shortcut.KeyList = SavedKeylist.ToList();
                            RealKeylist = SavedKeylist.ToList();
                            ModifiedShortCut(shortcut);
                            RealKeylist.Clear();
                        }
                        shortcut.Clicked = false;
                        setVisualShortCut(shortcut);
                    }
                }
            }
        }

        /// <summary>
        /// Toggles edit mode on the clicked shortcut and ends edit mode on all others, restoring
        /// any that had a pending clash. Held keys are cleared and the clicked shortcut's keys are
        /// copied so a clash can be undone later.
        /// </summary>
        private void ModifiedShortCut_Received(object sender, KeyboardShortcut kb)
        {
            // Clicking the same shortcut twice turns edit mode off again.
            kb.Clicked = !kb.Clicked;
            setVisualShortCut(kb);
            lock (RealKeylist)
            {
                //Leave any other shortcut edit mode
                foreach (var shortcut in shortcuts)
                {
                    if (shortcut != kb && shortcut.Clicked)
                    {
                        if (repeatedshortcut)
                        {
                            lbRepeatedShortcut.Visibility = Visibility.Hidden;
                            repeatedshortcut = false;
                            shortcut.KeyList = SavedKeylist.ToList();
                            RealKeylist = SavedKeylist.ToList();
                            ModifiedShortCut(shortcut);
                            RealKeylist.Clear();
                        }
                        shortcut.Clicked = false;
                        setVisualShortCut(shortcut);
                    }
                }
                RealKeylist.Clear();
                // The snapshot is taken after other edits are closed, so it belongs to kb only.
                SavedKeylist = kb.KeyList.ToList();
            }
        }

        /// <summary>
        /// Sets a shortcut to "off": with RealKeylist cleared and Clicked forced on,
        /// ModifiedShortCut stores an empty key list and saves it; for push-to-talk the saved value
        /// becomes just "PTT".
        /// </summary>
        private void DeletedShortCut_Received(object sender, KeyboardShortcut kb)
        {
            kb.fShortcut.Opacity = 1;
            kb.fShortcut.Foreground = Brushes.White;
            kb.fShortcut.Text = Properties.Resources.off;
            lock (RealKeylist)
            {
                RealKeylist.Clear();
                kb.Clicked = true;
                ModifiedShortCut(kb);
                // The loop also reaches kb, because its Clicked was just set, so kb leaves edit
                // mode too.
                foreach (var shortcut in shortcuts)
                {
                    if (shortcut.Clicked)
                    {
                        if (repeatedshortcut)
                        {
                            lbRepeatedShortcut.Visibility = Visibility.Hidden;
                            repeatedshortcut = false;
                            shortcut.KeyList = SavedKeylist.ToList();
                            RealKeylist = SavedKeylist.ToList();
                            ModifiedShortCut(shortcut);
                            RealKeylist.Clear();
                        }
                        shortcut.Clicked = false;
                        setVisualShortCut(shortcut);
                    }
                }
            }
        }

        /// <summary>
        /// Handles the user-start reply, which may arrive on a non-UI thread. It stores the data,
        /// enforces terms for beta testers, applies the pro state and License tab on the UI thread,
        /// shows one-time license alerts, runs the offer countdown and, when needed, asks for the
        /// voice list.
        /// </summary>
        private void UserStarts_Received(object sender, WebCommunicator.UserData e)
        {
            userData = e;

            var tsAccepted = Properties.Settings.Default.TermsAccepted;

            // Beta testers must accept the terms first; the setting is read again after the modal
            // dialog, and refusal closes the main window.
            if (userData.BetaTester && !(tsAccepted))
            {
                // Show Terms dialog on the window's thread: the start response may arrive on another.
                Dispatcher.Invoke(new Action(() =>
                {
                    var termsWindow = new Terms()
                    {
                        Owner = this
                    };
                    termsWindow.ShowDialog();
                }));

                tsAccepted = Properties.Settings.Default.TermsAccepted;

                if (!(tsAccepted))
                {
                    Dispatcher.Invoke(new Action(() =>
                    {
                        this.Close();
                    }));
                }
            }

            // Plans are kept for the payment window even when the user is already pro.
            BuyingPlans = e.Plans;
            // Only the exact status "active" counts as pro; "refunded" or any other status counts
            // as free.
            Boolean pro = e.LicenseKeyInfo.LicenseStatus == "active";
            TelriRia.SetProVersion(pro);
            Dispatcher.Invoke(new Action(() =>
            {
                // setPro rebuilds every voice button, so for pro it runs only on a change from
                // free; a free reply always runs it so the free state is reapplied.
                if (pro)
                {
                    if (!isPro)
                    {
                        setPro(pro);
                    }
                }
                else
                {
                    setPro(pro);
                }
                isPro = pro;

                showedbetatester = Properties.Settings.Default.ShowedBetaTester;
                // The beta thank-you dialog is shown once, only to non-pro beta testers, and the
                // flag is saved before showing it.
                if (!pro && userData.BetaTester && !showedbetatester)
                {
                    // Show Thank You Beta dialog
                    showedbetatester = true;
                    Properties.Settings.Default.ShowedBetaTester = showedbetatester;
                    Properties.Settings.Default.Save();

                    SetWindowDark(true);
                    new BoardingBetaTesters().ShowDialog();
                    SetWindowDark(false);
                }

                UpdateLicenseScreenUI();

            }));

            alertlicensemoved = Properties.Settings.Default.Alertlicensemoved;
            // Tells the user once that the license was moved; the flag is saved before the alert
            // so it isn't repeated.
            if (userData.LicenseKeyInfo.LicenseInfo == "license_not_linked_with_uuid" && !alertlicensemoved)
            {
                // Show Alert license moved to a subs
                alertlicensemoved = true;
                Properties.Settings.Default.Alertlicensemoved = alertlicensemoved;
                Properties.Settings.Default.Save();

                ShowAlertMessage(Properties.Resources.alertlinklicenseemail_title, Properties.Resources.alertmovedlicense, false);
            }

            alertlicenserefunded = Properties.Settings.Default.Alertlicenserefunded;
            // Tells the user once about a refund, saving the flag first in the same way.
            if (userData.LicenseKeyInfo.LicenseStatus == "refunded" && !alertlicenserefunded)
            {
                // Show Alert refunded
                alertlicenserefunded = true;
                Properties.Settings.Default.Alertlicenserefunded = alertlicenserefunded;
                Properties.Settings.Default.Save();

                ShowAlertMessage("License refunded", "Your license is currently not available due to a refunded payment.", false);
            }

            //Launch offer timer!
            if (minutesForOffer == 0 && secondsForOffer == 0 && !pro)
            {
                if (e.Plans.Exists(p => { return p.InternalName == "onetimepayment"; }))
                {

                    if (e.Plans.Find(p => { return p.InternalName == "onetimepayment"; }).Offer)
                    {
                        StartStatusReceived = true;
                        // The timer is created once; later replies only change the minutes and
                        // seconds it counts down.
                        if (availableOfferTimer == null)
                        {
                            availableOfferTimer = new System.Threading.Timer(SetAvailability, "Actualize", 1000, 1000);
                        }

                        WebCommunicator.Plan offer = e.Plans.Find(p => { return p.InternalName == "onetimepayment"; });
                        String savedPId = Properties.Settings.Default.ProductID;
                        String currentPId = offer.ProductID;
                        // A new product id means a new offer: its duration and the current time
                        // are saved and the full duration starts. The same id resumes from the
                        // saved start, so restarting the app doesn't reset the offer.
                        if (currentPId != savedPId)
                        {
                            Properties.Settings.Default.ProductID = currentPId;
                            Properties.Settings.Default.OfferDuration = offer.OfferInfo.OfferDuration;
                            Properties.Settings.Default.FirstLaunch = DateTime.Now;
                            Properties.Settings.Default.Save();
                            minutesForOffer = Convert.ToInt32(offer.OfferInfo.OfferDuration);
                            secondsForOffer = 0;

                        }
                        else
                        {
                            int duration = int.Parse(Properties.Settings.Default.OfferDuration);
                            System.DateTime first = Properties.Settings.Default.FirstLaunch;
                            // Remaining time is saved start plus duration minus now. Example: a
                            // 30-minute offer started 12 min 20 s ago leaves 17:40, so minutes 17
                            // and seconds 40.
                            TimeSpan timer = first.AddMinutes(duration) - DateTime.Now;
                            minutesForOffer = timer.Minutes;
                            secondsForOffer = timer.Seconds;

                            // A negative remainder means the offer has expired, so the countdown
                            // stays at zero.
                            if (timer.TotalMilliseconds < 0)
                            {
                                minutesForOffer = 0;
                                secondsForOffer = 0;
                            }
                        }
                    }
                }
            }

            // Pro users see no offer: the countdown is zeroed and the timer is stopped and
            // released.
            if (pro)
            {
                minutesForOffer = 0;
                secondsForOffer = 0;
                if (availableOfferTimer != null)
                {
                    availableOfferTimer.Change(Timeout.Infinite, Timeout.Infinite);
                    availableOfferTimer.Dispose();
                    availableOfferTimer = null;
                }
            }

            // The voice list is fetched only for free users when OnLoad decided it was due; the
            // result comes back through VoicesList_Received.
            if (actualizeVoices && !pro)
            {
                WebCommunicator.SendVoiceQuery(actualizeVoicesMutex);
            }
        }

        /// <summary>
        /// Linking succeeded: the buttons disabled by BTActivate_Click are enabled again, and a new
        /// user-start request brings the updated license state.
        /// </summary>
        private void LinkLicense_Received(object sender, EventArgs e)
        {
            BTActivate.IsEnabled = true;
            BTActivate.Content = Properties.Resources.btactivate_activate;
            BTGetVMPRO.IsEnabled = true;
            UnlockVoices.IsEnabled = true;

            WebCommunicator.UserStarts();
        }

        /// <summary>
        /// Linking failed: the buttons are enabled again and the server's error code decides the
        /// follow-up; empty or invalid id and empty license are ignored silently.
        /// </summary>
        private void LinkLicense_Error(object sender, String error)
        {
            BTActivate.IsEnabled = true;
            BTActivate.Content = Properties.Resources.btactivate_activate;
            BTGetVMPRO.IsEnabled = true;
            UnlockVoices.IsEnabled = true;

            switch (error)
            {
                case "invalid_uuid":
                case "empty_uuid":
                case "empty_license":
                    break;

                case "license_not_active":
                    ShowAlertMessage
                        (Properties.Resources.licensenotactive_title, Properties.Resources.licensenotactive_text, true);
                    break;

                case "license_already_linked": // solución, refresca los datos llamando de nuevo a sdk_UserStart
                    WebCommunicator.UserStarts();
                    break;

                case "verify_new_link_via_email": // verificar con un email
                    new AlertLinkLicenseViaEmail() { Owner = this }
                        .ShowDialog();
                    break;
            }
        }


        /// <summary>
        /// Confirms that the license-recovery email was sent.
        /// </summary>
        private void RecoverLicense_Received(object sender, EventArgs e)
        {
            ShowBlueAlertMessage("Email sent", "An email has been sent to you with your license information.");
        }

        /// <summary>
        /// Only an unregistered email shows an alert; id errors are ignored.
        /// </summary>
        private void RecoverLicense_ErrorReceived(object sender, String error)
        {
            switch (error)
            {
                case "invalid_uuid":
                case "empty_uuid":
                    break;

                case "email_not_registered":
                    ShowAlertMessage(Properties.Resources.receivedlicenseerror_title, Properties.Resources.receivedlicenseerror_text, true);
                    break;
            }
        }

        private void ShowHideMenu(String storyboard, FrameworkElement pnl)
        {
            (FindResource(storyboard) as Storyboard).Begin(pnl);
            // Runs the named storyboard resource on the panel. For the search panel the icon and
            // arrow are swapped by looking for "Show" or "Hide" in the key, for example
            // "sbShowLeftMenu" shows the arrow.
            if (pnl.Equals(LeftPnlSearch))
            {
                if (storyboard.Contains("Show"))
                {
                    imageSearchSlide.Visibility = System.Windows.Visibility.Hidden;
                    arrowSearchSlide.Visibility = System.Windows.Visibility.Visible;
                }
                else if (storyboard.Contains("Hide"))
                {
                    imageSearchSlide.Visibility = System.Windows.Visibility.Visible;
                    arrowSearchSlide.Visibility = System.Windows.Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// Hear-my-voice toggle: the value goes to the engine, tray item and analytics, and is
        /// saved as isFeedbackOnExit, which OnLoad restores on the next launch.
        /// </summary>
        private void Feedback_Click(object sender, RoutedEventArgs e)
        {
            ToggleButton fb = (ToggleButton)sender;
            audioManager.FeedbackEnabled = fb.IsChecked.Value;
            TaskbarFeedbackItem.IsChecked = fb.IsChecked.Value;
            analytics.IsListeningVoice(fb.IsChecked.Value);
            Properties.Settings.Default.isFeedbackOnExit = audioManager.FeedbackEnabled;
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Effects toggle: same mirroring as Feedback_Click, saved as isEffectOnExit.
        /// </summary>
        private void ToggleEffect_Click(object sender, RoutedEventArgs e)
        {
            ToggleButton fx = (ToggleButton)sender;
            audioManager.FxEnabled = fx.IsChecked.Value;
            TaskbarFxItem.IsChecked = fx.IsChecked.Value;
            analytics.IsUsingEffects(fx.IsChecked.Value);
            Properties.Settings.Default.isEffectOnExit = audioManager.FxEnabled;
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Background toggle: applied to the engine and saved as isBackgroundOnExit.
        /// </summary>
        private void ToggleBackground_Click(object sender, RoutedEventArgs e)
        {
            ToggleButton bgnd = (ToggleButton)sender;
            audioManager.BackgroundEnabled = bgnd.IsChecked.Value;
            Properties.Settings.Default.isBackgroundOnExit = audioManager.BackgroundEnabled;
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Opens the payment window only after a user-start reply has supplied offer data.
        /// </summary>
        private void UnlockVoices_Click(object sender, RoutedEventArgs e)
        {
            if (StartStatusReceived) StartPayment();
        }

        /// <summary>
        /// Moving the main window closes the open payment window.
        /// </summary>
        private void OnLocationchanged(object sender, EventArgs e)
        {
            paymentWindow.Close();
            paymentWindow.ShowActivated = false;
            this.Focusable = true;
        }

        /// <summary>
        /// Lightens a hovered grid button to RGB 66,69,75; Buttons_MouseLeave sets it back to
        /// 46,49,55.
        /// </summary>
        private void Buttons_MouseEnter(object sender, MouseEventArgs e)
        {
            if (sender is Grid)
            {
                Grid usedButton = sender as Grid;
                SolidColorBrush newColor = new SolidColorBrush(System.Windows.Media.Color.FromRgb(66, 69, 75));
                usedButton.Background = newColor;
            }
        }

        private void Buttons_MouseLeave(object sender, MouseEventArgs e)
        {
            if (sender is Grid)
            {
                Grid usedButton = sender as Grid;
                SolidColorBrush newColor = new SolidColorBrush(System.Windows.Media.Color.FromRgb(46, 49, 55));
                usedButton.Background = newColor;
            }
        }

        /// <summary>
        /// Runs on tab changes. Any shortcut being edited is closed, with a pending clash restored,
        /// and then, if the event came from the TabControl itself, analytics gets the screen name
        /// and side panels are closed when leaving the voices tab.
        /// </summary>
        private void MenuChange(object sender, SelectionChangedEventArgs e)
        {
            lock (RealKeylist)
            {
                if (shortcuts != null)
                {
                    foreach (var shortcut in shortcuts)
                    {
                        if (shortcut.Clicked)
                        {
                            if (repeatedshortcut)
                            {
                                lbRepeatedShortcut.Visibility = Visibility.Hidden;
                                repeatedshortcut = false;
                                shortcut.KeyList = SavedKeylist.ToList();
                                RealKeylist = SavedKeylist.ToList();
                                ModifiedShortCut(shortcut);
                                RealKeylist.Clear();
                            }
                            shortcut.Clicked = false;
                            setVisualShortCut(shortcut);
                        }
                    }
                }
            }
            // SelectionChanged bubbles up from inner selectors, so only events whose source is the
            // TabControl count as tab switches.
            if (e.Source is TabControl)
            {
                if (analytics != null)
                {
                    if (VoicesScreen.IsSelected)
                    {
                        analytics.SetCurrentScreen(VoicesScreen.Name);
                    }
                    else if (SettingsScreen.IsSelected)
                    {
                        analytics.SetCurrentScreen(SettingsScreen.Name);
                        // The storyboards move panels by margin; a right margin of 0 is treated as
                        // the voice config panel being open, so it is slid away and its voice's
                        // config state is cleared.
                        if (VoiceConfigMenu.Margin.Right == 0)
                        {
                            ShowHideMenu("sbRemoveWrapPanelRightMargin", VoicesScrollViewer);
                            ShowHideMenu("sbHideRightMenu", VoiceConfigMenu);

                            VoiceButton voiceButton = voiceButtons.Find(x => x.friendlyName == VoiceConfigVoiceName.Text);

                            if (voiceButton != null)
                            {
                                voiceButton.ConfigChecked = false;
                            }
                        }
                        // A left margin of 0 means the search panel is open; closing it also
                        // clears the search, which shows every voice again.
                        if (LeftPnlSearch.Margin.Left == 0)
                        {
                            ShowHideMenu("sbHideLeftMenu", LeftPnlSearch);
                            SearchText.Text = "";
                            SearchText.Focusable = false;
                        }
                    }
                    else if (LicenseScreen.IsSelected)
                    {
                        // The License tab is rebuilt each time it opens so it shows the latest
                        // userData.
                        UpdateLicenseScreenUI();
                        analytics.SetCurrentScreen(LicenseScreen.Name);
                        if (VoiceConfigMenu.Margin.Right == 0)
                        {
                            ShowHideMenu("sbRemoveWrapPanelRightMargin", VoicesScrollViewer);
                            ShowHideMenu("sbHideRightMenu", VoiceConfigMenu);

                            VoiceButton voiceButton = voiceButtons.Find(x => x.friendlyName == VoiceConfigVoiceName.Text);

                            if (voiceButton != null)
                            {
                                voiceButton.ConfigChecked = false;
                            }
                        }
                        
                        if (LeftPnlSearch.Margin.Left == 0)
                        {
                            ShowHideMenu("sbHideLeftMenu", LeftPnlSearch);
                            SearchText.Text = "";
                            SearchText.Focusable = false;
                        }
                    }
                }
            }
        }

        private void Company_Click(object sender, RoutedEventArgs e)
        {
            ExternalBrowserOpener.Navigate(this, "https://www.vendor.example/voice-changer-how-to-windows/", true);
        }

        private void ContactButton_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ExternalBrowserOpener.Navigate(this, "https://www.vendor.example/info-alrenia-windows/", true);
        }

        /// <summary>
        /// The clicked button's Name picks the share target and is recorded in analytics first;
        /// names must match exactly, and any other name is only recorded.
        /// </summary>
        internal void Share_Click(object sender, RoutedEventArgs e)
        {
            string shared = (sender as System.Windows.Controls.Button).Name;
            TelriRia.Shared(shared);

            switch (shared)
            {
                case "Facebook":
                    ExternalBrowserOpener.Navigate(this, "https://www.facebook.com/sharer.php?u=https://www.vendor.example/free-voice-changer-software/", true);
                    break;
                case "Twitter":
                    ExternalBrowserOpener.Navigate(this, "https://twitter.com/intent/tweet?url=https%3A%2F%2Fwww.vendor.example&text=I%20found%20this%20voice%20changer%20for%20windows.%20%F0%9F%98%9D%20%F0%9F%8E%AE%20It%E2%80%99s%20the%20funniest%20thing%20I%20made%20in%202018%20&hashtags=alrenia,%20voicechanger", true);
                    break;
                case "Reddit":
                    ExternalBrowserOpener.Navigate(this, "https://www.reddit.com/submit?url=https://www.vendor.example/free-voice-changer-software/&title=I%20found%20this%20voice%20changer%20for%20windows.%20%F0%9F%98%9D%20%F0%9F%8E%AE%20It%E2%80%99s%20the%20funniest%20thing%20I%20made%20in%202018%20", true);
                    break;
                case "Mail":
                    String Subject = "FREE%20Voice%20changer%20for%20Discord,%20Twitch,%20Skype…%20LOOOOOOL";
                    String Body = "Check%20it%20out%20!%0D%0Ahttps%3A%2F%2Fwww.vendor.example%2Ffree-voice-changer-software%2F";
                    ExternalBrowserOpener.Navigate(this, "mailto:?subject=" + Subject + "&body=" + Body, true);
                    break;
            }
        }

        /// <summary>
        /// Starts recording only when not already recording, so repeated Checked events don't
        /// restart it.
        /// </summary>
        private void Record_Checked(object sender, RoutedEventArgs e)
        {
            if (!audioManager.IsRecording())
            {
                audioManager.StartRecording();
            }

        }
        /// <summary>
        /// Stops and saves only while recording.
        /// </summary>
        private void Record_Unchecked(object sender, RoutedEventArgs e)
        {
            if (audioManager.IsRecording())
            {
                audioManager.StopAndSaveRecording();
            }
        }

        private void Slide_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The menu slide toggles by the plus icon's visibility: visible means closed, so the
            // menu is shown.
            if (sender.Equals(Slide))
            {
                if (plusLine.Visibility == Visibility.Visible)
                {
                    ShowHideMenu("sbShowLeftMenu", LeftPnlMenu);
                }
                else
                {
                    ShowHideMenu("sbHideLeftMenu", LeftPnlMenu);
                }
            }
            else if (sender.Equals(SlideSearch))
            {
                // The search slide opens the panel and focuses the box, or closes it and clears
                // the filter.
                if (imageSearchSlide.Visibility == Visibility.Visible)
                {
                    ShowHideMenu("sbShowLeftMenu", LeftPnlSearch);
                    SearchText.Focusable = true;
                    Keyboard.Focus(SearchText);
                }
                else
                {
                    ShowHideMenu("sbHideLeftMenu", LeftPnlSearch);
                    SearchText.Text = "";
                    SearchText.Focusable = false;
                }
            }
        }

        private void Slide_MouseEnter(object sender, MouseEventArgs e)
        {
            (sender as Grid).Opacity = 0.7;
        }

        private void Slide_MouseLeave(object sender, MouseEventArgs e)
        {
            (sender as Grid).Opacity = 1;
        }

        /// <summary>
        /// Capitalizes the first character, for example "robot" becomes "Robot"; null or empty
        /// input throws, so callers pass only non-empty text.
        /// </summary>
        private static String FirstCharToUpper(String input)
        {
            switch (input)
            {
                case null: throw new ArgumentNullException(nameof(input));
                case "": throw new ArgumentException($"{nameof(input)} cannot be empty", nameof(input));
                default: return input.First().ToString().ToUpper() + input.Substring(1);
            }
        }

        /// <summary>
        /// Filters voice buttons by friendlyName with case-sensitive Contains, tried on the typed
        /// text, its lowercase form and its capitalized form. Example: "robot" finds "Robot"
        /// through the capitalized form, while "ROBOT" matches none of the three. Empty text
        /// matches every name, so all buttons show again.
        /// </summary>
        private void SearchText_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox txt = sender as TextBox;
            String text = txt.Text;
            String lowerText = txt.Text.ToLower();
            String toMatch = text;
            // FirstCharToUpper throws on empty text, so it runs only for non-empty input; the
            // reset cross is shown only then too.
            if (text != "")
            {
                toMatch = FirstCharToUpper(text);
                ResetText.Visibility = Visibility.Visible;
            }
            else
            {
                ResetText.Visibility = Visibility.Collapsed;
            }
            foreach (var voice in voiceButtons)
            {
                if (voice.friendlyName.Contains(text) ||
                    voice.friendlyName.Contains(lowerText) ||
                    voice.friendlyName.Contains(toMatch))
                {
                    voice.Visibility = Visibility.Visible;
                }
                else
                {
                    voice.Visibility = Visibility.Collapsed;
                }
            }
        }

        private void ResetText_MouseDown(object sender, MouseButtonEventArgs e)
        {
            SearchText.Text = "";
        }

        /// <summary>
        /// Ctrl+F opens and focuses search only when the panel is closed; it never closes it.
        /// </summary>
        private void FindShortcutPressed(object sender, ExecutedRoutedEventArgs e)
        {
            if (imageSearchSlide.Visibility == Visibility.Visible)
            {
                ShowHideMenu("sbShowLeftMenu", LeftPnlSearch);
                SearchText.Focusable = true;
                Keyboard.Focus(SearchText);
            }
        }

        /// <summary>
        /// Opens the Windows sound control panel through a hidden cmd.exe, where the microphone
        /// sample rate is changed, and opens the sample-rate tutorial page.
        /// </summary>
        private void MicSRTxt_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var proc = new Process
            {
                StartInfo = new ProcessStartInfo
                {
                    WindowStyle = ProcessWindowStyle.Hidden,
                    FileName = "cmd.exe",
                    Arguments = "/C control mmsys.cpl"
                }
            };
            proc.Start();
            ExternalBrowserOpener.Navigate(this, "https://www.vendor.example/alrenia-windows-sample-rate/", true);
        }

        private void ToggleStartup_Click(object sender, RoutedEventArgs e)
        {
            ToggleButton toggleStartup = (ToggleButton)sender;
            StartupLauncher.SetStartupLaunch(toggleStartup.IsChecked.Value);
        }

        /// <summary>
        /// Restarts the audio stream with a fresh device list, asks to make the virtual device the
        /// default when it isn't and no dimmed dialog is open, then opens the how-to page.
        /// </summary>
        private void TextSupport_MouseDown(object sender, MouseButtonEventArgs e)
        {
            RefreshDevices(true);
            checkedVirtual = audioManager.CheckVirtual();
            // An opacity of exactly 0.3 is the mark SetWindowDark leaves while another dimmed
            // dialog is open; the prompt is skipped in that case.
            if (!checkedVirtual && WindowContentGrid.Opacity != 0.3)
            {
                SetWindowDark(true);
                VacOutputAsDefaultAlert askvirtual = new VacOutputAsDefaultAlert() { Owner = this };
                try
                {
                    askvirtual.ShowDialog();
                }
                catch { }
                SetWindowDark(false);
                RefreshDevices(true);
            }

            ExternalBrowserOpener.Navigate(this, "https://www.vendor.example/voice-changer-how-to-windows/", true);
        }

        private void ToggleBeep_Click(object sender, RoutedEventArgs e)
        {
            Properties.Settings.Default.ActivateBeep = ((System.Windows.Controls.Primitives.ToggleButton)sender).IsChecked.Value;
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Arrow keys are swallowed so they don't move the tab selection.
        /// </summary>
        private void Tab_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Left || e.Key == Key.Right || e.Key == Key.Up || e.Key == Key.Down)
            {
                e.Handled = true;
            }
        }

        private void DragBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A single click drags the window; a double click toggles maximize. DragMove throws
            // when the button is no longer pressed, so that failure is only logged.
            if (e.ClickCount == 1)
            {
                try
                {
                    this.DragMove();
                }
                catch (System.Exception)
                {
                    LogWriter.LogWrite("Dragging window failed");
                }
            }
            else
            {
                ChangeMaximize();
            }
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Console.WriteLine("Bar Down");
            if (e.ChangedButton == MouseButton.Left)
            {
                this.DragMove();
            }
        }

        private void Cross_MouseDown(object sender, RoutedEventArgs e)
        {
            // With minimize-to-tray on, the close button hides the window and shows a tray
            // balloon; otherwise it closes, which runs OnClosing.
            if (Properties.Settings.Default.MinimizeTray)
            {
                this.Hide();
                notifyIcon.ShowBalloonTip("", "Alrenia is Running in Background", Hardcodet.Wpf.TaskbarNotification.BalloonIcon.None);
            }
            else
            {
                this.Close();
            }
        }

        private void Minimize_MouseDown(object sender, RoutedEventArgs e)
        {
            try
            {
                WindowState = WindowState.Minimized;
            }
            catch { }
        }

        private void Maximize_MouseDown(object sender, RoutedEventArgs e)
        {
            ChangeMaximize();
        }

        /// <summary>
        /// Any state other than Normal, including Minimized, returns to Normal.
        /// </summary>
        private void ChangeMaximize()
        {
            if (WindowState == WindowState.Normal)
            {
                WindowState = WindowState.Maximized;
            }
            else
            {
                WindowState = WindowState.Normal;
            }
        }

        /// <summary>
        /// Swaps the maximize button glyph to match the new window state.
        /// </summary>
        protected override void OnStateChanged(EventArgs e)
        {
            base.OnStateChanged(e);
            if (WindowState == WindowState.Normal)
            {
                MaximizeText.Text = "⎕";
            }
            else if (WindowState == WindowState.Maximized)
            {
                MaximizeText.Text = "◱";
            }

        }

        /// <summary>
        /// Dims the content to 0.3 on a black background while a modal dialog is open; other code
        /// reads that 0.3 to detect an open dialog.
        /// </summary>
        private void SetWindowDark(bool dark = true)
        {
            if (dark)
            {
                WindowContentGrid.Opacity = 0.3;
                Background = Brushes.Black;
            }
            else
            {
                Background = Brushes.Transparent;
                WindowContentGrid.Opacity = 1;
            }
        }

        /// <summary>
        /// Offers the share dialog until the hasShared setting is "done". A completed share makes
        /// every voice listed in AudioManager.newVoicesShare available and saves the flag; later
        /// calls unlock them straight away.
        /// </summary>
        private void CheckShared()
        {
            if (Properties.Settings.Default.hasShared != "done")
            {
                Share sharewindow = null;
                // If the share window can't be built, nothing is unlocked on this call.
                try
                {
                    sharewindow = new Share(audioManager);
                }
                catch (System.Exception)
                {
                    return;
                }

                // The dialog is owned by the main window only when it is active.
                if (this.IsActive)
                {
                    sharewindow.Owner = this;
                }

                // This dims to 0.5 rather than 0.3, so the 0.3 checks elsewhere do not treat the
                // share dialog as an open dialog.
                WindowContentGrid.Opacity = 0.5;
                this.Background = Brushes.Black;
                sharewindow.ShowDialog();
                Activate();
                WindowContentGrid.Opacity = 1;
                this.Background = Brushes.Transparent;
                if (sharewindow.Shared)
                {
                    foreach (VoiceButton vb in voiceButtons)
                    {
                        if (AudioManager.newVoicesShare.Contains(vb.textVoice))
                        {
                            vb.isAvailable = true;
                        }
                    }
                    Properties.Settings.Default.hasShared = "done";
                    Properties.Settings.Default.Save();
                }
            }
            else
            {
                foreach (VoiceButton vb in voiceButtons)
                {
                    if (AudioManager.newVoicesShare.Contains(vb.textVoice))
                    {
                        vb.isAvailable = true;
                    }
                }
            }
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            ActualizeVolume();
        }

        /// <summary>
        /// Timer callback that runs ActualizeVolume on the UI thread and waits for it.
        /// </summary>
        private void OnContentTimerElapsed(object state)
        {
            Dispatcher.Invoke(new VolumeCallback(ActualizeVolume));
        }

        /// <summary>
        /// Runs on the ten-second session timer and queues CheckStatus on the UI thread without
        /// waiting, unless that thread is reported as suspended.
        /// </summary>
        private void TaskStatus(object state)
        {
            if (Dispatcher.Thread.ThreadState != System.Threading.ThreadState.Suspended)
            {
                Dispatcher.BeginInvoke(new UpdateLatencyCallback(CheckStatus));
            }
        }

        /// <summary>
        /// Shows the license-expired alert modally by queuing ShowDialog on the alert's dispatcher
        /// and awaiting a completion that holds the dialog's result, after dimming the main window.
        /// </summary>
        private async void AlertAsync()
        {
            LicenseAlert.Owner = this;
            MainWindow.window.SetWindowDark();
            var completion = new TaskCompletionSource<bool?>();
            await LicenseAlert.Dispatcher.BeginInvoke(new Action(() =>
            {
                completion.SetResult(LicenseAlert.ShowDialog());
            }));

            await completion.Task;
        }

        /// <summary>
        /// Error callback from the audio engine. It builds the expired-license alert each time but
        /// queues it only for the licensing error code.
        /// </summary>
        private void SessionError(ref SessionStatus session)
        {
            LicenseAlert = new AlertWindow("License Expired", "Your license has expired. Please, get in touch with us.", false);
            if (session.status == VmErrorCode.VmErrorSNLicency)
            {
                Dispatcher.BeginInvoke(new AlertCallback(AlertAsync));
            }
        }

        /// <summary>
        /// Called right after startup and then every ten seconds. Until closedSRWindow is set it
        /// checks the microphone rate: any rate other than 48000 or 44100 Hz, with 0 read as
        /// unknown, warns once and restarts the stream. Each call then checks the virtual default
        /// device, so that prompt repeats each tick while the device isn't default and no dimmed
        /// dialog is open.
        /// </summary>
        private void CheckStatus()
        {
            if (!closedSRWindow)
            {
                float sr = audioManager.CaptureDevices.Find(mic => mic.deviceName == audioManager.SelectedCaptureName).sampleRate;
                if (sr != 48000f && sr != 44100f && sr != 0f)
                {
                    sampleRateWin = new AlertWindow(
                    "Check for a better Sample Rate",
                    "Your microphone uses a sample rate of " + sr.ToString() + "Hz. Click on Tutorial to check if you can change your sample rate and get a better experience with Alrenia. :)"
                    , true)
                    {
                        Owner = this
                    };
                    WindowContentGrid.Opacity = 0.3;
                    Background = Brushes.Black;
                    // Set before the dialog opens so the next timer tick doesn't show a second
                    // warning.
                    closedSRWindow = true;
                    try
                    {
                        sampleRateWin.ShowDialog();
                    }
                    catch { }
                    Background = Brushes.Transparent;
                    WindowContentGrid.Opacity = 1;
                    // The rate is read again after the dialog because the user may have changed it
                    // in the control panel; the stream is restarted and the hint label follows the
                    // new rate.
                    audioManager.Stop();
                    sr = audioManager.CaptureDevices.Find(mic => mic.deviceName == audioManager.SelectedCaptureName).sampleRate;
                    StreamInfo init = audioManager.Init(audioManager.SelectedCaptureName, audioManager.SelectedRenderName);
                    StreamErrorManagement(init);
                    if (sr != 48000f && sr != 44100f && sr != 0f)
                        MicSRTxt.Visibility = Visibility.Visible;
                    else
                        MicSRTxt.Visibility = Visibility.Collapsed;
                }
                else
                {
                    // A standard or unknown rate needs no warning. The restart happens only with a
                    // known rate, the virtual driver present and no stream error: for example
                    // 48000 Hz, HasVAC true and a non-negative error restarts, while 0 Hz only
                    // rebuilds the lists.
                    closedSRWindow = true;
                    RefreshDevices(sr != 0f && audioManager.HasVAC && audioManager.streamInfo.error >= 0);
                }
            }

            checkedVirtual = audioManager.CheckVirtual();
            if (!checkedVirtual && WindowContentGrid.Opacity != 0.3)
            {
                SetWindowDark(true);
                VacOutputAsDefaultAlert askvirtual = new VacOutputAsDefaultAlert(){Owner = this};
                try
                {
                    askvirtual.ShowDialog();
                }
                catch { }
                SetWindowDark(false);
                RefreshDevices(true);
            }
        }

        /// <summary>
        /// Tray feedback item: its state goes to the main toggle, engine and analytics; the
        /// isFeedbackOnExit setting isn't written here.
        /// </summary>
        public void OnTaskbarFeedback(object sender, RoutedEventArgs e)
        {
            if (sender != null)
            {
                MenuItem menuItem = (MenuItem)sender;
                if (ToggleFeedback != null)
                {
                    ToggleFeedback.IsChecked = menuItem.IsChecked;
                }
                if (audioManager != null)
                {
                    audioManager.FeedbackEnabled = ToggleFeedback.IsChecked.Value;
                }
                if (analytics != null)
                {
                    analytics.IsListeningVoice(ToggleFeedback.IsChecked.Value);
                }
            }
        }

        /// <summary>
        /// Tray effects item, same mirroring as OnTaskbarFeedback, guarded on the sender being a
        /// MenuItem.
        /// </summary>
        public void OnTaskbarFx(object sender, RoutedEventArgs e)
        {
            if (sender is MenuItem)
            {
                MenuItem menuItem = (MenuItem)sender;
                if (ToggleEffect != null)
                {
                    ToggleEffect.IsChecked = menuItem.IsChecked;
                }
                if (audioManager != null)
                {
                    audioManager.FxEnabled = ToggleEffect.IsChecked.Value;
                }
                if (analytics != null)
                {
                    analytics.IsUsingEffects(ToggleEffect.IsChecked.Value);
                }
            }
        }

        /// <summary>
        /// Rebuilds every voice, tray favourite and shortcut from audioManager. Buttons, lists and
        /// the shortcut panel are cleared, the three role shortcuts and warning label are added,
        /// then one button, tray item and shortcut per favourite voice, then locked or pro voices,
        /// the saved voice selection, saved key combinations and custom voices. It runs on startup,
        /// on pro changes, on new voice lists and on layout changes.
        /// </summary>
        private void InitVoices()
        {
            VoicesSet1.Children.Clear();
            VoicesSet2.Children.Clear();
            voiceButtons.Clear();
            FavoritesItem.Items.Clear();
            TaskBarFavourites.Clear();
            shortcuts.Clear();
            ShortcutsPanel.Children.Clear();
            // Role shortcuts sit at indices 0 to 2; voice shortcuts follow from index 3, which the
            // free-mode positional code relies on.
            shortcuts.Add(new KeyboardShortcut(KeyboardShortcut.Role.PushToTalk, "Voice Changer"));
            shortcuts.Add(new KeyboardShortcut(KeyboardShortcut.Role.ToggleEffect, "Voice Changer"));
            shortcuts.Add(new KeyboardShortcut(KeyboardShortcut.Role.Feedback, "Hear my Voice"));
            // ------------------------------------------------------
            // SHORTCUT REPEATED WARNING
            // ------------------------------------------------------
            lbRepeatedShortcut.Margin = new Thickness(-5, 0, 0, 0);
            // The warning label is created once as a field, so each rebuild only restyles it and
            // adds it back.
            lbRepeatedShortcut.Foreground = Brushes.Red;
            lbRepeatedShortcut.FontSize = 14;
            lbRepeatedShortcut.Content = "Repeated shortcut!. Please press any key";
            lbRepeatedShortcut.Visibility = Visibility.Hidden;
            ShortcutsPanel.Children.Add(lbRepeatedShortcut);
            ShortcutsPanel.Children.Add(shortcuts[0]);
            ShortcutsPanel.Children.Add(shortcuts[1]);
            ShortcutsPanel.Children.Add(shortcuts[2]);

            // Two spacers fill panel indices 4 and 5 after the label (0) and the three role
            // shortcuts (1 to 3).
            ShortcutsPanel.Children.Add(new TextBlock());
            ShortcutsPanel.Children.Add(new UIElement());

            // ------------------------------------------------------
            int voiceNum = 1;
            // Static flag shared by every VoiceButton, set before any is built.
            VoiceButton.isAppPro = audioManager.IsPro;
            foreach (KeyValuePair<int, string> kvp in audioManager.VoicesSet1)
            {
                // Favourite or free voices. voiceNum counts across both sets, giving each button a
                // 1-based position that RemoveFavouriteVoice uses to put it back.
                VoiceButton voice = new VoiceButton(audioManager.IsPro, kvp.Value, voiceNum);
                if (!voiceButtons.Contains(voice))
                    voiceButtons.Add(voice);
                voice.voiceNumberEngine = kvp.Key;
                // Handlers are removed before being added so one can never be attached twice.
                voice.onClickVoice -= OnVoiceChange;
                voice.onClickVoice += OnVoiceChange;
                voice.onClickVoiceUnavailable -= OnVoiceChangeUnavailable;
                voice.onClickVoiceUnavailable += OnVoiceChangeUnavailable;

                // Each favourite gets a tray entry in the shared radio group.
                FavouriteBarItem bar = new FavouriteBarItem(voice, TaskBarFavourites);
                FavoritesItem.Items.Add(bar);

                TaskBarFavourites.Add(bar);
                // Each favourite gets a voice shortcut keyed by its engine number; all start
                // without keys until saved ones are applied below.
                KeyboardShortcut shortcut = new KeyboardShortcut(KeyboardShortcut.Role.Voice, voice.friendlyName)
                {
                    FriendlyName = voice.friendlyName,
                    voiceName = voice.textVoice,
                    VoiceKey = kvp.Key
                };
                shortcuts.Add(shortcut);
                // Insert(5) puts the no-effect shortcut at panel index 5, just after the blank
                // TextBlock and ahead of every other voice shortcut appended later.
                if (voice.textVoice != "nofx")
                {
                    ShortcutsPanel.Children.Add(shortcut);
                }
                else
                {
                    ShortcutsPanel.Children.Insert(5, shortcut);
                }
                // Favourite and configure handlers are attached only for pro users; free users see
                // the second set dimmed to 0.6.
                if (audioManager.IsPro)
                {
                    voice.onClickFavourite -= OnFavouriteChange;
                    voice.favoriteChecked = true;
                    voice.onClickFavourite += OnFavouriteChange;
                    voice.onClickConfig -= OnVoiceConfig;
                    voice.onClickConfig += OnVoiceConfig;
                    VoicesSet2.Opacity = 1;
                }
                else
                {
                    VoicesSet2.Opacity = 0.6;
                }
                // The no-effect voice is put first in the favourites panel; others keep
                // enumeration order.
                if (voice.textVoice != "nofx")
                {
                    if (!VoicesSet1.Children.Contains(voice))
                        VoicesSet1.Children.Add(voice);
                }
                else
                {
                    if (!VoicesSet1.Children.Contains(voice))
                        VoicesSet1.Children.Insert(0, voice);
                }

                voiceNum++;
            }

            // The second set: pro users get the full handlers; free users get only
            // OnGetProVersion, which reverts the selection and opens the payment window.
            foreach (KeyValuePair<int, string> kvp in audioManager.VoicesSet2)
            {
                VoiceButton voice = new VoiceButton(true, kvp.Value, voiceNum);
                if (!voiceButtons.Contains(voice))
                    voiceButtons.Add(voice);
                voice.voiceNumberEngine = kvp.Key;
                if (audioManager.IsPro)
                {
                    voice.onClickVoiceUnavailable -= OnVoiceChangeUnavailable;
                    voice.onClickVoiceUnavailable += OnVoiceChangeUnavailable;
                    voice.onClickVoice -= OnVoiceChange;
                    voice.onClickVoice += OnVoiceChange;
                    voice.onClickFavourite -= OnFavouriteChange;
                    voice.onClickFavourite += OnFavouriteChange;
                    voice.onClickConfig -= OnVoiceConfig;
                    voice.onClickConfig += OnVoiceConfig;
                }
                else
                {
                    voice.onClickVoice += OnGetProVersion;
                }
                if (!VoicesSet2.Children.Contains(voice))
                    VoicesSet2.Children.Add(voice);
                voiceNum++;
            }

            // The add-custom-voice button is kept after every voice in the second set.
            if (!VoicesSet2.Children.Contains(AddvoiceButton))
                VoicesSet2.Children.Add(AddvoiceButton);

            foreach (VoiceButton voice in voiceButtons)
            {
                if (voice.textVoice == Properties.Settings.Default.VoiceNameOnExit)
                {
                    // To rule out a voice that was not available but was saved in settings
                    if (audioManager.IsPro || !voice.isPro)
                    {
                        // Restores the voice saved on exit and selects it in the engine.
                        voice.IsChecked = true;
                        audioManager.VoiceSelected = voice.voiceNumberEngine;
                    }
                }
            }
            // Pro: saved shortcuts are matched to voice shortcuts by voice name. A value such as
            // "Control#Shift#A" is split on '#', each part parsed case-insensitively as a Keys
            // name, and shown as "Control + Shift + A".
            if (audioManager.IsPro)
            {
                foreach (KeyValuePair<String, String> item in audioManager.SavedShortcuts)
                {
                    KeyboardShortcut shortcut = shortcuts.Find(x => x.voiceName == item.Key);
                    if (shortcut != null && item.Value != "")
                    {
                        String[] value = item.Value.Split('#');
                        List<Keys> list = new List<Keys>();
                        for (int i = 0; i < value.Length; i++)
                        {
                            // Enum.Parse throws on a name that isn't a Keys member.
                            Keys key = (Keys)Enum.Parse(typeof(Keys), value[i], true);
                            list.Add(key);
                        }
                        shortcut.KeyList = list;
                        VoiceButton voice = voiceButtons.Find(x => x.voiceNumberEngine == shortcut.VoiceKey);
                        if (voice != null)
                        {
                            voice.textShortcut.Text = "";
                            for (int i = 0; i < value.Length; i++)
                            {
                                if (i == value.Length - 1)
                                    voice.textShortcut.Text += value[i];
                                else
                                    voice.textShortcut.Text += value[i] + " + ";
                            }
                        }
                    }
                }
            }
            else
            {
                // Free: saved shortcuts are matched by position. shortcutNumber starts at 3, the
                // first voice shortcut, and skips the no-effect shortcut; the button is
                // voiceButtons[shortcutNumber - 3]. A no-effect entry is found by name instead and
                // shortcutNumber is lowered so the increment at the end leaves the position
                // unchanged.
                int shortcutNumber = 3;
                foreach (KeyValuePair<String, String> item in audioManager.SavedShortcuts)
                {
                    KeyboardShortcut shortcut;

                    if (item.Key == "nofx") shortcut = shortcuts.Find(x => x.voiceName == item.Key);
                    else
                    {
                        shortcut = shortcuts[shortcutNumber];
                        if (shortcut.voiceName == "nofx")
                        {
                            shortcut = shortcuts[++shortcutNumber];
                        }
                    }

                    VoiceButton voice;

                    if (item.Key == "nofx")
                    {
                        voice = voiceButtons.Find(x => x.textVoice == "nofx");
                        shortcutNumber--;
                    }
                    else voice = voiceButtons[shortcutNumber - 3];

                    if (item.Value != "")
                    {
                        String[] value = item.Value.Split('#');
                        List<Keys> list = new List<Keys>();
                        for (int i = 0; i < value.Length; i++)
                        {
                            Keys key = (Keys)Enum.Parse(typeof(Keys), value[i], true);
                            list.Add(key);
                        }
                        shortcut.KeyList = list;
                        if (voice != null)
                        {
                            voice.textShortcut.Text = "";
                            for (int i = 0; i < value.Length; i++)
                            {
                                if (i == value.Length - 1)
                                    voice.textShortcut.Text += value[i];
                                else
                                    voice.textShortcut.Text += value[i] + " + ";
                            }
                        }
                    }
                    // Moves to the next positional shortcut for the next saved entry.
                    shortcutNumber++;
                }
            }
            
            // Custom voices are all given engine number 26 and are added only to the favourites
            // panel, not to voiceButtons, tray favourites or shortcuts.
            foreach (String customvoice in audioManager.CustomVoices)
            {
                VoiceButton voice = new VoiceButton(true, customvoice, VoicesSet1.Children.Count - 1)
                {
                    voiceNumberEngine = 26
                };
                voice.onClickVoiceUnavailable -= OnVoiceChangeUnavailable;
                voice.onClickVoiceUnavailable += OnVoiceChangeUnavailable;
                voice.onClickVoice -= OnVoiceChange;
                voice.onClickVoice += OnVoiceChange;
                voice.onClickFavourite -= OnFavouriteChange;
                voice.onClickFavourite += OnFavouriteChange;
                voice.onClickConfig -= OnVoiceConfig;
                voice.onClickConfig += OnVoiceConfig;
                VoicesSet1.Children.Add(voice);
            }
        }

        /// <summary>
        /// Adds a custom voice named "custom" plus the current count (count 2 gives "custom2"),
        /// raises the count, uses engine number 26 like every custom voice, inserts it just before
        /// the add button, selects it and saves the current parameters under the selected voice
        /// name.
        /// </summary>
        private void AddvoiceButton_Click(object sender, RoutedEventArgs e)
        {
            VoiceButton voice = new VoiceButton(true, "custom" + audioManager.CustomVoicesCount.ToString(), VoicesSet2.Children.Count);
            audioManager.CustomVoicesCount++;
            voice.voiceNumberEngine = 26;
            voice.onClickVoice -= OnVoiceChange;
            voice.onClickVoice += OnVoiceChange;
            voice.onClickVoiceUnavailable -= OnVoiceChangeUnavailable;
            voice.onClickVoiceUnavailable += OnVoiceChangeUnavailable;
            voice.onClickFavourite -= OnFavouriteChange;
            voice.onClickFavourite += OnFavouriteChange;
            voice.onClickConfig -= OnVoiceConfig;
            voice.onClickConfig += OnVoiceConfig;
            voiceButtons.Add(voice);
            VoicesSet2.Children.Insert(VoicesSet2.Children.Count - 1, voice);
            voice.IsChecked = true;
            SaveCurrentParameters();
        }

        /// <summary>
        /// Keeps the add button unchecked so it works like a push button inside a toggle-style
        /// panel.
        /// </summary>
        private void AddvoiceButton_Checked(object sender, RoutedEventArgs e)
        {
            (sender as ToggleButton).IsChecked = false;
        }

        /// <summary>
        /// A voice button was chosen. The handledClick flag keeps one click from being processed
        /// twice; the first pass sends the engine number and name to the engine, logs it when
        /// effects are on and titles the config panel. Parameters are reloaded and their controls
        /// rebuilt on every call.
        /// </summary>
        private void OnVoiceChange(object sender, EventArgs e)
        {
            VoiceButton voiceButton = (VoiceButton)sender;
            if (!voiceButton.handledClick)
            {
                audioManager.VoiceSelected = voiceButton.voiceNumberEngine;
                audioManager.VoiceNameSelected = voiceButton.textVoice;
                voiceButton.handledClick = true;
                if (ToggleEffect.IsChecked.Value)
                {
                    analytics.SetCurrentVoice(voiceButton.ToString());
                }
                VoiceConfigVoiceName.Text = voiceButton.friendlyName;
            }
            audioManager.ReadVoiceParams();
            InitVoiceParams();
        }

        /// <summary>
        /// A locked voice was clicked: the voice currently active in the engine is checked again,
        /// then the share dialog may unlock shared voices.
        /// </summary>
        private void OnVoiceChangeUnavailable(Object sender, EventArgs e)
        {
            VoiceButton currentButtonChecked = voiceButtons.Find(X => (X.voiceNumberEngine == audioManager.VoiceSelected));
            if (currentButtonChecked != null)
            {
                currentButtonChecked.IsChecked = true;
            }
            CheckShared();
        }

        /// <summary>
        /// Applies a new free-voice list from the server, then records the refresh time and sets
        /// the next due time to 07:00 the following day under DatesMutex; a refresh at 15:30 is
        /// next due at 07:00 tomorrow.
        /// </summary>
        private void VoicesList_Received(object sender, String[] NewFreeVoices)
        {
            SetVoicesList(NewFreeVoices);
            DatesMutex.WaitOne();
            Properties.Settings.Default.LastRefreshVoices = DateTime.Now;

            Properties.Settings.Default.DueRefreshVoices = DateTime.Today.AddDays(1).AddHours(7);
            Properties.Settings.Default.Save();
            DatesMutex.ReleaseMutex();
        }

        /// <summary>
        /// An empty list is ignored. Otherwise the free list is rebuilt with the no-effect voice
        /// first, any voice now free is dropped from the pro list, and the voices and their buttons
        /// are rebuilt.
        /// </summary>
        private void SetVoicesList(String[] FreeVoices)
        {
            if (FreeVoices.Count() > 0)
            {
                audioManager.voicesFreeAvailable.Clear();
                audioManager.voicesFreeAvailable.Add("nofx");
                foreach (String voice in FreeVoices)
                {
                    audioManager.voicesFreeAvailable.Add(voice);
                }
                
                audioManager.voicesProAvailable.RemoveAll((X) => audioManager.voicesFreeAvailable.Contains(X));
                audioManager.EnumerateVoicesAvailable();
                InitVoices();
            }
        }

        /// <summary>
        /// Manual device refresh with stream restart, followed by the virtual default-device check
        /// unless a dimmed dialog is open.
        /// </summary>
        private void Refresh_MouseDown(object sender, MouseButtonEventArgs e)
        {
            RefreshDevices();
            checkedVirtual = audioManager.CheckVirtual();
            if (!checkedVirtual && WindowContentGrid.Opacity != 0.3)
            {
                SetWindowDark(true);
                VacOutputAsDefaultAlert askvirtual = new VacOutputAsDefaultAlert(){Owner = this};
                try
                {
                    askvirtual.ShowDialog();
                }
                catch { }
                SetWindowDark(false);
                RefreshDevices(true);
            }
        }

        private void Refresh_MouseEnter(object sender, MouseEventArgs e)
        {
            (sender as Image).Opacity = 0.6;
        }

        private void Refresh_MouseLeave(object sender, MouseEventArgs e)
        {
            (sender as Image).Opacity = 1;
        }

        /// <summary>
        /// Stops the stream, lists devices again and rebuilds both device panels, checking the
        /// items whose names match the current selection. With init true the stream is restarted
        /// and errors shown; with false it stays stopped for the caller to restart.
        /// </summary>
        private void RefreshDevices(Boolean init = true)
        {
            audioManager.Stop();
            audioManager.EnumerateDevices();
            RenderItems.Clear();
            CaptureItems.Clear();
            RenderDevicesPanel.Children.Clear();
            CaptureDevicesPanel.Children.Clear();
            int i = 0;
            foreach (OutputDeviceInfo render in audioManager.RenderDevices)
            {
                RenderItems.Add(new DeviceItem(render.deviceName, i));
                RenderItems[i].id = render.id;
                RenderItems[i].Click += OnRenderClick;
                if (RenderItems[i].name == audioManager.SelectedRenderName)
                {
                    RenderItems[i].IsChecked = true;
                }

                RenderDevicesPanel.Children.Add(RenderItems[i]);
                i++;
            }
            i = 0;
            foreach (InputDeviceInfo capture in audioManager.CaptureDevices)
            {
                CaptureItems.Add(new DeviceItem(capture.deviceName, i));
                CaptureItems[i].id += capture.id;

                if (CaptureItems[i].name == audioManager.SelectedCaptureName)
                {
                    CaptureItems[i].IsChecked = true;
                }

                CaptureDevicesPanel.Children.Add(CaptureItems[i]);
                CaptureItems[i].Click += OnCaptureClick;
                i++;
            }
            // Voice, effects, feedback and background are read and written back so AudioManager's
            // setters apply them again after enumeration.
            int voiceNum = audioManager.VoiceSelected;
            var fx = audioManager.FxEnabled;
            var feedback = audioManager.FeedbackEnabled;
            var background = audioManager.BackgroundEnabled;
            audioManager.VoiceSelected = voiceNum;
            audioManager.FxEnabled = fx;
            audioManager.FeedbackEnabled = feedback;
            audioManager.BackgroundEnabled = background;

            if (init)
            {
                StreamInfo info = audioManager.Init(audioManager.SelectedCaptureName, audioManager.SelectedRenderName);
                StreamErrorManagement(info);
            }
        }

        /// <summary>
        /// Startup device setup. Both panels are built; saved capture and render names restore the
        /// selection and start the stream. Otherwise, on first run, names come from
        /// driver\defaultdevices.txt when present, onboarding runs, and the stream starts with the
        /// names chosen there. Matching items are checked at the end.
        /// </summary>
        private void InitializeDevices()
        {
            int i = 0;
            foreach (OutputDeviceInfo render in audioManager.RenderDevices)
            {
                RenderItems.Add(new DeviceItem(render.deviceName, i));
                RenderItems[i].id = render.id;
                RenderItems[i].Click += OnRenderClick;
                RenderDevicesPanel.Children.Add(RenderItems[i]);
                i++;
            }
            i = 0;
            foreach (InputDeviceInfo capture in audioManager.CaptureDevices)
            {
                CaptureItems.Add(new DeviceItem(capture.deviceName, i));
                CaptureItems[i].id = capture.id;
                CaptureItems[i].Click += OnCaptureClick;
                CaptureDevicesPanel.Children.Add(CaptureItems[i]);
                i++;
            }
            // If saved devices exist
            if (Properties.Settings.Default.CaptureNameOnExit != "" && Properties.Settings.Default.RenderNameOnExit != "")
            {
                var deviceItemCapture = CaptureItems.Find(item => item.name == Properties.Settings.Default.CaptureNameOnExit);
                if (deviceItemCapture != null)
                {
                    deviceItemCapture.IsChecked = true;
                }
                audioManager.SelectedCaptureName = Properties.Settings.Default.CaptureNameOnExit;
                // A returning user isn't shown CheckStatus's sample-rate dialog; only the hint
                // label reflects a non-standard rate.
                closedSRWindow = true;
                float sr = audioManager.CaptureDevices.Find(mic => mic.deviceName == audioManager.SelectedCaptureName).sampleRate;
                if (sr != 48000f && sr != 44100f && sr != 0f)
                    MicSRTxt.Visibility = Visibility.Visible;
                else
                    MicSRTxt.Visibility = Visibility.Collapsed;

                var deviceItem = RenderItems.Find(item =>
                 item.name == Properties.Settings.Default.RenderNameOnExit);
                if (deviceItem != null)
                {
                    deviceItem.IsChecked = true;
                }
                audioManager.SelectedRenderName = Properties.Settings.Default.RenderNameOnExit;

                StreamInfo info = audioManager.Init(audioManager.SelectedCaptureName, audioManager.SelectedRenderName);
                StreamErrorManagement(info);
            }
            // If No Default Devices Defined
            else
            {
                if (Properties.Settings.Default.CaptureNameOnExit == "" && Properties.Settings.Default.RenderNameOnExit == "")
                {
                    // The path is relative to the current directory and exactly two lines are
                    // required: microphone first, speaker second.
                    if (File.Exists("driver\\defaultdevices.txt"))
                    {
                        String[] lines;
                        lines = File.ReadAllLines("driver\\defaultdevices.txt");
                        if (lines != null)
                        {
                            if (lines.Length == 2)
                            {
                                string microphone = lines[0];
                                string speaker = lines[1];
                                audioManager.SelectedCaptureName = microphone;
                                audioManager.SelectedRenderName = speaker;
                            }
                        }
                    }
                }
                // If only one name was saved, it overrides the file's value for that side.
                if (Properties.Settings.Default.CaptureNameOnExit != "")
                {
                    audioManager.SelectedCaptureName = Properties.Settings.Default.CaptureNameOnExit;
                }
                if (Properties.Settings.Default.RenderNameOnExit != "")
                {
                    audioManager.SelectedRenderName = Properties.Settings.Default.RenderNameOnExit;
                }
                // Onboarding is modal and owned by the main window; exceptions from it are
                // swallowed so startup continues.
                boarding = new BoardingWindow(audioManager)
                {
                    Owner = this
                };

                // --------------------------------------------------------

                WindowContentGrid.Opacity = 0.5;
                Background = Brushes.Black;
                try
                {
                    boarding.ShowDialog();
                }
                catch { }
                Background = Brushes.Transparent;
                WindowContentGrid.Opacity = 1;
                // The stream starts with whatever the onboarding left selected.
                StreamInfo info = audioManager.Init(audioManager.SelectedCaptureName, audioManager.SelectedRenderName);

                // --------------------------------------------------------

                StreamErrorManagement(info);
            }

            // Items are checked after onboarding because it may have changed the selection.
            var deviceRenderItem = RenderItems.Find(item => item.name == audioManager.SelectedRenderName);

            if (deviceRenderItem != null)
            {
                deviceRenderItem.IsChecked = true;
            }

            var deviceCaptureItem = CaptureItems.Find(item => item.name == audioManager.SelectedCaptureName);
            if (deviceCaptureItem != null)
            {
                deviceCaptureItem.IsChecked = true;
            }

        }

        /// <summary>
        /// Output device chosen. Non-headphone devices show an advice box and turn feedback off;
        /// headphones are reported to analytics for supported languages. Bluetooth names get a
        /// latency warning. The stream is then restarted and the choice saved unless the output
        /// device failed.
        /// </summary>
        public void OnRenderClick(object sender, RoutedEventArgs e)
        {
            DeviceItem item = sender as DeviceItem;
            audioManager.SelectedRenderName = item.name;
            if (!audioManager.CheckDeviceName(item.name))
            {
                MessageBox.Show(Properties.Resources.headphonesadvicetext, Properties.Resources.headphonesadvicetitle);
                ToggleFeedback.IsChecked = false;
                TaskbarFeedbackItem.IsChecked = false;
                audioManager.FeedbackEnabled = false;
            }
            else
            {
                // InstalledUICulture gives names such as "fr-FR"; the part before '-' ("fr") is
                // looked up in availableCultures.
                if (availableCultures.Contains(CultureInfo.InstalledUICulture.ToString().Split('-')[0]))
                {
                    analytics.IsHeadset();
                }
            }
            if (item.name.Contains("Bluetooth"))
            {
                MessageBox.Show("Bluetooth devices add significant latency, the use of a regular wired device is recommended for a better experience", Properties.Resources.headphonesadvicetitle);
            }
            RefreshDevices(false);
            StreamInfo info = audioManager.Init(audioManager.SelectedCaptureName, audioManager.SelectedRenderName);
            StreamErrorManagement(info);
            // A failing device isn't saved, so the next launch keeps the last working output.
            if (info.error != VmErrorCode.VmErrorOutputDevice)
            {
                Properties.Settings.Default.RenderIDOnExit = audioManager.SelectedRenderId;
                Properties.Settings.Default.RenderNameOnExit = audioManager.SelectedRenderName;
                Properties.Settings.Default.Save();
            }
        }

        /// <summary>
        /// Input device chosen. closedSRWindow is reset so CheckStatus checks the new microphone; a
        /// non-standard rate such as 16000 Hz shows the hint and leaves it false, so the next timer
        /// tick shows the warning. The choice is saved unless the input device failed.
        /// </summary>
        public void OnCaptureClick(object sender, RoutedEventArgs e)
        {
            closedSRWindow = false;
            DeviceItem item = sender as DeviceItem;
            audioManager.SelectedCaptureName = item.name;
            // The rate is read before the refresh, from the device list as it was before
            // RefreshDevices enumerates again.
            float sr = audioManager.CaptureDevices.Find(mic => mic.deviceName == audioManager.SelectedCaptureName).sampleRate;
            RefreshDevices(false);
            StreamInfo info = audioManager.Init(audioManager.SelectedCaptureName, audioManager.SelectedRenderName);
            StreamErrorManagement(info);
            if (sr != 48000f && sr != 44100f && sr != 0f)
                MicSRTxt.Visibility = Visibility.Visible;
            else
            {
                closedSRWindow = true;
                MicSRTxt.Visibility = Visibility.Collapsed;
            }
            if (info.error != VmErrorCode.VmErrorInputDevice)
            {
                Properties.Settings.Default.CaptureIDOnExit = audioManager.SelectedCaptureId;
                Properties.Settings.Default.CaptureNameOnExit = audioManager.SelectedCaptureName;
                Properties.Settings.Default.Save();
            }
        }

        /// <summary>
        /// Makes a voice a favourite: it moves from the second to the first engine set (keyed by
        /// engine number, value voice.ToString()), gets a tray entry and voice shortcut, moves from
        /// the second panel to the first and is checked in the tray. handledClick stops the same
        /// click from being processed again, and the list scrolls to the top.
        /// </summary>
        private void AddFavouriteVoice(VoiceButton voice)
        {
            if (audioManager.VoicesSet2.ContainsKey(voice.voiceNumberEngine))
                audioManager.VoicesSet2.Remove(voice.voiceNumberEngine);
            if (!audioManager.VoicesSet1.ContainsKey(voice.voiceNumberEngine))
                audioManager.VoicesSet1.Add(voice.voiceNumberEngine, voice.ToString());

            FavouriteBarItem bar = new FavouriteBarItem(voice, TaskBarFavourites);
            FavoritesItem.Items.Add(bar);

            TaskBarFavourites.Add(bar);
            KeyboardShortcut shortcut = new KeyboardShortcut(KeyboardShortcut.Role.Voice, voice.friendlyName)
            {
                FriendlyName = voice.friendlyName,
                voiceName = voice.textVoice,
                VoiceKey = voice.voiceNumberEngine
            };
            shortcuts.Add(shortcut);
            ShortcutsPanel.Children.Add(shortcut);

            if (VoicesSet2.Children.Contains(voice)) VoicesSet2.Children.Remove(voice);
            if (!VoicesSet1.Children.Contains(voice)) VoicesSet1.Children.Add(voice);
            analytics.SetFavourite(voice.ToString(), true);
            if (bar != null)
            {
                bar.IsChecked = true;
            }
            voice.handledClick = true;
            voice.favoriteChecked = true;
            VoicesScrollViewer.ScrollToTop();

        }

        /// <summary>
        /// Reverses AddFavouriteVoice. The tray entry is found by Header equal to friendlyName and
        /// the shortcut by FriendlyName. The button goes back at voiceNumber - 1, capped at the
        /// panel's child count; voice 12 with 8 children goes to index 8.
        /// </summary>
        private void RemoveFavouriteVoice(VoiceButton voice)
        {
            audioManager.VoicesSet1.Remove(voice.voiceNumberEngine);
            audioManager.VoicesSet2.Add(voice.voiceNumberEngine, voice.ToString());

            VoicesSet1.Children.Remove(voice);
            FavouriteBarItem barremoved = TaskBarFavourites.Find(x => x.Header.ToString() == voice.friendlyName);
            FavoritesItem.Items.Remove(barremoved);
            TaskBarFavourites.Remove(barremoved);
            KeyboardShortcut shortcutremoved = shortcuts.Find(x => x.FriendlyName == voice.friendlyName);
            shortcuts.Remove(shortcutremoved);
            ShortcutsPanel.Children.Remove(shortcutremoved);
            int position = voice.voiceNumber - 1;
            if (position > VoicesSet2.Children.Count)
            {
                position = VoicesSet2.Children.Count;
            }
            VoicesSet2.Children.Insert(position, voice);
        }

        /// <summary>
        /// Toggles favourite status by whether the voice is in the first set. It then rewrites the
        /// FavouriteVoices setting as one "name#Key#Key" entry per favourite with a shortcut (no
        /// keys gives just the name) and saves this voice as the one to restore on exit.
        /// </summary>
        private void OnFavouriteChange(object sender, EventArgs e)
        {
            VoiceButton voice = (VoiceButton)sender;
            if (!voice.handledClick)
            {
                if (audioManager.VoicesSet1.ContainsValue(voice.ToString()))
                {
                    RemoveFavouriteVoice(voice);
                    analytics.SetFavourite(voice.ToString(), false);
                    voice.handledClick = true;
                    voice.textShortcut.Text = "";
                }
                else
                {
                    AddFavouriteVoice(voice);
                }
                Properties.Settings.Default.FavouriteVoices.Clear();
                foreach (var uservoice in audioManager.VoicesSet1)
                {
                    if (shortcuts.Exists(shortcut => shortcut.voiceName == uservoice.Value)){
                        List<Keys> list = shortcuts.Find(shortcut => shortcut.voiceName == uservoice.Value).KeyList;
                    
                    String value = "";

                    foreach (Keys key in list)
                    {
                        value = value + "#" + key.ToString();
                    }
                    Properties.Settings.Default.FavouriteVoices.Add(uservoice.Value+value);
                    }
                }
                Properties.Settings.Default.Save();
                Properties.Settings.Default.VoiceNameOnExit = voice.ToString();
                Properties.Settings.Default.VoiceOnExit = voice.voiceNumberEngine;
                Properties.Settings.Default.Save();
            }
        }

        /// <summary>
        /// Deletes the stored parameters of the current voice and rebuilds the controls from what
        /// ReadVoiceParams returns afterwards.
        /// </summary>
        private void Reset_Click(object sender, RoutedEventArgs e)
        {
            audioManager.DeleteVoiceParams();
            InitVoiceParams();
        }

        /// <summary>
        /// Writes the current slider and switch values to the voice's JSON file.
        /// </summary>
        private void SaveParams_Click(object sender, RoutedEventArgs e)
        {
            SaveCurrentParameters();
        }

        /// <summary>
        /// Slides the config panel away, restores the voices panel margin and clears the config
        /// mark on the voice named in the panel title.
        /// </summary>
        private void OnCloseConfig(object sender, EventArgs e)
        {
            ShowHideMenu("sbHideRightMenu", VoiceConfigMenu);
            ShowHideMenu("sbRemoveWrapPanelRightMargin", VoicesScrollViewer);
            VoiceButton voiceButton = voiceButtons.Find(x => x.friendlyName == VoiceConfigVoiceName.Text);

            if (voiceButton != null)
            {
                voiceButton.ConfigChecked = false;
            }
        }

        /// <summary>
        /// Builds one panel per voice parameter: TypeController 0 gets a slider from MinValue to
        /// MaxValue, 1 or 2 an animated switch checked when the value isn't zero, and any other
        /// type gets no panel. Each control is named after its parameter so the change handlers can
        /// find it again.
        /// </summary>
        private void InitVoiceParams()
        {
            audioManager.ReadVoiceParams();
            VoiceParamElements.Children.Clear();
            if (audioManager.VoiceParameters != null)
            {
                StackPanel paramPanel;
                foreach (var voiceParam in audioManager.VoiceParameters)
                {
                    paramPanel = new StackPanel(); paramPanel.HorizontalAlignment = HorizontalAlignment.Center;
                    TextBlock textblock = new TextBlock
                    {
                        Text = AddSpacesToSentence(voiceParam.Name, preserveAcronyms: false),
                        FontSize = 12,
                        TextAlignment = TextAlignment.Center,
                        Foreground = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 21, 170, 255))
                    };
                    paramPanel.Children.Add(textblock);
                    if (voiceParam.TypeController == 0)
                    {
                        Slider slider = new Slider
                        {
                            Name = voiceParam.Name,
                            Value = voiceParam.Value,
                            Style = (Style)this.FindResource("SliderStyle"),
                            Width = 180,
                            Height = 40,
                            Maximum = voiceParam.MaxValue,
                            Minimum = voiceParam.MinValue
                        };
                        slider.ValueChanged += Slider_ValueChanged;
                        
                        paramPanel.Children.Add(slider);
                        VoiceParamElements.Children.Add(paramPanel);
                    }
                    else if (voiceParam.TypeController == 1 || voiceParam.TypeController == 2)
                    {
                        textblock.Margin = new Thickness(50, 10, 0, 0);
                        ToggleButton voiceParamSwitch = new ToggleButton
                        {
                            Name = voiceParam.Name,
                            Style = (Style)this.FindResource("AnimatedSwitch"),
                            IsChecked = voiceParam.Value != 0,
                            HorizontalAlignment = HorizontalAlignment.Center,
                            Height = 40,
                            Margin = new Thickness(50, 5, 0, 0)
                        };
                        voiceParamSwitch.Checked += SwitchParam_Checked;
                        voiceParamSwitch.Unchecked += SwitchParam_Checked;
                        paramPanel.Children.Add(voiceParamSwitch);
                        VoiceParamElements.Children.Add(paramPanel);
                    }
                }
            }
        }

        /// <summary>
        /// A switch stores 1 when checked and 0 when unchecked on the first parameter with the
        /// control's name; the value changes in memory only until SaveCurrentParameters runs.
        /// </summary>
        private void SwitchParam_Checked(object sender, RoutedEventArgs e)
        {
            ToggleButton paramSwitch = sender as ToggleButton;
            VoiceParameter editParam = audioManager.VoiceParameters.Find(param => param.Name == paramSwitch.Name);
            if (paramSwitch.IsChecked == true)
            {
                editParam.Value = 1;
            }
            else
            {
                editParam.Value = 0;
            }
        }

        /// <summary>
        /// A slider writes its value, cast to float, to the matching parameter in memory.
        /// </summary>
        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            Slider paramSlider = sender as Slider;
            VoiceParameter editParam = audioManager.VoiceParameters.Find(param => param.Name == paramSlider.Name);
            editParam.Value = (float)paramSlider.Value;
        }

        /// <summary>
        /// Builds JSON by hand: an object per parameter name holding default, maxvalue, minvalue,
        /// typecontroller, switchGroup and value, written with the invariant culture so decimals
        /// use '.'. The trailing comma is cut off; with no parameters "{ " loses its space and the
        /// result is "{}". The file VoiceParams\&lt;selected voice name&gt;.json under local app
        /// data is overwritten.
        /// </summary>
        private void SaveCurrentParameters()
        {
            String json;
            json = "{ ";
            foreach (VoiceParameter param in audioManager.VoiceParameters)
            {
                json += "\"" + param.Name
                    + "\": {\"default\": " + param.Default.ToString(CultureInfo.InvariantCulture)
                    + ",  \"maxvalue\": " + param.MaxValue.ToString(CultureInfo.InvariantCulture)
                    + ",  \"minvalue\": " + param.MinValue.ToString(CultureInfo.InvariantCulture)
                    + ",  \"typecontroller\": " + param.TypeController.ToString(CultureInfo.InvariantCulture)
                    + ",  \"switchGroup\": " + param.SwitchGroup.ToString(CultureInfo.InvariantCulture)
                    + ",  \"value\": " + param.Value.ToString(CultureInfo.InvariantCulture)
                    + " },";
            }
            json = json.Remove(json.Count() - 1);
            json += "}";
            // The VoiceParams folder is created on first save.
            if (!Directory.Exists(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData).ToString() + @"\Voicemod\VoiceParams"))
            {
                Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData).ToString() + @"\Voicemod\VoiceParams");
            }
            using (StreamWriter sw = File.CreateText(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData).ToString() + @"\Voicemod\VoiceParams\" + audioManager.VoiceNameSelected + ".json"))
            {
                sw.Write(json);
            }
        }

        /// <summary>
        /// Opens voice configuration only while effects are on. Compact layout is left first,
        /// parameters are loaded, and the panel slides in unless the same voice is clicked while
        /// the panel is already open; the previous voice's config mark is cleared in both cases.
        /// </summary>
        private void OnVoiceConfig(object sender, EventArgs e)
        {
            bool sameVoiceSelected = false;
            VoiceButton currentVoiceConfigSelected = sender as VoiceButton;
            VoiceButton previousVoiceConfigSelected = voiceButtons.Find(x => x.friendlyName == VoiceConfigVoiceName.Text);
            if (audioManager.FxEnabled)
            {
                // Configuration needs the full layout, so compact mode is switched off and saved.
                if (Properties.Settings.Default.SmallIcons == true)
                {
                    Properties.Settings.Default.SmallIcons = false;
                    ToggleSmallIcons.IsChecked = false;
                    Properties.Settings.Default.Save();
                    setSmallBig();
                }

                audioManager.ReadVoiceParams();
                InitVoiceParams();
                if (previousVoiceConfigSelected != null)
                {
                    previousVoiceConfigSelected.ConfigChecked = false;
                    sameVoiceSelected = previousVoiceConfigSelected.Equals(currentVoiceConfigSelected);
                }

                if (!sameVoiceSelected || VoiceConfigMenu.Margin.Right != 0)
                {
                    ShowHideMenu("sbAddWrapPanelRightMargin", VoicesScrollViewer);
                    ShowHideMenu("sbShowRightMenu", VoiceConfigMenu);
                }
                VoiceConfigVoiceName.Text = currentVoiceConfigSelected.friendlyName;
            }
            else
            {
                System.Windows.MessageBox.Show("You have to enable the Voice Effects (Switch at the bottom) to customize the Voices", "Voice Effects not active", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        /// <summary>
        /// One-time settings migration guarded by UpgradedShortcuts. Favourite entries ending in
        /// "_None" lose the suffix; others have "_" replaced by "#Control#Shift#", so "name_R"
        /// becomes "name#Control#Shift#R". The role shortcuts get Ctrl+Shift defaults in the new
        /// "prefix#Key" format.
        /// </summary>
        private void upgradeShortcutProperties()
        {
            if (!Properties.Settings.Default.UpgradedShortcuts)
            {
                for (int i = 0; i < Properties.Settings.Default.FavouriteVoices.Count; i++)
                {
                    if(Properties.Settings.Default.FavouriteVoices[i].Contains("_None"))
                    {
                        Properties.Settings.Default.FavouriteVoices[i] = Properties.Settings.Default.FavouriteVoices[i].Replace("_None", "");
                    }
                    else
                    {
                        Properties.Settings.Default.FavouriteVoices[i] = Properties.Settings.Default.FavouriteVoices[i].Replace("_", "#Control#Shift#");
                    }
                }
                Properties.Settings.Default.PushToTalk = "PTT#Control#Shift#E";
                Properties.Settings.Default.ToggleEffect = "TE#Control#Shift#T";
                Properties.Settings.Default.Feedback = "F#Control#Shift#F";
                Properties.Settings.Default.Record = "R#Control#Shift#R";
                Properties.Settings.Default.UpgradedShortcuts = true;
                Properties.Settings.Default.Save();
            }
        }

        /// <summary>
        /// Handles one shortcut for the current held keys. While the shortcut is being edited, the
        /// held keys become its key list and are saved under a role prefix unless a clash is
        /// pending. Otherwise it fires when the held keys equal its list as a set: same count and
        /// every held key contained.
        /// </summary>
        private void ModifiedShortCut(KeyboardShortcut shortcut)
        {
            if (shortcut.role == KeyboardShortcut.Role.PushToTalk)
            {
                if (shortcut.Clicked)
                {
                    // Each key-down while editing saves the growing list: Control, then
                    // Control#Shift, then Control#Shift#E, so the combination held at the last
                    // key-down is kept.
                    shortcut.KeyList = RealKeylist.ToList();
                    List<Keys> list = shortcut.KeyList;
                    string value = "PTT";
                    for (int i = 0; i < list.Count; i++)
                    {
                        value = value + "#" + list[i].ToString();
                    }
                    if (!repeatedshortcut)
                        {
                        Properties.Settings.Default.PushToTalk = value;
                        Properties.Settings.Default.Save();
                    }
                }
                else
                {
                    // Match example: held {Control, Shift, E} against [Control, Shift, E] fires;
                    // held {Control, E} differs in count and doesn't.
                    if (!repeatedshortcut && RealKeylist.Count > 0 && RealKeylist.Count == shortcut.KeyList.Count)
                    {
                        // found enabled or disabled shortcut
                        if (RealKeylist.All(shortcut.KeyList.Contains))
                        {
                            // Push-to-talk turns effects on and marks the shortcut pressed;
                            // OnHookKeyUp turns effects off again when a key is released.
                            if (!shortcut.pressed)
                            {
                                if (ToggleEffect != null)
                                {
                                    ToggleEffect.IsChecked = true;
                                }
                                if (TaskbarFxItem != null)
                                {
                                    TaskbarFxItem.IsChecked = true;
                                }
                                if (audioManager != null)
                                {
                                    audioManager.FxEnabled = true;
                                }
                                shortcut.pressed = true;
                            }
                        }
                    }
                }
            }
            else if (shortcut.role == KeyboardShortcut.Role.ToggleEffect)
            {
                if (shortcut.Clicked)
                {
                    shortcut.KeyList = RealKeylist.ToList();
                    List<Keys> list = shortcut.KeyList;
                    string value = "TE";
                    for (int i = 0; i < list.Count; i++)
                    {
                        value = value + "#" + list[i].ToString();
                    }

                    if (!repeatedshortcut)
                    {
                        Properties.Settings.Default.ToggleEffect = value;
                        Properties.Settings.Default.Save();
                    }
                }
                else
                {
                    if (!repeatedshortcut && RealKeylist.Count > 0 && RealKeylist.Count == shortcut.KeyList.Count)
                    {
                        // found enabled or disabled shortcut
                        if (RealKeylist.All(shortcut.KeyList.Contains))
                        {
                            // Toggle-effect flips effects and feedback together, playing the off
                            // or on beep when beeps are enabled.
                            if (audioManager.FxEnabled)
                            {
                                if (ToggleEffect != null)
                                {
                                    ToggleEffect.IsChecked = false;
                                }
                                if (TaskbarFxItem != null)
                                {
                                    TaskbarFxItem.IsChecked = false;
                                }
                                if (audioManager != null)
                                {
                                    audioManager.FxEnabled = false;
                                }
                                if (ToggleFeedback != null)
                                {
                                    ToggleFeedback.IsChecked = false;
                                }
                                if (TaskbarFeedbackItem != null)
                                {
                                    TaskbarFeedbackItem.IsChecked = false;
                                }
                                if (audioManager != null)
                                {
                                    audioManager.FeedbackEnabled = false;
                                }
                                if (Properties.Settings.Default.ActivateBeep)
                                {
                                    using (Stream beep = Application.GetResourceStream(new Uri("pack://application:,,,/Resources/BeepOff.wav")).Stream)
                                    using (SoundPlayer FXoffSound = new SoundPlayer(beep))
                                        FXoffSound.Play();
                                }
                            }
                            else
                            {
                                if (ToggleEffect != null)
                                {
                                    ToggleEffect.IsChecked = true;
                                }
                                if (TaskbarFxItem != null)
                                {
                                    TaskbarFxItem.IsChecked = true;
                                }
                                if (audioManager != null)
                                {
                                    audioManager.FxEnabled = true;
                                }
                                if (ToggleFeedback != null)
                                {
                                    ToggleFeedback.IsChecked = true;
                                }
                                if (TaskbarFeedbackItem != null)
                                {
                                    TaskbarFeedbackItem.IsChecked = true;
                                }
                                if (audioManager != null)
                                {
                                    audioManager.FeedbackEnabled = true;
                                }
                                if (Properties.Settings.Default.ActivateBeep)
                                {
                                    using (Stream beep = Application.GetResourceStream(new Uri("pack://application:,,,/Resources/BeepOn.wav")).Stream)
                                    using (SoundPlayer FXonSound = new SoundPlayer(beep))
                                        FXonSound.Play();
                                }
                            }
                        }
                    }
                }
            }
            else if (shortcut.role == KeyboardShortcut.Role.Feedback)
            {
                if (shortcut.Clicked)
                {
                    shortcut.KeyList = RealKeylist.ToList();
                    List<Keys> list = shortcut.KeyList;
                    string value = "F";
                    for (int i = 0; i < list.Count; i++)
                    {
                        value = value + "#" + list[i].ToString();
                    }


                    if (!repeatedshortcut)
                    {
                        Properties.Settings.Default.Feedback = value;
                        Properties.Settings.Default.Save();
                    }
                }
                else
                {
                    if (!repeatedshortcut && RealKeylist.Count > 0 && RealKeylist.Count == shortcut.KeyList.Count)
                    {
                        // found enabled or disabled shortcut
                        if (RealKeylist.All(shortcut.KeyList.Contains))
                        {
                            // The feedback shortcut flips only feedback, with the same optional
                            // beeps.
                            if (audioManager.FeedbackEnabled)
                            {
                                if (ToggleFeedback != null)
                                {
                                    ToggleFeedback.IsChecked = false;
                                }
                                if (TaskbarFeedbackItem != null)
                                {
                                    TaskbarFeedbackItem.IsChecked = false;
                                }
                                if (audioManager != null)
                                {
                                    audioManager.FeedbackEnabled = false;
                                }
                                if (Properties.Settings.Default.ActivateBeep)
                                {
                                    using (Stream beep = Application.GetResourceStream(new Uri("pack://application:,,,/Resources/BeepOff.wav")).Stream)
                                    using (SoundPlayer FXoffSound = new SoundPlayer(beep))
                                        FXoffSound.Play();
                                }
                            }
                            else
                            {
                                if (ToggleFeedback != null)
                                {
                                    ToggleFeedback.IsChecked = true;
                                }
                                if (TaskbarFeedbackItem != null)
                                {
                                    TaskbarFeedbackItem.IsChecked = true;
                                }
                                if (audioManager != null)
                                {
                                    audioManager.FeedbackEnabled = true;
                                }
                                if (Properties.Settings.Default.ActivateBeep)
                                {
                                    using (Stream beep = Application.GetResourceStream(new Uri("pack://application:,,,/Resources/BeepOn.wav")).Stream)
                                    using (SoundPlayer FXonSound = new SoundPlayer(beep))
                                        FXonSound.Play();
                                }
                            }
                        }
                    }
                }

            }
            else if (shortcut.role == KeyboardShortcut.Role.Record)
            {
                if (shortcut.Clicked)
                {
                    shortcut.KeyList = RealKeylist.ToList();
                    List<Keys> list = shortcut.KeyList;
                    string value = "R";
                    for (int i = 0; i < list.Count; i++)
                    {
                        value = value + "#" + list[i].ToString();
                    }
                    if (!repeatedshortcut)
                    {
                        Properties.Settings.Default.Record = value;
                        Properties.Settings.Default.Save();
                    }
                }
                else
                {
                    // The record shortcut flips the record button, whose Checked and Unchecked
                    // handlers start or stop recording.
                    if (!repeatedshortcut && RealKeylist.Count > 0 && RealKeylist.Count == shortcut.KeyList.Count)
                    {
                        if (RealKeylist.All(shortcut.KeyList.Contains))
                        {
                            Recording_Button.IsChecked = !Recording_Button.IsChecked;
                        }
                    }
                }

            }
            else if (shortcut.role == KeyboardShortcut.Role.Voice)
            {
                if (shortcut.Clicked)
                {
                    // A voice shortcut being edited also updates the key text on its button, for
                    // example "Control + Shift + A".
                    shortcut.KeyList = RealKeylist.ToList();
                    VoiceButton v = voiceButtons.Find(x => x.voiceNumberEngine == shortcut.VoiceKey);
                    if (v != null)
                    {
                        v.textShortcut.Text = "";
                        foreach (Keys key in shortcut.KeyList)
                        {
                            if (v.textShortcut.Text == "")
                            {
                                v.textShortcut.Text += key.ToString();
                            }
                            else
                            {
                                v.textShortcut.Text = v.textShortcut.Text + " + " + key.ToString();
                            }
                        }
                        // Pro: FavouriteVoices is rewritten as "name#keys" for every favourite
                        // with a shortcut, and SavedShortcuts gets the keys without the leading
                        // '#', so "#Control#Shift#A" is stored as "Control#Shift#A"; an empty list
                        // stays empty.
                        if (audioManager.IsPro)
                        {
                            if (!repeatedshortcut)
                            {

                                Properties.Settings.Default.FavouriteVoices.Clear();
                                foreach (var voicepair in audioManager.VoicesSet1)
                                {
                                    if (shortcuts.Exists(shcut => shcut.voiceName == voicepair.Value))
                                    {
                                        List<Keys> list = shortcuts.Find(shcut => shcut.voiceName == voicepair.Value).KeyList;
                                        String value = "";

                                        foreach (Keys key in list)
                                        {
                                            value = value + "#" + key.ToString();
                                        }
                                        Properties.Settings.Default.FavouriteVoices.Add(voicepair.Value + value);

                                        audioManager.SavedShortcuts[voicepair.Value] = (value.Length == 0 ? value : value.Substring(1));
                                    }
                                }
                                Properties.Settings.Default.Save();
                            }
                        }
                        else
                        {
                            if (!repeatedshortcut)
                            {
                                Properties.Settings.Default.FreeVoices.Clear();
                                // Free: shortcuts are paired with favourites by position, starting
                                // at index 3, and saved to the FreeVoices setting.
                                int i = 3;

                                foreach (var voicepair in audioManager.VoicesSet1)
                                {
                                    if (shortcuts.Count > i)
                                    {
                                        List<Keys> list = shortcuts[i].KeyList;
                                        string value = "";
                                        foreach (Keys key in list)
                                        {
                                            value = value + "#" + key.ToString();
                                        }

                                        Properties.Settings.Default.FreeVoices.Add(voicepair.Value + value);

                                        audioManager.SavedShortcuts[voicepair.Value] = (value.Length == 0 ? value : value.Substring(1));
                                    }
                                    i++;
                                }
                                Properties.Settings.Default.Save();
                            }
                        }
                    }
                }
                else
                {
                    if (!repeatedshortcut && RealKeylist.Count > 0 && RealKeylist.Count == shortcut.KeyList.Count)
                    {
                        // found enabled or disabled shortcut
                        if (RealKeylist.All(shortcut.KeyList.Contains))
                        {
                            // A matching voice shortcut checks that voice's button, which selects
                            // it through the button's own handlers.
                            VoiceButton v = voiceButtons.Find(x => x.voiceNumberEngine == shortcut.VoiceKey);
                            v.IsChecked = true;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Global key-down. Left, right and generic Shift and Control are folded together so a
        /// combination matches whichever side is used. Auto-repeat of a held key is ignored because
        /// the key is already listed. A new key recomputes the clash flag and then runs
        /// ModifiedShortCut on every shortcut, which either records edits or fires matches.
        /// </summary>
        private void OnHookKeyDown(object sender, HookEventArgs e)
        {
            lock (RealKeylist)
            {
                if (e.Key == Keys.LShiftKey || e.Key == Keys.RShiftKey || e.Key == Keys.ShiftKey)
                {
                    e.Key = Keys.Shift;
                }
                if (e.Key == Keys.LControlKey || e.Key == Keys.RControlKey || e.Key == Keys.ControlKey)
                {
                    e.Key = Keys.Control;
                }
                if (!RealKeylist.Exists(x => x == e.Key))
                {
                    RealKeylist.Add(e.Key);

                    repeatedshortcut = false;
                    // A clash exists when some shortcut is being edited and the held keys equal
                    // another, non-editing shortcut's list; for example editing Feedback while
                    // pressing the push-to-talk keys.
                    foreach (KeyboardShortcut s in shortcuts)
                    {
                        if (!s.Clicked && RealKeylist.Count > 0 && RealKeylist.Count == s.KeyList.Count)
                        {

                            // found enabled or disabled shortcut
                            if (RealKeylist.All(s.KeyList.Contains))
                            {
                                if (shortcuts.Find(shortcut => shortcut.Clicked) != null)
                                {
                                    repeatedshortcut = true;
                                    break;
                                }
                            }

                        }
                    }
                    if (repeatedshortcut)
                    {
                        lbRepeatedShortcut.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        lbRepeatedShortcut.Visibility = Visibility.Hidden;
                    }
                    foreach (var shortcut in shortcuts)
                    {
                        ModifiedShortCut(shortcut);
                    }
                }
            }
        }

        /// <summary>
        /// Global key-up. Any pressed push-to-talk shortcut turns effects off on the first key
        /// released. Once no keys are held, editing ends: a pending clash restores the saved keys
        /// and every edited shortcut returns to normal.
        /// </summary>
        private void OnHookKeyUp(object sender, HookEventArgs e)
        {
            foreach (var shortcut in shortcuts)
            {
                if (shortcut.pressed)
                {
                    ToggleEffect.IsChecked = false;
                    audioManager.FxEnabled = false;
                    TaskbarFxItem.IsChecked = false;
                    shortcut.pressed = false;
                }
            }
            lock (RealKeylist)
            {
                if (e.Key == Keys.LShiftKey || e.Key == Keys.RShiftKey || e.Key == Keys.ShiftKey)
                {
                    e.Key = Keys.Shift;
                }
                if (e.Key == Keys.LControlKey || e.Key == Keys.RControlKey || e.Key == Keys.ControlKey)
                {
                    e.Key = Keys.Control;
                }
                if (RealKeylist.Exists(x => x == e.Key))
                {
                    RealKeylist.Remove(e.Key);
                }
                // Editing ends only when all keys are released, so the saved combination is the
                // one recorded at the last key-down.
                if (RealKeylist.Count == 0)
                {
                    foreach (var shortcut in shortcuts)
                    {
                        if (shortcut.Clicked)
                        {
                            if (repeatedshortcut)
                            {
                                lbRepeatedShortcut.Visibility = Visibility.Hidden;
                                repeatedshortcut = false;
                                shortcut.KeyList = SavedKeylist.ToList();
                                RealKeylist = SavedKeylist.ToList();
                                ModifiedShortCut(shortcut);
                                RealKeylist.Clear();
                            }
                            shortcut.Clicked = false;
                            setVisualShortCut(shortcut);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Inserts a space before an uppercase letter that follows a non-space, non-uppercase
        /// character. With preserveAcronyms it also splits before the last capital of a run
        /// followed by lowercase: "LFORate" gives "LFO Rate", but without it stays "LFORate". Null
        /// or whitespace input gives an empty string.
        /// </summary>
        private string AddSpacesToSentence(string text, bool preserveAcronyms)
        {
            if (string.IsNullOrWhiteSpace(text))
                return string.Empty;
            // Capacity is twice the input length, enough even if every character gets a space.
            StringBuilder newText = new StringBuilder(text.Length * 2);
            newText.Append(text[0]);
            for (int i = 1; i < text.Length; i++)
            {
                if (char.IsUpper(text[i]))
                    if ((text[i - 1] != ' ' && !char.IsUpper(text[i - 1])) ||
                        (preserveAcronyms && char.IsUpper(text[i - 1]) &&
                         i < text.Length - 1 && !char.IsUpper(text[i + 1])))
                        newText.Append(' ');
                newText.Append(text[i]);
            }
            return newText.ToString();
        }

        /// <summary>
        /// Opens the payment window modally, centred and topmost, owned by the main window only
        /// when that window is active, with the content dimmed. Moving the main window closes it
        /// through OnLocationchanged.
        /// </summary>
        private void StartPayment()
        {
            paymentWindow = new PaymentWindow(BuyingPlans) {
                WindowStartupLocation = WindowStartupLocation.CenterScreen, 
                Topmost = true
            };
            this.LocationChanged += OnLocationchanged;
            paymentWindow.ShowActivated = false;
            if (this.IsActive)
            {
                paymentWindow.Owner = this;
            }
            SetWindowDark();
            paymentWindow.ShowDialog();
            SetWindowDark(false);

            // After a checkout click the flag is reset and the calling thread pauses three seconds
            // before the email reminder appears.
            if (MainWindow.clickOnCheckout)
            {
                MainWindow.clickOnCheckout = false;
                Thread.Sleep(3000);
                ShowAlertMessage("Check your email", "Check your email if you already purchase a license Key.", false);
            }
        }

        private void AskLicense()
        {

            WebCommunicator.UserStarts();

        }

        /// <summary>
        /// Opens the cancel-subscription page in the external browser with the saved user id,
        /// running version and saved license key in the query string.
        /// </summary>
        private void CancelSubscription()
        {
            String idUser = Properties.Settings.Default.UserID;
            String appVersion = GetRunningVersion().ToString();
            String licenseKey = Properties.Settings.Default.LicenseKey;

            string url = "http://api.vendor.example/api.showcases/windowsb2c/cancelSubscription/";
            string para = "?idUser=";
            para = para + idUser;
            para = para + "&appVersion=";
            para = para + appVersion;
            para = para + "&licenseKey=";
            para = para + licenseKey;

            ExternalBrowserOpener.Navigate(this, url + para, true);
        }


        /// <summary>
        /// Opens the change-payment-method page with the same three query values as
        /// CancelSubscription.
        /// </summary>
        private void UpdatePaymentMethod()
        {
            String idUser = Properties.Settings.Default.UserID;
            String appVersion = GetRunningVersion().ToString();
            String licenseKey = Properties.Settings.Default.LicenseKey;

            string url = "http://api.vendor.example/api.showcases/windowsb2c/updatePaymentMethod/";
            string para = "?idUser=";
            para = para + idUser;
            para = para + "&appVersion=";
            para = para + appVersion;
            para = para + "&licenseKey=";
            para = para + licenseKey;

            ExternalBrowserOpener.Navigate(this, url + para, true);
        }

        /// <summary>
        /// Handles the updater's check result: null or no update does nothing. A mandatory update
        /// downloads at once, and every path through that branch ends in Shutdown, so the app never
        /// keeps running without it. An optional update asks the user first and shuts down only
        /// after a successful download.
        /// </summary>
        private void AutoUpdaterOnCheckForUpdateEvent(AutoUpdaterDotNET.UpdateInfoEventArgs args)
        {
            if (args != null)
            {
                if (args.IsUpdateAvailable)
                {
                    updateWindow = new UpdateAlert(string.Format($"{args.ChangelogURL}"))
                    {
                        CurrentVersion = string.Format($"{args.CurrentVersion}"),
                        InstalledVersion = string.Format($"{args.InstalledVersion}"),
                    };

                    if (args.Mandatory)
                    {

                        WindowContentGrid.Opacity = 0.5;
                        Background = Brushes.Black;
                        try
                        {
                            if (AutoUpdaterDotNET.AutoUpdater.DownloadUpdate())
                            {
                                closeWithoutDialogs = true;
                                System.Windows.Application.Current.Shutdown();
                            }
                            else
                            {
                                System.Windows.MessageBox.Show("You cannot continue without downloading the update");
                            }

                            closeWithoutDialogs = true;
                            System.Windows.Application.Current.Shutdown();
                        }
                        catch (Exception exception)
                        {
                            System.Windows.MessageBox.Show(
                                "A problem was encountered while downloading a mandatory update: " + (exception.InnerException ?? exception).ToString(),
                                "Update Error",
                                MessageBoxButton.OK,
                                MessageBoxImage.Error);

                            closeWithoutDialogs = true;
                            System.Windows.Application.Current.Shutdown();
                        }
                    }
                    else
                    {

                        // Optional update: the alert is modal, its result is read after it closes,
                        // and the dimming is removed before any download.
                        updateWindow.MandatoryUpdate = false;
                        updateWindow.Owner = this;

                        WindowContentGrid.Opacity = 0.5;
                        Background = Brushes.Black;
                        updateWindow.ShowDialog();
                        UpdateAlert.UpdaterResult result = updateWindow.Result;
                        Background = Brushes.Transparent;
                        WindowContentGrid.Opacity = 1;

                        if (result == UpdateAlert.UpdaterResult.Update)
                        {
                            try
                            {
                                if (AutoUpdaterDotNET.AutoUpdater.DownloadUpdate())
                                {
                                    closeWithoutDialogs = true;
                                    System.Windows.Application.Current.Shutdown();
                                }
                            }
                            catch (Exception exception)
                            {
                                System.Windows.MessageBox.Show(exception.Message, exception.GetType().ToString(), MessageBoxButton.OK, MessageBoxImage.Error);
                            }
                        }
                    }
                }
            }
        }

        private bool IsWin10()
        {
            return Environment.OSVersion.Version.Major >= 10;
        }

        /// <summary>
        /// Startup sequence after the window is loaded; the order matters because later steps read
        /// state set by earlier ones.
        /// </summary>
        private void OnLoad(object sender, RoutedEventArgs e)
        {
            Activate();
            // The release-notes URL is taken before the path gets architecture, version and user
            // segments.
            updateWindow = new UpdateAlert(UpdaterPath + "releasenotes.html");
            if (Environment.Is64BitProcess)
                UpdaterPath += "x64/";
            else
                UpdaterPath += "x86/";

            String version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            UpdaterPath += version + "/";

            String userid = Properties.Settings.Default.UserID;

            UpdaterPath += userid == "" ? "0" : userid;

            // Remind-later and skip are turned off and the check result comes to
            // AutoUpdaterOnCheckForUpdateEvent.
            AutoUpdaterDotNET.AutoUpdater.LetUserSelectRemindLater = false;
            AutoUpdaterDotNET.AutoUpdater.ShowRemindLaterButton = false;
            AutoUpdaterDotNET.AutoUpdater.ShowSkipButton = false;
            AutoUpdaterDotNET.AutoUpdater.AppTitle = "GarneLor";
            AutoUpdaterDotNET.AutoUpdater.CheckForUpdateEvent += AutoUpdaterOnCheckForUpdateEvent;
            try
            {
                AutoUpdaterDotNET.AutoUpdater.Start(UpdaterPath);
            }
            catch (Exception) {
                LogWriter.LogWrite("Exception at AutoUpdater");
            }

            // Old shortcut settings are migrated before InitVoices reads them.
            upgradeShortcutProperties();

            errorCallback = new Alrenia.ErrorCallback(SessionError);
            // The engine wrapper is created with the bundle id and error callback; everything
            // after this uses it.
            audioManager = new AudioManager(bundleid, errorCallback);


            DatesMutex.WaitOne();
            // The voice list is due when the last refresh is after the due time, the due hour
            // isn't 07, the dates are over a day apart, the due time is over a day ahead, or now
            // is past it. Example: refreshed at 15:30, due 07:00 next day; opening at 23:00 the
            // same day triggers none, opening at 09:00 the next day is past due.
            actualizeVoices = Properties.Settings.Default.LastRefreshVoices > Properties.Settings.Default.DueRefreshVoices;
            actualizeVoices |= Properties.Settings.Default.DueRefreshVoices.Hour != 7;
            actualizeVoices |= (Properties.Settings.Default.LastRefreshVoices.Date - Properties.Settings.Default.DueRefreshVoices.Date).Days > 1;
            actualizeVoices |= (Properties.Settings.Default.DueRefreshVoices - DateTime.Now).Days > 1;
            actualizeVoices |= DateTime.Now > Properties.Settings.Default.DueRefreshVoices;
            DatesMutex.ReleaseMutex();


            // Subscriptions to static events of other classes, made once per window.
            KeyboardShortcut.DeletedShortCut += DeletedShortCut_Received;
            KeyboardShortcut.ModifiedShortCut += ModifiedShortCut_Received;
            KeyboardShortcut.LeaveShortCut += LeaveShortCut_Received;
            WebCommunicator.VoicesListReceived += VoicesList_Received;
            WebCommunicator.UserStartsReceived += UserStarts_Received;
            WebCommunicator.LinkLicenseReceived += LinkLicense_Received;
            WebCommunicator.LinkLicenseError += LinkLicense_Error;
            WebCommunicator.RecoverLicenseReceived += RecoverLicense_Received;
            WebCommunicator.RecoverLicenseErrorReceived += RecoverLicense_ErrorReceived;
            BoardingWindow.StreamErrorManagementCallback += StreamErrorManagementCallback;

            // Placeholder role shortcuts; InitVoices later clears and rebuilds this list.
            shortcuts = new List<KeyboardShortcut>
            {
                new KeyboardShortcut(KeyboardShortcut.Role.PushToTalk, "Voice Changer"),
                new KeyboardShortcut(KeyboardShortcut.Role.ToggleEffect, "Voice Changer"),
                new KeyboardShortcut(KeyboardShortcut.Role.Feedback, "Feedback")
            };
            // A global keyboard hook, so shortcuts work while other applications have focus.
            _hook = new KeyboardHook();
            _hook.KeyDown += OnHookKeyDown;
            _hook.KeyUp += OnHookKeyUp;

            // Ctrl+F opens the voice search inside this window.
            RoutedCommand findCommand = new RoutedCommand();
            findCommand.InputGestures.Add(new KeyGesture(Key.F, ModifierKeys.Control));
            CommandBindings.Add(new CommandBinding(findCommand, FindShortcutPressed));

            voiceButtons = new List<VoiceButton>();
            TaskBarFavourites = new List<FavouriteBarItem>();
            RenderItems = new List<DeviceItem>();
            CaptureItems = new List<DeviceItem>();
            this.favCollection = new StringCollection();
            foreach(var shortcut in shortcuts)
            {
                ShortcutsPanel.Children.Add(shortcut);
            }
            // When no refresh is due the saved list is used; an empty saved list forces a fetch
            // instead.
            if (!actualizeVoices)
            {
                var savedVoices = WebCommunicator.ReadSavedVoices(actualizeVoicesMutex);
                if (savedVoices.Count() > 0)
                    SetVoicesList(savedVoices);
                else
                    actualizeVoices = true;
            }
            
            SettingsContent.Opacity = 0;
            var fileVersionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            string release = fileVersionInfo.ProductVersion;
            this.versiontext.Text = "© 2018 Example Vendor V " + release;
            FontFamily = new FontFamily("Segoe UI");

            // Without the virtual audio driver the driver dialog is shown; if it is still missing
            // after enumerating again, the process exits with code 0.
            checkedVirtual = audioManager.CheckVirtual();
            if (!audioManager.HasVAC)
            {
                // --------------------------------------------------------

                SetWindowDark();
                DriverAlert driveralert = new DriverAlert(audioManager) {Owner = this};
                try
                {
                    driveralert.ShowDialog();
                    audioManager.EnumerateDevices();
                }
                catch { }
                if (!audioManager.HasVAC)
                {
                    Environment.Exit(0);
                }
                SetWindowDark(false);
            }

            // --------------------------------------------------------

            InitializeDevices();
            // Asks for user and license data; the reply is handled in UserStarts_Received.
            WebCommunicator.UserStarts();
            ToggleBeep.IsChecked = Properties.Settings.Default.ActivateBeep;
            ToggleMinimize.IsChecked = Properties.Settings.Default.MinimizeTray;
            // Voices are built from the available list, and setSmallBig then applies the saved
            // layout and builds them again.
            audioManager.EnumerateVoicesAvailable();
            InitVoices();
            setSmallBig();
            // Saved toggle states go to the engine first and are then mirrored into the controls
            // and tray items.
            audioManager.FeedbackEnabled = Properties.Settings.Default.isFeedbackOnExit;
            audioManager.FxEnabled = Properties.Settings.Default.isEffectOnExit;
            audioManager.BackgroundEnabled = Properties.Settings.Default.isBackgroundOnExit;
            ToggleBackground.IsChecked = audioManager.BackgroundEnabled;
            ToggleEffect.IsChecked = audioManager.FxEnabled;
            TaskbarFxItem.IsChecked = audioManager.FxEnabled;
            TaskbarFeedbackItem.IsChecked = audioManager.FeedbackEnabled;
            ToggleFeedback.IsChecked = audioManager.FeedbackEnabled;
            
            // Pro users get pro titles and no unlock button; this runs before any pro change from
            // the server reply.
            if (audioManager.IsPro)
            {
                LogWriter.LogWrite("Pro Version");
                voicesTitle1.Text = Properties.Resources.voicestitlepro1;
                voicesTitle2.Text = Properties.Resources.voicestitlepro2;
                UnlockVoices.Visibility = Visibility.Collapsed;
            }
            else
            {
                LogWriter.LogWrite("Free Version");
            }

            // Analytics is created after voice and toggle state are restored, so its starting
            // values match; latencies are turned from seconds to milliseconds, 0.012 giving 12.
            analytics = new TelriRia("VoicesScreen", Properties.Settings.Default.VoiceNameOnExit, audioManager.FxEnabled, audioManager.FeedbackEnabled, Properties.Settings.Default.anClientID, "UA-00000000-0");
            audioManager.TrackExceptions(analytics);
            analytics.SetLatency((int)(audioManager.streamInfo.inputLatency*1000), (int)(audioManager.streamInfo.outputLatency * 1000));
            // Status checks start one second later and repeat every ten seconds.
            timerSession = new System.Threading.Timer(TaskStatus, "state", 1000, 10000);
            try
            {
                sampleRateWin = new AlertWindow(
                "Sample Rate not valid",
                "Alrenia works with the sample rates 16 000, 44 100 Hz or 48 000 Hz. Click on tutorial to setup your sample rate correctly."
                , true);
            }
            catch (Exception)
            {
                sampleRateWin = null;
            }
            // Offers the share dialog, or unlocks shared voices if the user has already shared.
            CheckShared();

            ToggleStartup.IsChecked = StartupLauncher.IsStartupItem();
            ToggleSmallIcons.IsChecked = Properties.Settings.Default.SmallIcons;

            // The update notes file is compared with the saved value through its Base64 form;
            // changed text shows the UpdateChanges dialog.
            if (File.Exists(Directory.GetCurrentDirectory() + @"\updatechanges.txt"))
            {
                String updatechanges = "";
                using (StreamReader sr = File.OpenText(Directory.GetCurrentDirectory() + @"\updatechanges.txt"))
                {
                    updatechanges = sr.ReadToEnd();
                    sr.Close();
                }

                String savedchanges = Properties.Settings.Default.UpdateChanges;
                String currentchanges = Base64Encode(updatechanges);

                if (currentchanges != savedchanges)
                {
                    UpdateChanges alert = new UpdateChanges(updatechanges, currentchanges) { Owner = this };

                    alert.ShowDialog();
                }

            }
            // First status check right away rather than waiting for the timer.
            CheckStatus();

        }

        private void ActualizeVolume()
        {
        }

        /// <summary>
        /// Marks every button in voiceButtons available.
        /// </summary>
        private void setShared()
        {
            foreach (VoiceButton vb in voiceButtons)
            {
                vb.isAvailable = true;
            }
        }

        /// <summary>
        /// A free user clicked a locked voice: that button is unchecked, the previous voice is
        /// checked again if it is in the first set or the no-effect voice otherwise, and the
        /// payment window opens once offer data exists.
        /// </summary>
        private void OnGetProVersion(object sender, EventArgs e)
        {
            var name = audioManager.VoiceNameSelected;
            (sender as VoiceButton).IsChecked = false;
            if (audioManager.VoicesSet1.ContainsValue(name))
                voiceButtons.Find(x => x.textVoice == name).IsChecked = true;
            else
                voiceButtons.Find(x => x.textVoice == "nofx").IsChecked = true;

                if (StartStatusReceived) StartPayment();

        }

        /// <summary>
        /// Switches the whole UI between pro and free: the engine flag is set, voices are rebuilt,
        /// and locks, titles, unlock button and shortcut warning follow.
        /// </summary>
        private void setPro(bool pro)
        {
            audioManager.IsPro = pro;
            if (pro)
            {
                audioManager.EnumerateVoicesAvailable();
                InitVoices();
                lockImage.Visibility = Visibility.Collapsed;
                voicesTitle1.Text = Properties.Resources.voicestitlepro1;
                voicesTitle2.Text = Properties.Resources.voicestitlepro2;
                UnlockVoices.Visibility = Visibility.Collapsed;
                MainWindowTitle.Text = Properties.Resources.mainwindow_title_pro;
                ShortCutWarning.Visibility = Visibility.Visible;
                // Pro users are checked again periodically at the server's interval in minutes; 30
                // gives 1,800,000 ms. A zero interval or an existing timer creates nothing.
                if (this.callUserStarts == null && userData.TimerCheckUser > 0)
                {
                    this.callUserStarts = new System.Threading.Timer(methodUserStarts, null, userData.TimerCheckUser * 60 * 1000, userData.TimerCheckUser * 60 * 1000);
                }
            }
            else
            {
                audioManager.EnumerateVoicesAvailable();
                InitVoices();
                lockImage.Visibility = Visibility.Visible;
                voicesTitle1.Text = Properties.Resources.voicestitle1;
                voicesTitle2.Text = Properties.Resources.voicestitle2;
                UnlockVoices.Visibility = Visibility.Visible;
                MainWindowTitle.Text = Properties.Resources.mainwindow_title_free;
                ShortCutWarning.Visibility = Visibility.Collapsed;
                // Free: a selected voice still in the first set stays checked; otherwise the
                // no-effect voice is chosen.
                var currentVoice = audioManager.VoiceNameSelected;

                if (audioManager.VoicesSet1.ContainsValue(currentVoice))
                    voiceButtons.Find(x => x.textVoice == currentVoice).IsChecked = true;
                else
                    voiceButtons.Find(x => x.textVoice == "nofx").IsChecked = true;
                // Periodic license checks stop for free users.
                if (this.callUserStarts != null)
                {
                    this.callUserStarts.Dispose();
                    this.callUserStarts = null;
                }
            }
        }

        /// <summary>
        /// Shutdown sequence: an optional restore dialog, then timers, alerts, analytics duration,
        /// keyboard hook and shortcuts are released; the stream is stopped and devices listed again
        /// to ask about restoring the default input, the engine is disposed, the tray icon removed
        /// and the application shut down. Closing is never cancelled.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            LogWriter.LogWrite("Closing session and exiting application");

            // Asking for restoring audio effects on saved devices
            if (Properties.Settings.Default.TermsAccepted && Properties.Settings.Default.AskRestore && !closeWithoutDialogs)
            {
                RestoreConfig rs = new RestoreConfig();
                rs.ShowDialog();
            }
            if (callUserStarts != null) 
            {
                callUserStarts.Dispose();
                callUserStarts = null;
            }
            if (LicenseAlert != null)
            {
                LicenseAlert.Close();
            }
            LicenseAlert = null;
            if (timerSession != null)
            {
                timerSession.Dispose();
            }
            // Session length in whole seconds, truncated.
            long executiontime = (long)(System.DateTime.Now - start).TotalSeconds;
            if (analytics != null)
            {
                analytics.SetSessionDuration(executiontime);
            }

            // Handlers are detached before the hook is disposed so no key events reach them during
            // teardown.
            if (_hook != null)
            {
                _hook.KeyDown -= OnHookKeyDown;
                _hook.KeyUp -= OnHookKeyUp;
                _hook.Dispose();
                _hook = null;
            }
            if (shortcuts != null)
            {
                shortcuts.Clear();
            }

            errorCallback = null;

            if (analytics != null)
            {
                analytics.StopTracking();
            }

            if (audioManager != null)
            {
                audioManager.Stop();
                audioManager.EnumerateDevices();
                // The default-device prompt appears when CheckVirtual(true) returns false, unless
                // the close was programmatic.
                if (!audioManager.CheckVirtual(true) && !closeWithoutDialogs)
                {
                    VacInputAsDefaultAlert askRestoreDefault = new VacInputAsDefaultAlert();
                    askRestoreDefault.ShowDialog();
                }

                audioManager.Dispose();
            }

            notifyIcon.Visibility = Visibility.Collapsed;
            notifyIcon.Dispose();
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Saves the compact-layout choice and applies it.
        /// </summary>
        private void ToggleSmallIcons_Click(object sender, RoutedEventArgs e)
        {
            Properties.Settings.Default.SmallIcons = ((ToggleButton)sender).IsChecked.Value;
            Properties.Settings.Default.Save();
            setSmallBig();
        }

        /// <summary>
        /// Applies compact or full layout from the SmallIcons setting. Compact shrinks the window
        /// to 200 by 230, forces the voices tab, disables settings and turns the menu icon into a
        /// button that leaves compact mode; full layout has a 1000 by 400 minimum. Voices are
        /// rebuilt afterwards.
        /// </summary>
        private void setSmallBig()
        {

            if (Properties.Settings.Default.SmallIcons == true)
            {
                MinWidth = 200;
                MinHeight = 230;
                Width = 200;
                DragBar.Height = 60;
                BottomPanel.Visibility = Visibility.Collapsed;
                bottomPanelRectangle.Visibility = Visibility.Collapsed;
                shareinVoices.Visibility = Visibility.Collapsed;
                VoicesGridContainer.Margin = new Thickness(-60, 0, 0, 0);
                TabControlWindow.SelectedItem = VoicesScreen;
                SettingsScreen.IsEnabled = false;
                LeftPnlSearch.Visibility = Visibility.Collapsed;
                contactbtimage.Visibility = Visibility.Collapsed;
                // OnLoad caching reads the image fully during EndInit.
                var menuImage = new System.Windows.Media.Imaging.BitmapImage();
                menuImage.BeginInit();
                menuImage.UriSource = new Uri("pack://application:,,,/Resources/MenuSearchVoiceCloseBt.png");
                menuImage.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                menuImage.EndInit();
                MainMenuImage.Source = menuImage;
                MainMenuImage.Width = 25;
                MainMenuImage.Height = 25;
                MainMenuImage.MouseDown += LeaveSmallUI_MouseDown;
                SettingsMenuItem.Visibility = Visibility.Collapsed;
                leftBarMenu.Visibility = Visibility.Collapsed;

                LicenseScreen.Visibility = Visibility.Collapsed;
                SettingsMenuItem1.Visibility = Visibility.Collapsed;
            }
            else
            {
                MinWidth = 1000;
                MinHeight = 400;

                DragBar.Height = 47;
                SettingsScreen.IsEnabled = true;
                BottomPanel.Visibility = Visibility.Visible;
                bottomPanelRectangle.Visibility = Visibility.Visible;
                shareinVoices.Visibility = Visibility.Visible;
                LeftPnlSearch.Visibility = Visibility.Visible;
                contactbtimage.Visibility = Visibility.Visible;

                LicenseScreen.Visibility = Visibility.Visible;

                var menuImage = new System.Windows.Media.Imaging.BitmapImage();
                // If the menu image fails to load, the source is cleared and the layout still
                // switches.
                try
                {
                    menuImage.BeginInit();
                    menuImage.UriSource = new Uri("pack://application:,,,/Resources/MenuVoicesIcon.png");
                    menuImage.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                    menuImage.EndInit();
                }
                catch (Exception)
                {
                    menuImage.UriSource = null;
                    menuImage.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.None;
                }
                MainMenuImage.Source = menuImage;
                MainMenuImage.Width = 40;
                MainMenuImage.Height = 40;
                MainMenuImage.MouseDown -= LeaveSmallUI_MouseDown;
                MainMenuImage.Visibility = Visibility.Visible;
                SettingsMenuItem.Visibility = Visibility.Visible;
                leftBarMenu.Visibility = Visibility.Visible;
                SettingsMenuItem1.Visibility = Visibility.Visible;
                VoicesGridContainer.Margin = new Thickness(0, 0, 0, 50);
            }
            InitVoices();
        }

        /// <summary>
        /// Menu icon click in compact mode: compact mode is switched off and saved, and the full
        /// layout returns.
        /// </summary>
        private void LeaveSmallUI_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Properties.Settings.Default.SmallIcons = false;
            ToggleSmallIcons.IsChecked = false;
            Properties.Settings.Default.Save();
            setSmallBig();
        }

        /// <summary>
        /// Saves whether the close button hides to the tray.
        /// </summary>
        private void ToggleMinimize_Click(object sender, RoutedEventArgs e)
        {
            Properties.Settings.Default.MinimizeTray = ((ToggleButton)sender).IsChecked.Value;
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Shows or hides the activation form under an existing license.
        /// </summary>
        private void ActivateNewLicenseBtnClick(object sender, RoutedEventArgs e)
        {
            if (ActivateLicense.Visibility == Visibility.Collapsed)
            {
                ActivateLicense.Visibility = Visibility.Visible;
                SeparatorActivateLicense.Visibility = Visibility.Visible;
            }
            else
            {
                ActivateLicense.Visibility = Visibility.Collapsed;
                SeparatorActivateLicense.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Spaces are removed and the key must be four hyphen-separated groups of five uppercase
        /// letters or digits: "AB12C-3DEF4-GH56I-7JK8L" passes, lowercase or missing hyphens fail.
        /// A valid key is sent for linking, and the buttons stay disabled until
        /// LinkLicense_Received or LinkLicense_Error enables them.
        /// </summary>
        private void BTActivate_Click(object sender, RoutedEventArgs e)
        {
            Regex licenseRegex = new Regex(@"^([A-Z0-9]{5}-){3}[A-Z0-9]{5}$");
            string userinput = TBLicense.Text;
            userinput = userinput.Replace(" ", ""); // Remove spaces

            if (licenseRegex.IsMatch(userinput))
            {
                WebCommunicator.LinkLicense(userinput);

                TBLicense.Text = userinput;
                BTActivate.Content = Properties.Resources.btactivate_processing;
                BTActivate.IsEnabled = false;
                BTGetVMPRO.IsEnabled = false;
                UnlockVoices.IsEnabled = false;
            }
            else
            {
                ShowAlertMessage("Invalid format", "Not valid license format introduced.\r\n" +
                "Check your license key email and make sure you copy and paste only" +
                " the license key.\r\n" +
                "\n" +
                "Need help? Please send an email to " +
                "license@vendor.example", false);
            }
        }

        /// <summary>
        /// Opens the email prompt used to recover a forgotten license.
        /// </summary>
        private void LBForgotten_MouseDown(object sender, MouseButtonEventArgs e)
        {
            EmailInputWindow emailPopup = new EmailInputWindow() { Owner = this };
            emailPopup.ShowDialog();
        }

        /// <summary>
        /// Same gate as UnlockVoices_Click: payment opens only after offer data has arrived.
        /// </summary>
        private void BTGetVMPRO_Click(object sender, RoutedEventArgs e)
        {
            if (StartStatusReceived) StartPayment();
        }

        private void CancelRenovationBtn_Click(object sender, RoutedEventArgs e)
        {
            CancelSubscription();
        }

        private void ChangePaymentMethod_MouseDown(object sender, MouseButtonEventArgs e)
        {
            UpdatePaymentMethod();
        }
        
        /// <summary>
        /// Clears the placeholder mask when the box gets focus so the user types into an empty
        /// field.
        /// </summary>
        private void TBLicense_GotFocus(object sender, RoutedEventArgs e)
        {
            TextBox tbx = sender as TextBox;
            if (tbx.Text == "#####-#####-#####-#####")
            {
                tbx.Text = "";
            }
        }

        /// <summary>
        /// Puts the placeholder mask back when the box is left empty.
        /// </summary>
        private void TBLicense_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox tbx = sender as TextBox;
            if (tbx.Text == "")
            {
                tbx.Text = "#####-#####-#####-#####";
            }
        }
    }
}
