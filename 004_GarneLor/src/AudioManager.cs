/*
 * Wraps a native voice-changing audio engine for a Windows Forms app. It starts the engine, lists
 * capture and render devices with the virtual driver kept aside, sorts the engine's presets into
 * two index-keyed sets, and pushes toggles and the chosen voice to the engine through property
 * setters. Settings supply favourite voices and their shortcuts, and the free/pro flag decides how
 * the presets are split. Loading a voice also loads its stored parameters from a per-voice JSON
 * file, which is checked against the engine's current defaults. Device enumeration stops a running
 * stream, so any getter that enumerates must run before the stream is started again.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Newtonsoft.Json.Linq;
using Voicemod = AlreniaSDKDotNET.Alrenia;
using System.Windows.Forms;
using GarneLor.Properties;
using GarneLor.Util;
using System.IO;

namespace GarneLor {
    public class AudioManager {
        /// <summary>
        /// The virtual driver's output and input entries. EnumerateDevices sets them when it finds
        /// a device of that kind and removes that device from the shown lists; CheckVirtual reads
        /// them.
        /// </summary>
        private Voicemod.OutputDeviceInfo VACOutput;
        private Voicemod.InputDeviceInfo VACInput;

        public string BundleID = "";
        public List<VoiceParameter> VoiceParameters = new List<VoiceParameter>();
        //Dynamically load voices
        private List<string> engineVoices = new List<string>();

        /// <summary>
        /// Static, so one list is shared by every AudioManager instance.
        /// </summary>
        public static List<string> newVoicesShare = new List<string>();

        //Set of voices available and not available
        public List<string> voicesFreeAvailable = new List<string>() { "nofx", "party-time", "speechifier", "wah-wah", "sword", "vr", "sleepyhead" };
        /// <summary>
        /// EnumerateVoicesAvailable checks this list together with the free list. Several names,
        /// such as "sword" and "vr", are in both lists, which matters in free mode, where a voice
        /// is matched against each list separately.
        /// </summary>
        public List<string> voicesProAvailable = new List<string>() { "cooltune", "alien", "android", "aphonic", "baby", "cave", "chipmunk", "crazy", "dark", "echo", "fan", "franky", "ghost", "harmony", "helio", "magic-chords", "man-to-woman", "ogre", "party-time", "possessed", "robot", "romantic-paris", "spacemen", "speech-jammer", "speechifier", "spirit", "storyteller-happy", "sword", "underwater", "woman-to-man", "zombie", "2x1", "8bits", "adult-to-children", "birthday-beach", "birthday-capella", "birthday-reggae", "birthday-rock", "bot", "cathedral", "central", "children-to-adult", "cop-chase", "cop-radio", "cop-walkie-talkie", "cs-ct", "cs-t", "dark-angel", "deep", "dron", "engine", "evil", "fear", "hamsters", "hurry-up", "kong", "man-to-woman-2", "octaver", "romantic-ulala", "ruby", "santa", "second-life", "sleepyhead", "speechifier-ovation", "speechifier-protest", "storyteller-action", "storyteller-drama", "stranger", "student-hall", "student-playtime", "telephone", "vibrato", "voicetune", "vr", "wah-wah" };
        /// <summary>
        /// Names read from settings, with "nofx" placed first by the constructor. In pro mode these
        /// presets go to the first set.
        /// </summary>
        private List<string> voicesFavouriteAvailable = new List<string>();

        private int numCapture = -1;
        private int numRender = -1;
        public int CustomVoicesCount = 0;
        private bool _HasVAC = false;
        private Voicemod.SessionStatus _sessionStatus;
        public Voicemod.StreamInfo streamInfo;
        public List<string> CustomVoices = new List<string>();
        /// <summary>
        /// Set by EnumerateDevices; a value written through the public setter lasts only until the
        /// next enumeration.
        /// </summary>
        public bool HasVAC {
            get {
                return _HasVAC;
            }
            set {
                _HasVAC = value;
            }
        }

        /// <summary>
        /// Each read asks the engine for the session again and keeps the latest answer in
        /// _sessionStatus.
        /// </summary>
        public Voicemod.SessionStatus SessionStatus {
            get {
                _sessionStatus = Voicemod.GetSession();
                return _sessionStatus;
            }
        }

        private int numVoices = 0;
        string clientKey = "YOUR_CLIENT_KEY";


        /// <summary>
        /// Maps a voice name to the text after its first '#' in the settings entry.
        /// </summary>
        public Dictionary<string, string> SavedShortcuts = new Dictionary<string, string>();



        /// <summary>
        /// The engine is started first because the device and preset enumeration at the end of the
        /// constructor query it. At this point _isPro is still false, so IsPro picks the free
        /// settings list; the IsPro setter repeats the same parsing later for the other list.
        /// </summary>
        public AudioManager(string BundleID, Voicemod.ErrorCallback errorCallback) {
            Voicemod.InitEngine(BundleID, clientKey, errorCallback, 1);

            _voicesSet1 = new Dictionary<int, string>();
            _voicesSet2 = new Dictionary<int, string>();

            SavedShortcuts = new Dictionary<string, string>();
            StringCollection collection = new StringCollection();
            //Get favourite/free voices depending on pro or not
            if (IsPro) {
                collection = Settings.Default.FavouriteVoices;
            }
            else {
                collection = Settings.Default.FreeVoices;
            }

            foreach (string voice in collection) {
                // Example: "robot#Ctrl#R" splits into "robot", "Ctrl" and "R", and the loop below
                // joins every part after the first with '#', giving the shortcut "Ctrl#R". An
                // entry with no '#' gets an empty shortcut.
                String[] parts = voice.Split('#');
                // Unlike the IsPro setter, this loop adds a repeated name again.
                voicesFavouriteAvailable.Add(parts[0]);
                String shortcut = "";
                for (int i = 1; i < parts.Length; i++) {
                    if (i == parts.Length - 1) {
                        shortcut = shortcut + parts[i];
                    }
                    else {
                        shortcut = shortcut + parts[i] + '#';
                    }
                }
                // A repeated voice name in the settings keeps its last shortcut, as in the IsPro setter.
                SavedShortcuts[parts[0]] = shortcut;
            }
            // "nofx" always comes first in the favourites, ahead of the settings entries.
            voicesFavouriteAvailable.Insert(0, "nofx");

            // Devices are listed before presets, so both lists are ready for Init.
            EnumerateDevices();
            EnumerateVoicesAvailable();
        }

        //Initialization with default devices
        public Voicemod.StreamInfo Init() {
            // Starts on the system default devices. An error code of zero or more counts as
            // success below.
            streamInfo = Voicemod.StartStreamDefault();
            LogWriter.LogWrite("Init result with default devices: " + streamInfo.error.ToString());

            // Names are looked up only on success, in the lists last enumerated: enumerating again
            // would stop the stream just started. An unknown id finds no name.
            if (streamInfo.error >= 0) {
                _selectedCaptureID = streamInfo.idInputDevice;
                _selectedCaptureName = capture.Find(X => X.id == SelectedCaptureId).deviceName;

                _selectedRenderID = streamInfo.idOutputDevice;
                _selectedRenderName = render.Find(X => X.id == SelectedRenderId).deviceName;

            }

            return streamInfo;
        }

        //Initialization with arguments device names
        public Voicemod.StreamInfo Init(string captureName, string renderName) {

            // Each lookup goes through an enumerating property, which stops any running stream
            // before StartStream below.
            int captureID = CaptureDevices.Find(X => X.deviceName == captureName).id; ;
            int renderID = RenderDevices.Find(X => X.deviceName == renderName).id;

            _selectedCaptureID = captureID;
            _selectedRenderID = renderID;

            // The IDs stored above are kept even if the start fails, so the selected fields show
            // what was requested.
            streamInfo = Voicemod.StartStream(_selectedCaptureID, _selectedRenderID);

            // When the engine reports no device names, the requested names are kept, so callers
            // still see which devices were asked for.
            if (streamInfo.inputDeviceName == "")
                streamInfo.inputDeviceName = captureName;
            if (streamInfo.outputDeviceName == "")
                streamInfo.outputDeviceName = renderName;

            LogWriter.LogWrite("Init result: " + streamInfo.error.ToString());

            return streamInfo;
        }

        internal void Dispose() {
            // The stream is stopped before the engine is destroyed.
            Stop();
            Voicemod.DestroyEngine();
        }

        /// <summary>
        /// Every not-headphones token is checked on each pass before the headphones token. The
        /// result is therefore false only when the name contains some not-headphones token, and
        /// true otherwise.
        /// </summary>
        public bool CheckDeviceName(string name) {

            string[] recDevices = Resources.headphones.Split(',');
            string[] NotReconizedDevices = Resources.notheadphones.Split(',');

            foreach (string rec in recDevices) {
                foreach (string notRec in NotReconizedDevices) {
                    if (name.Contains(notRec)) {
                        return false;
                    }
                }
                if (name.Contains(rec)) {
                    return true;
                }
            }
            return true;
        }

        //Low level voice pass through to SDK
        private Voicemod.VmErrorCode LoadVoice(int voice) {
            // The index is a position in engineVoices, the same key used in the voice sets. It is
            // valid only against the preset list last read by EnumerateVoicesAvailable.
            if (voice != -1) {
                string voiceName = engineVoices[voice];
                // Background sounds are set before the load, and ReadVoiceParams runs after it.
                // That method reads the file for VoiceNameSelected, so callers must set the name
                // before loading.
                Voicemod.SetBackgroundSoundsEnabled(_backgroundenabled);
                Voicemod.VmErrorCode err = Voicemod.LoadVoice(voiceName);
                ReadVoiceParams();
                return err;
            }
            else {
                // Index -1 loads an empty voice name with background sounds off, but only while
                // the stream runs. Otherwise nothing is sent and VMERR_UNKNOWN is returned.
                if (Voicemod.IsRunning()) {
                    Voicemod.SetBackgroundSoundsEnabled(false);
                    return Voicemod.LoadVoice("");
                }
                else {
                    return Voicemod.VmErrorCode.VMERR_UNKNOWN;
                }
            }
        }

        //Get vobice from dynamic list
        private string VoiceName(int voice) {

            if (voice != -1) {
                return engineVoices[voice];
            }
            else {
                return "nofx";
            }
        }

        //Get all the devices 
        public void EnumerateDevices() {
            // Because of this stop, every device listing ends a running stream, and that includes
            // each read of RenderDevices and CaptureDevices.
            if (Voicemod.IsRunning()) {
                Voicemod.StopStream();
            }

            bool VOutput = false;
            bool VInput = false;

            //filtering virtual device
            render = Voicemod.GetOutputDevicesList();
            // Any device whose name contains "Alrenia Audio Driver" is kept aside as the virtual
            // device and removed from the lists shown. Only the first match is kept.
            if (render.Exists(x => x.deviceName.Contains("Alrenia Audio Driver"))) {
                VOutput = true;
                VACOutput = render.Find(x => x.deviceName.Contains("Alrenia Audio Driver"));
                render.RemoveAll(x => x.deviceName.Contains("Alrenia Audio Driver"));
            }

            capture = Voicemod.GetInputDevicesList();
            if (capture.Exists(x => x.deviceName.Contains("Alrenia Audio Driver"))) {
                VInput = true;
                VACInput = capture.Find(x => x.deviceName.Contains("Alrenia Audio Driver"));
                capture.RemoveAll(x => x.deviceName.Contains("Alrenia Audio Driver"));

            }

            // True only if the virtual driver appeared among both the outputs and the inputs.
            _HasVAC = (VOutput & VInput);

        }

        public Voicemod.VmErrorCode Stop() {
            // With no stream running, nothing is stopped and VMERR_UNKNOWN is returned. That code
            // therefore doesn't by itself mean a stop failed.
            if (Voicemod.IsRunning()) {
                return Voicemod.StopStream();
            }
            else {
                return Voicemod.VmErrorCode.VMERR_UNKNOWN;
            }
        }


        /// <summary>
        /// Refreshed by EnumerateDevices with the virtual driver entries removed; they hold
        /// whatever the last enumeration found.
        /// </summary>
        public List<Voicemod.InputDeviceInfo> capture;
        public List<Voicemod.OutputDeviceInfo> render;

        //get all the voice comparing with free/favorite list
        public void EnumerateVoicesAvailable() {
            // Both sets are cleared and refilled, and their keys are positions in the new preset
            // list. Stored indexes such as _voiceSelected now point into this list.
            _voicesSet1.Clear();
            _voicesSet2.Clear();
            engineVoices = Voicemod.GetPresetsList();
            // Counts every preset, including those placed in neither set, so that each key matches
            // its engineVoices index.
            int iterator = 0;

            foreach (string voice in engineVoices) {
                // _isPro starts false and is changed only through the IsPro setter.
                if (_isPro) { //set collection if its Pro
                    {
                        // In pro mode a voice lands in at most one set: a favourite goes to the
                        // first set, and otherwise any pro or free voice goes to the second.
                        if (voicesFavouriteAvailable.Contains(voice)) {

                            _voicesSet1.Add(iterator, voice);
                            numVoices++;
                        }
                        else if (voicesProAvailable.Contains(voice) | voicesFreeAvailable.Contains(voice)) {
                            _voicesSet2.Add(iterator, voice);
                            numVoices++;

                        }

                    }

                }
                else { //set collection if its Free version
                    // In free mode the two checks are independent. A voice in both lists, such as
                    // "party-time" at position 4, is added to both sets under key 4 and counted
                    // twice.
                    if (voicesFreeAvailable.Contains(voice)) {
                        _voicesSet1.Add(iterator, voice);
                        numVoices++;
                    }
                    if (voicesProAvailable.Contains(voice)) {
                        _voicesSet2.Add(iterator, voice);

                        numVoices++;
                    }

                }
                iterator++;
            }
        }

        public void StartRecording() { Voicemod.StartRecording(); }

        public void StopAndSaveRecording() {
            // Recording stops before the dialog opens, so the saved file holds only what was
            // captured up to this point.
            Voicemod.StopRecording();

            string mydocpath = Environment.GetFolderPath(Environment.SpecialFolder.Personal).ToString() + "\\VoicemodRecordings";

            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.Filter = "Wav Files Only (*.wav)|*.wav";
            saveFileDialog.DefaultExt = ".wav";
            saveFileDialog.AddExtension = true;
            // The fields are joined without zero padding, so a minute of 5 appears as "5", not
            // "05".
            saveFileDialog.FileName = DateTime.Now.Year + "-" + DateTime.Now.Month + "-" + DateTime.Now.Day + "_" + DateTime.Now.Hour + "-" + DateTime.Now.Minute + "-" + DateTime.Now.Second + ".wav";
            saveFileDialog.InitialDirectory = mydocpath;
            saveFileDialog.Title = "Save Recording";

            // A cancelled dialog saves nothing; an accepted one always holds a file name.
            if (saveFileDialog.ShowDialog() == DialogResult.OK) {
                mydocpath = Path.GetFullPath(saveFileDialog.FileName);
                // The full path is passed, so the engine gets an absolute location.
                Voicemod.SaveRecording(mydocpath);
            }
            saveFileDialog.Dispose();

            // The recording buffer is cleared, saved or not.
            Voicemod.ClearRecording();
        }

        public bool IsRecording() {
            return Voicemod.IsRecording();
        }

        private void SetDevices() {
            // Each property is given its own current value so that its setter pushes the state to
            // the engine again. The order is feedback, background, effects (which loads the voice
            // or the empty one), and finally the voice itself, which loads it a second time.
            FeedbackEnabled = _feedbackenabled;
            BackgroundEnabled = _backgroundenabled;
            FxEnabled = _fxenabled;
            VoiceSelected = _voiceSelected;
        }

        /// <summary>
        /// Each exception type here logs when it is constructed. The overloads that take a tracker
        /// also report the exception under a fixed key when the tracker is not null.
        /// </summary>
        public class EngineFailedException : Exception {
            public EngineFailedException() : base("Voicemod encountered a problem: Engine Failed") {
                LogWriter.LogWrite("The Audio Engine failed");
            }

            public EngineFailedException(TelriRia analytics) : base("Voicemod encountered a problem: Engine Failed") {
                LogWriter.LogWrite("The Audio Engine failed");
                if (analytics != null)
                    analytics.SetException("Exception.EngineFailed", this);
            }

        }

        public class ClientKeyException : Exception {
            public ClientKeyException() : base("There has been a problem with the client key") {
                LogWriter.LogWrite("Wrong Client Key Entered");

            }

            public ClientKeyException(TelriRia analytics) : base("There was a problem with the client key") {
                LogWriter.LogWrite("Wrong Client Key Entered");
                if (analytics != null)
                    analytics.SetException("Exception.WrongClientKey", this);
            }

        }

        public class WrongDeviceException : Exception {
            public WrongDeviceException() {

            }

            public WrongDeviceException(string device) : base("A Wrong device have been chosen") {
                LogWriter.LogWrite("The chosen device failed");
            }

            public WrongDeviceException(string device, TelriRia analytics) : base("A Wrong device have been chosen") {
                LogWriter.LogWrite("The chosen device " + device + " failed");
                if (analytics != null)
                    analytics.SetException("Exception.WrongDevice", this);
            }
        }

        public class UnknownVoiceException : Exception {
            public UnknownVoiceException(string voice) : base("The voice loaded is unknown") {
                LogWriter.LogWrite("This Voice is Unknown " + voice);
            }

            public UnknownVoiceException(string voice, TelriRia analytics) : base("A Wrong device have been chosen") {
                LogWriter.LogWrite("The Voice " + voice + " is Unknown");
                if (analytics != null)
                    analytics.SetException("Exception.UnknownVoice", this);
            }
        }

        /// <summary>
        /// Stores the tracker that BackgroundEnabled reports to; until this is called, nothing is
        /// reported there.
        /// </summary>
        public void TrackExceptions(TelriRia analytics) {
            _analytics = analytics;
        }

        private TelriRia _analytics;

        #region Properties
        private bool _fxenabled;
        private bool _feedbackenabled;
        private bool _backgroundenabled;
        private bool _isPro = false;

        /// <summary>
        /// Keys are positions in the engine's preset list and values are the preset names;
        /// VoiceSelected takes such a key.
        /// </summary>
        private Dictionary<int, string> _voicesSet1;
        private Dictionary<int, string> _voicesSet2;

        public bool IsPro {
            get {
                return _isPro;
            }
            set {
                // The flag is set first because EnumerateVoicesAvailable, called at the end, reads
                // the field. Favourites and shortcuts are emptied and rebuilt from the matching
                // settings list, with each repeated name added once; unlike in the constructor,
                // "nofx" is not reinserted.
                _isPro = value;
                voicesFavouriteAvailable.Clear();
                SavedShortcuts.Clear();
                StringCollection collection = new StringCollection();
                if (_isPro) {
                    collection = Settings.Default.FavouriteVoices;
                }
                else {
                    collection = Settings.Default.FreeVoices;
                }

                foreach (string voice in collection) {
                    String[] parts = voice.Split('#');
                    if (voicesFavouriteAvailable.Find(x => x == parts[0]) == null) {
                        voicesFavouriteAvailable.Add(parts[0]);
                    }
                    String shortcut = "";
                    for (int i = 1; i < parts.Length; i++) {
                        if (i == parts.Length - 1) {
                            shortcut = shortcut + parts[i];
                        }
                        else {
                            shortcut = shortcut + parts[i] + '#';
                        }
                    }
                    SavedShortcuts[parts[0]] = shortcut;
                }
                // The sets are rebuilt from the _isPro field just assigned.
                EnumerateVoicesAvailable();
            }
        }

        public bool FxEnabled {
            get {
                return _fxenabled;
            }
            set {
                // Turning effects off loads the empty voice. Turning them on reloads the selected
                // index, which is itself the empty voice when nothing is selected.
                _fxenabled = value;
                if (!value)
                    LoadVoice(-1);
                else
                    LoadVoice(_voiceSelected);
                // Reapplied because loading the empty voice turns background sounds off in the
                // engine without changing _backgroundenabled.
                Voicemod.SetBackgroundSoundsEnabled(_backgroundenabled);
            }
        }
        public bool BackgroundEnabled {
            get {
                return _backgroundenabled;
            }
            set {
                _backgroundenabled = value;
                Voicemod.SetBackgroundSoundsEnabled(value) ;
                // The change is reported only while a voice is selected and a tracker has been
                // given to TrackExceptions.
                if (_voiceSelected != -1 && _analytics != null)
                    _analytics.IsBackground(value);
            }
        }
        public bool FeedbackEnabled {
            get {
                return _feedbackenabled;
            }
            set {
                _feedbackenabled = value;
                Voicemod.EnabledFeedback(value) ;
            }
        }
        public Dictionary<int, string> VoicesSet1 {
            get {
                return _voicesSet1;
            }
        }
        public Dictionary<int, string> VoicesSet2 {
            get {
                return _voicesSet2;
            }
        }

        public List<Voicemod.OutputDeviceInfo> RenderDevices {
            get {
                EnumerateDevices();
                return render;
            }
        }
        public List<Voicemod.InputDeviceInfo> CaptureDevices {
            get {
                EnumerateDevices();
                return capture;
            }
        }


        private int _voiceSelected = -1;
        public int VoiceSelected {
            get {
                return _voiceSelected;
            }
            set {
                // A non-negative key is looked up in both sets. When a key is in both, the second
                // set's name wins; a key in neither leaves VoiceNameSelected unchanged.
                if (value >= 0) {
                    _voiceSelected = value;

                    foreach (KeyValuePair<int, string> entry in VoicesSet1) {
                        if (entry.Key == _voiceSelected) {
                            VoiceNameSelected = entry.Value;
                        }
                    }

                    foreach (KeyValuePair<int, string> entry in VoicesSet2) {
                        if (entry.Key == _voiceSelected) {
                            VoiceNameSelected = entry.Value;
                        }
                    }
                }
                else {
                    VoiceNameSelected = "";
                    _voiceSelected = value;
                }

                // The name is updated before loading because LoadVoice reads the parameter file
                // for VoiceNameSelected. With effects off or a negative value, the empty voice is
                // loaded instead.
                if (_fxenabled && value >= 0) {
                    LoadVoice(value);
                    Voicemod.SetBackgroundSoundsEnabled(_backgroundenabled);
                }
                else {
                    LoadVoice(-1);
                }
            }
        }

        public string VoiceNameSelected { get; set; }

        /// <summary>
        /// -1 means no device has been chosen yet; Init fills these.
        /// </summary>
        private int _selectedRenderID = -1;
        private int _selectedCaptureID = -1;

        private string _selectedRenderName = "";
        private string _selectedCaptureName = "";


        public int SelectedCaptureId {
            get {
                return _selectedCaptureID;
            }

            set {
                // Only the ID and name are stored; no stream is started here. The name lookup goes
                // through CaptureDevices, which enumerates and so stops a running stream.
                _selectedCaptureID = value;
                SetDevices();
                _selectedCaptureName = CaptureDevices.Find(X => X.id == _selectedCaptureID).deviceName;
                Voicemod.SetBackgroundSoundsEnabled(_backgroundenabled);
            }
        }

        public int SelectedRenderId {
            get {
                return _selectedRenderID;
            }

            set {
                _selectedRenderID = value;
                // Here the lookup runs before SetDevices, so the enumeration that stops a running
                // stream comes before the state is pushed.
                _selectedRenderName = RenderDevices.Find(X => X.id == SelectedRenderId).deviceName;
                SetDevices();
                Voicemod.SetBackgroundSoundsEnabled(_backgroundenabled);
            }
        }

        public string SelectedCaptureName {
            get {
                return _selectedCaptureName;
            }

            set {
                _selectedCaptureName = value;
                // The ID comes from a fresh enumeration, matched by exact device name.
                _selectedCaptureID = CaptureDevices.Find(X => X.deviceName == value).id;
                SetDevices();
                Voicemod.SetBackgroundSoundsEnabled(_backgroundenabled);
                Voicemod.EnabledFeedback(_feedbackenabled);
                // LoadVoice is called directly and skips the effects check. The FxEnabled
                // assignment that follows decides what stays loaded: with effects off, it replaces
                // this voice with the empty one.
                LoadVoice(VoiceSelected);
                FxEnabled = _fxenabled;
            }
        }

        public string SelectedRenderName {
            get {
                return _selectedRenderName;
            }
            set {
                _selectedRenderName = value;
                // The same steps as SelectedCaptureName, applied to the output side.
                _selectedRenderID = RenderDevices.Find(X => X.deviceName == value).id;
                SetDevices();
                Voicemod.SetBackgroundSoundsEnabled(_backgroundenabled);
                Voicemod.EnabledFeedback(_feedbackenabled);
                LoadVoice(VoiceSelected);
                FxEnabled = _fxenabled;
            }
        }

        #endregion

        #region Improvements
        //To delete voice params
        public  void DeleteVoiceParams() {
            // The file sits under the local application data folder and is named after
            // VoiceNameSelected, so the selected name decides which voice's settings are removed.
            if (File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData).ToString() + "\\Voicemod\\VoiceParams\\" + this.VoiceNameSelected + ".json")) {
                File.Delete(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData).ToString() + "\\Voicemod\\VoiceParams\\" + VoiceNameSelected + ".json");
            }
            // Parameters fall back to the engine's defaults whether or not a file existed.
            ResetVoiceParams();
        }
        //Reset values
        private void ResetVoiceParams() {
            List<VoiceParameter> resultvoices = new List<VoiceParameter>();


            JObject nestedObj = new JObject();
            try {
                // A parse failure is written to the console and leaves an empty object, so
                // VoiceParameters becomes an empty list.
                nestedObj = JObject.Parse(Voicemod.GetPublicParameters());
            }
            catch (Exception ex) {
                Console.WriteLine(ex);
            }

            foreach (JProperty property in nestedObj.Properties()) {
                VoiceParameter voiceP = new VoiceParameter();
                voiceP.Name = property.Name;
                // Entries are read by position, not by key: the values of the first five children
                // give the default, maximum, minimum, controller type and switch group.
                voiceP.Default = property.Value.First.First.ToObject<float>();
                voiceP.MaxValue = property.Value.ElementAt(1).First.ToObject<float>();
                voiceP.MinValue = property.Value.ElementAt(2).First.ToObject<float>();
                voiceP.TypeController = (float)property.Value.ElementAt(3).First;
                voiceP.SwitchGroup = (float)property.Value.ElementAt(4).First;
                voiceP.Value = (float)property.Value.Last.First;
                // The value just read from the last child is replaced by the default, so a reset
                // always starts at the defaults.
                voiceP.Value = voiceP.Default;
                resultvoices.Add(voiceP);

            }
            VoiceParameters = resultvoices;
        }


        /// <summary>
        /// Reads the same way as ResetVoiceParams but returns the list instead of storing it, so
        /// VoiceParameters is left untouched. ReadVoiceParams uses the result as its comparison
        /// baseline.
        /// </summary>
        private List<VoiceParameter> getDefaultParams() {
            List<VoiceParameter> resultvoices = new List<VoiceParameter>();


            JObject nestedObj = new JObject();
            try {
                nestedObj = JObject.Parse(Voicemod.GetPublicParameters());
            }
            catch (Exception ex) {
                Console.WriteLine(ex);
            }

            foreach (JProperty property in nestedObj.Properties()) {
                VoiceParameter voiceP = new VoiceParameter();
                voiceP.Name = property.Name;
                voiceP.Default = property.Value.First.First.ToObject<float>();
                voiceP.MaxValue = property.Value.ElementAt(1).First.ToObject<float>();
                voiceP.MinValue = property.Value.ElementAt(2).First.ToObject<float>();
                voiceP.TypeController = (float)property.Value.ElementAt(3).First;
                voiceP.SwitchGroup = (float)property.Value.ElementAt(4).First;
                voiceP.Value = voiceP.Default;
                resultvoices.Add(voiceP);

            }
            return resultvoices;
        }

        //Voice Params Advanced load files
        public void ReadVoiceParams() {
            List<VoiceParameter> resultvoices = new List<VoiceParameter>();
            // The defaults are fetched first so that each stored entry can be checked against the
            // engine's current values.
            List<VoiceParameter> newDefaultParams = getDefaultParams();
            string json = "";

            JObject nestedObj = new JObject();
            bool voiceParamsChanged = false;

            try {
                if (File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData).ToString() + "\\Voicemod\\VoiceParams\\" + this.VoiceNameSelected + ".json")) {
                    using (StreamReader inputFile = File.OpenText(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData).ToString() + "\\Voicemod\\VoiceParams\\" + VoiceNameSelected + ".json")) {
                        json = inputFile.ReadToEnd();
                    }

                    // The file uses the same positional layout, but here the last child's value is
                    // kept as the saved setting. If the file lists more entries than the engine,
                    // indexing past newDefaultParams throws, and the catch below falls back to the
                    // defaults.
                    nestedObj = JObject.Parse(json);
                    int iteration = 0;
                    foreach (JProperty property in nestedObj.Properties()) {
                        VoiceParameter voiceP = new VoiceParameter();
                        voiceP.Name = property.Name;
                        voiceP.Default = property.Value.First.First.ToObject<float>();
                        voiceP.MaxValue = property.Value.ElementAt(1).First.ToObject<float>();
                        voiceP.MinValue = property.Value.ElementAt(2).First.ToObject<float>();
                        voiceP.TypeController = (float)property.Value.ElementAt(3).First;
                        voiceP.SwitchGroup = (float)property.Value.ElementAt(4).First;
                        voiceP.Value = (float)property.Value.Last.First;
                        resultvoices.Add(voiceP);
                        // Any stored parameter that differs from the engine's current defaults is
                        // reported. The comparison pairs entries by position, so the file must
                        // list parameters in the same order as the engine.
                        voiceParamsChanged |= ((voiceP.Default != newDefaultParams[iteration].Default) ||
                                             (voiceP.MaxValue != newDefaultParams[iteration].MaxValue) ||
                                             (voiceP.MinValue != newDefaultParams[iteration].MinValue) ||
                                             (voiceP.TypeController != newDefaultParams[iteration].TypeController) ||
                                             (voiceP.SwitchGroup != newDefaultParams[iteration].SwitchGroup));
                        iteration++;
                    }
                    VoiceParameters = resultvoices;
                }
                else {
                  ResetVoiceParams();
                }
                // A changed layout discards the file, resets to the defaults and shows
                // ParamChangedAlert modally. The file values stored just above are replaced in the
                // process.
                if (voiceParamsChanged) {
                    DeleteVoiceParams();
                    ParamChangedAlert a = new ParamChangedAlert();
                    a.ShowDialog();
                }
               

            }
            catch (Exception ex) {

                Console.WriteLine(ex);
                // A file that can't be read leaves this voice at the engine's defaults.
                ResetVoiceParams();
            }

        }

        /// <summary>
        /// Returns false when the chosen virtual side is the system default device, and true
        /// otherwise. Passing true checks the input side; the default checks the output side.
        /// </summary>
        public bool CheckVirtual(bool input = false) {
            bool returnVAC = true;
            if (input) {
                if (VACInput.defaultDevice) {
                    returnVAC = false;
                }
            }
            else if (VACOutput.defaultDevice) {
                returnVAC = false;
            }
            return returnVAC;
        }
        #endregion
    }
}
