/*
 * Records usage analytics through the CustomAnalyticsMonitor base. It sends one-off features (OS,
 * pro status, category, payment, sharing, headset), plain values (latency, session length,
 * favourite and background counts) and durations from four stopwatches. Each duration is sent
 * through TrackValue in whole seconds when its stopwatch stops, and the stopwatch is then reset.
 * Voice time runs only while effects are on. SetCurrentVoice reports the outgoing voice's time
 * before previousVoice changes, so the running time always belongs to previousVoice. The
 * constructor starts screen and voice timing and then applies the listening and effects flags;
 * StopTracking stops everything and reports what is running.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.ComponentModel;
using System.Diagnostics;
using System.Timers;
using System.Windows.Threading;
using GarneLor.Util;
using GarneLor.Properties;
using Hardcodet.Wpf.TaskbarNotification;
using Microsoft.Win32;
using Newtonsoft.Json;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;
using Button = System.Windows.Controls.Button;
using ListBox = System.Windows.Controls.ListBox;
using ListBoxItem = System.Windows.Controls.ListBoxItem;
using Screen = System.Windows.Forms.Screen;
using System.Security.Cryptography;

namespace GarneLor
{
    public class TelriRia : CustomAnalyticsMonitor
    {
        // Counters
        private Stopwatch screenTime;
        /// <summary>
        /// Times how long previousVoice has been in use with effects on.
        /// </summary>
        private Stopwatch voiceTime;
        private Stopwatch listenVoiceTime;
        private Stopwatch effectTime;
        /// <summary>
        /// UpdateVoice reads this to decide whether timing restarts for a newly chosen voice.
        /// </summary>
        private bool effectsActive;

        // Variables
        private string voice = "nofx";
        /// <summary>
        /// Names the voice that the running voiceTime and the background values are filed under, as
        /// in "Voices.&lt;previousVoice&gt;.Time".
        /// </summary>
        private string previousVoice;
        private string previousScreen;

        /// <summary>
        /// Order matters here: the stopwatches must exist before any Start or Stop call, and voice
        /// timing must start before IsUsingEffects decides whether it keeps running.
        /// </summary>
        public TelriRia(string initialScreen, string initialVoice, bool effects, bool isListening,
            string clientID, string PID = "UA-00000000-0") : base(clientID, PID)
        {
            this.screenTime = new Stopwatch();
            this.voiceTime = new Stopwatch();
            this.listenVoiceTime = new Stopwatch();
            this.effectTime = new Stopwatch();

            setScreen(initialScreen);
            previousScreen = initialScreen;

            previousVoice = initialVoice;

            effectsActive = false;

            StartScreenTracking();
            StartVoiceTracking();

            // With isListening false, this stops a stopwatch that never started and reports 0
            // seconds of listening time.
            IsListeningVoice(isListening);
            // With effects false, this stops the voice stopwatch started just above and reports
            // about 0 seconds. With true, it leaves that stopwatch running, because Start on a
            // running stopwatch does nothing.
            IsUsingEffects(effects);

            osVersion();
        }

        public void osVersion()
        {
            CustomAnalyticsMonitor.TrackAtomicFeature("OSVersion." + OSInfo.Name + " x" + OSInfo.Bits);
        }

        /// <summary>
        /// Sends +1 on entering the background and -1 on leaving it under the current voice's key,
        /// so a matched pair of calls sums to 0.
        /// </summary>
        public void IsBackground(bool background)
        {
            if (background)
            {
                TrackValue("Voices." + this.previousVoice + ".Background", 1);
            }
            else
            {
                TrackValue("Voices." + this.previousVoice + ".Background", -1);
            }
        }

        public static void SetProVersion(bool pro)
        {
            if (pro)
            {
                TrackAtomicFeature("GetPro.Pro");
            }
            else
            {
                TrackAtomicFeature("GetPro.Free");
            }
        }

        public static void SetUserCategory(String category)
        {            
            TrackAtomicFeature("GetPro.Category." + category);
        }

        public static void StartedPayment(string plan)
        {
            TrackAtomicFeature("GetPro.StartedPayment." + plan);
        }

        public void SetSessionDuration(long time)
        {
            TrackValue("ScreenInfo.SessionDuration" , time);
        }

        public void SetException(string feature, Exception e)
        {
            TrackError(feature, e);
        }

        /// <summary>
        /// Sends +1 or -1 under the given voice's key, so favouriting and then unfavouriting one
        /// voice sums to 0.
        /// </summary>
        public void SetFavourite(string voiceName, Boolean favourited)
        {
            if (favourited)
            {
                TrackValue("Voices." + voiceName + ".Favourite", 1);
            }
            else if (!favourited)
            {
                TrackValue("Voices." + voiceName + ".Favourite", -1);
            }            
        }

        /// <summary>
        /// The base class gets the new screen first; the screen stopwatch then restarts from zero.
        /// </summary>
        public void SetCurrentScreen(string screen)
        {
            setScreen(screen);
            UpdateScreen(screen);
        }

        /// <summary>
        /// Both latencies are sent unchanged, in milliseconds, as two separate values.
        /// </summary>
        public void SetLatency(int msInput, int msOutput)
        {
            TrackValue("ScreenInfo.InputLatency", msInput);
            TrackValue("ScreenInfo.OutputLatency", msOutput);
        }

        public void SetCurrentVoice(string voice)
        {
            UpdateVoice(voice);
        }

        /// <summary>
        /// Every call reports the effect time, so calling it twice with false reports a zero
        /// second effect time; voice time is reported only while it runs.
        /// </summary>
        public void IsUsingEffects(bool active)
        {
            this.effectsActive = active;
            if (active)
            {
                StartVoiceTracking();
                StartEffectTracking();
            }
            else
            {
                StopVoiceTracking();
                StopEffectTracking();
            }
        }

        public void IsHeadset()
        {
            CustomAnalyticsMonitor.TrackAtomicFeature("ScreenInfo.isUsingHeadset");
        }

        public void IsListeningVoice(bool listening)
        {
            if (listening)
            {
                StartListenTracking();
            }
            else
            {
                StopListenTracking();
            }
        }

        /// <summary>
        /// Voice time is reported once by StopVoiceTracking; IsUsingEffects(false) then finds its
        /// stopwatch already stopped.
        /// </summary>
        public void StopTracking()
        {
            StopScreenTracking();
            StopVoiceTracking();
            IsUsingEffects(false);
            IsListeningVoice(false);
        }

        /// <summary>
        /// Any exception from reporting is swallowed, so a failed report never reaches the caller.
        /// The name is appended with no separator: "Mail" gives "Social.SharedOnMail".
        /// </summary>
        public static void Shared(string SocialNetworkName)
        {
            try
            {
                TrackAtomicFeature("Social.SharedOn" + SocialNetworkName);
            }
            catch (Exception)
            {
            }
        }

        private void StartEffectTracking()
        {
            this.effectTime.Start();
        }
        
        private void StopEffectTracking()
        {
            this.effectTime.Stop();
            // The cast truncates the time: 89.7 s is reported as 89.
            TrackValue("ScreenInfo.VoiceChangerOnTime", (long)effectTime.Elapsed.TotalSeconds);
            // Without this reset, the next period would add onto this one and be reported again.
            this.effectTime.Reset();
        }

        private void StartListenTracking()
        {
            this.listenVoiceTime.Start();
        }

        private void StopListenTracking()
        {
            this.listenVoiceTime.Stop();
            // The time is truncated to whole seconds and reset, like the effect time.
            TrackValue("ScreenInfo.ListeningTime", (long)listenVoiceTime.Elapsed.TotalSeconds);
            this.listenVoiceTime.Reset();
        }

        private void StartScreenTracking()
        {
            this.screenTime.Start();
        }

        private void UpdateScreen(string ScreenName)
        {
            StopScreenTracking();
            this.previousScreen = ScreenName;
            StartScreenTracking();
        }

        /// <summary>
        /// Unlike the other stops, this sends nothing; the elapsed screen time is simply cleared.
        /// </summary>
        private void StopScreenTracking()
        {
            this.screenTime.Stop();
            this.screenTime.Reset();
        }

        private void StartVoiceTracking()
        {
            this.voiceTime.Start();
        }

        private void UpdateVoice(string voiceName)
        {
            StopVoiceTracking();
            this.previousVoice = voiceName;
            // With effects off no voice is heard, so the new one is timed once they are on.
            if (this.effectsActive)
                StartVoiceTracking();
        }

        private void StopVoiceTracking()
        {
            // A stopped stopwatch was reported and reset when it stopped.
            if (!this.voiceTime.IsRunning)
                return;
            this.voiceTime.Stop();

            // Time on "nofx" is never reported, but the reset below still clears it.
            if (this.previousVoice != "nofx")
            {
                TrackValue("Voices." + this.previousVoice + ".Time", (long)this.voiceTime.Elapsed.TotalSeconds);
            }

            this.voiceTime.Reset();
        }
    }
}
