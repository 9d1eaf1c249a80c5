/*
 * Defines the app's fixed dialogs, each a subclass of AlertWindow that hands the base constructor
 * a title, a text and, for some, an extra button's label and click action. The action receives the
 * dialog itself, so it can close it or leave it open. Several actions write a user setting and
 * save it before closing, and two dialogs restyle or relabel the OK button. ExceptionDialog also
 * logs the text it shows, and SoundSettings serves the two default-device alerts.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using GarneLor.Properties;
using GarneLor.Util;

namespace GarneLor
{
    // The simple dialogs: each is an AlertWindow with its own texts and button.

    public class AlertMessage : AlertWindow
    {
        /// <summary>
        /// The extra button appears only when contactus is true; otherwise its label is null, the
        /// base leaves it hidden and the browser action is never reached.
        /// </summary>
        public AlertMessage(string title, string text, bool contactus)
            : base(title, text, contactus ? "Contact us" : null, window => ExternalBrowserOpener.Navigate(window, ContactUrl, true))
        {
        }
    }

    public class AlertMessageBlue : AlertWindow
    {
        public AlertMessageBlue(string title, string text) : base(title, text)
        {
            // FindResource searches the window's resources and then the application's, and throws
            // if no resource has this key.
            OkButton.Background = (Brush)FindResource("BlueColor");
        }
    }

    public class BoardingBetaTesters : AlertWindow
    {
        public BoardingBetaTesters()
            : base("Thank you, beta tester", "Thanks for testing GarneLor and helping us make it better.")
        {
        }
    }

    public class AlertLinkLicenseViaEmail : AlertWindow
    {
        public AlertLinkLicenseViaEmail()
            : base("Check your e-mail", "This license is in use on another computer. We have sent you an e-mail: follow its link to use the license here.")
        {
        }
    }

    public class ParamChangedAlert : AlertWindow
    {
        public ParamChangedAlert()
            : base("Voice settings reset", "This voice has changed since you saved its settings, so they are back to the voice's defaults.")
        {
        }
    }

    /// <summary>
    /// The button opens the sound panel but does not close the dialog; VacInputAsDefaultAlert
    /// shares the same action.
    /// </summary>
    public class VacOutputAsDefaultAlert : AlertWindow
    {
        public VacOutputAsDefaultAlert()
            : base("Alrenia Audio Driver is your default output", "Windows plays its sounds into Alrenia Audio Driver, so you can't hear them. Choose your speakers or headphones as the default playback device.",
                   "Sound settings", window => SoundSettings.Open())
        {
        }
    }

    public class VacInputAsDefaultAlert : AlertWindow
    {
        public VacInputAsDefaultAlert()
            : base("Alrenia Audio Driver is your default microphone", "Without GarneLor running, programs that use the default microphone hear nothing. Choose your own microphone as the default recording device.",
                   "Sound settings", window => SoundSettings.Open())
        {
        }
    }

    /// <summary>
    /// Shown while the virtual audio driver is missing; Retry looks for it again and closes once
    /// it is found.
    /// </summary>
    public class DriverAlert : AlertWindow
    {
        public DriverAlert(AudioManager audioManager)
            : base("Alrenia Audio Driver missing", "GarneLor needs Alrenia Audio Driver. Install it again, then press Retry.",
                   "Retry", window =>
                   {
                       // Retry can be pressed any number of times: each press enumerates the
                       // devices again, and the window closes only once HasVAC is true.
                       audioManager.EnumerateDevices();
                       if (audioManager.HasVAC)
                           window.Close();
                   })
        {
        }
    }

    public class RestoreConfig : AlertWindow
    {
        public RestoreConfig()
            : base("See you soon", "Next time GarneLor starts, it turns your voice effects back on, on the devices you chose.",
                   "Don't ask again", window =>
                   {
                       // The choice is written to the user settings before the window closes.
                       Settings.Default.AskRestore = false;
                       Settings.Default.Save();
                       window.Close();
                   })
        {
        }
    }

    /// <summary>
    /// The beta terms; Accept records the answer in TermsAccepted.
    /// </summary>
    public class Terms : AlertWindow
    {
        public Terms()
            : base("Beta terms", "This is a beta version of GarneLor, for testing. It may fail, and it sends usage data so we can improve it. Do you accept these terms?",
                   "Accept", window =>
                   {
                       Settings.Default.TermsAccepted = true;
                       Settings.Default.Save();
                       window.Close();
                   })
        {
            // OK is relabelled Decline and leaves TermsAccepted untouched; only the Accept action
            // sets it to true.
            OkButton.Content = "Decline";
        }
    }

    /// <summary>
    /// What the installed update changed; the encoded changes are stored so they show only once.
    /// </summary>
    public class UpdateChanges : AlertWindow
    {
        public UpdateChanges(string changes, string encoded) : base("What's new", changes)
        {
            // The encoded changes are stored as soon as the dialog is constructed, before it is
            // shown, so constructing it already marks these changes as seen.
            Settings.Default.UpdateChanges = encoded;
            Settings.Default.Save();
        }
    }

    public class ExceptionDialog : AlertWindow
    {
        private ExceptionDialog(string details) : base("Something went wrong", details)
        {
        }

        /// <summary>
        /// Logs an engine error that is not an exception, with its data and where it was seen, and
        /// makes the dialog that shows it.
        /// </summary>
        public static ExceptionDialog BuildFromNotException(string message, Dictionary<string, string> data, StackTrace trace, MethodBase method, Window owner)
        {
            // With message "Init failed", data {code: 3} and method Start of type X.Engine, the
            // lines are "Init failed", "code: 3", "At X.Engine.Start" and then the stack trace. An
            // empty dictionary leaves a blank line, and a null one makes Select throw.
            string details = message + Environment.NewLine
                + string.Join(Environment.NewLine, data.Select(item => item.Key + ": " + item.Value)) + Environment.NewLine
                + "At " + method.DeclaringType + "." + method.Name + Environment.NewLine + trace;
            LogWriter.LogWrite(details);
            // The log and the dialog get the same text; the caller still has to show the returned
            // dialog.
            return new ExceptionDialog(details) { Owner = owner };
        }
    }

    internal static class SoundSettings
    {
        /// <summary>Opens Windows' sound control panel, as MainWindow's sample-rate link does.</summary>
        public static void Open()
        {
            // cmd /C runs the one command and exits, the hidden style keeps its console from
            // appearing, and the call returns without waiting.
            Process.Start(new ProcessStartInfo
            {
                WindowStyle = ProcessWindowStyle.Hidden,
                FileName = "cmd.exe",
                Arguments = "/C control mmsys.cpl"
            });
        }
    }
}
