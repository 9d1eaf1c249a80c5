// Plain stand-in for the Alrenia voice engine SDK (AlreniaSDKDotNET), a native audio device engine
// that is not rebuilt here. It keeps just enough state for GarneLor to run: a few fixed devices
// (the virtual "Alrenia Audio Driver" among them, on both sides), a preset list, the loaded voice
// and its parameters, the stream and the recording flags. No audio is processed.
using System.Collections.Generic;
using System.Linq;

namespace AlreniaSDKDotNET
{
    public static class Alrenia
    {
        /// <summary>Success is zero or above; every error is negative.</summary>
        public enum VmErrorCode
        {
            Success = 0,
            VMERR_UNKNOWN = -1,
            VmErrorInputDevice = -2,
            VmErrorOutputDevice = -3,
            VmErrorDriver = -4,
            PaDeviceUnavailable = -5,
            VmErrorInvalidSampleRateInput = -6,
            VmErrorSNLicency = -7,
            PaUnanticipatedHostError = -8,
            PaInvalidDevice = -9,
            PaWasapiDeviceInvalidated = -10
        }

        public struct StreamInfo
        {
            public VmErrorCode error;
            public int paError;
            public int idInputDevice;
            public int idOutputDevice;
            public string inputDeviceName;
            public string outputDeviceName;
            public double inputLatency;
            public double outputLatency;
        }

        public struct SessionStatus
        {
            public VmErrorCode status;
        }

        public struct InputDeviceInfo
        {
            public int id;
            public string deviceName;
            public float sampleRate;
            public bool defaultDevice;
        }

        public struct OutputDeviceInfo
        {
            public int id;
            public string deviceName;
            public bool defaultDevice;
        }

        public delegate void ErrorCallback(ref SessionStatus session);

        private static readonly InputDeviceInfo[] inputs =
        {
            new InputDeviceInfo { id = 0, deviceName = "Microphone (USB Audio Device)", sampleRate = 48000f, defaultDevice = true },
            new InputDeviceInfo { id = 1, deviceName = "Line In (High Definition Audio)", sampleRate = 44100f },
            new InputDeviceInfo { id = 2, deviceName = "Microphone (Alrenia Audio Driver)", sampleRate = 48000f },
        };

        private static readonly OutputDeviceInfo[] outputs =
        {
            new OutputDeviceInfo { id = 10, deviceName = "Speakers (High Definition Audio)", defaultDevice = true },
            new OutputDeviceInfo { id = 11, deviceName = "Headphones (USB Audio Device)" },
            new OutputDeviceInfo { id = 12, deviceName = "Line (Alrenia Audio Driver)" },
        };

        private static readonly List<string> presets = new List<string>
        {
            "nofx", "party-time", "speechifier", "wah-wah", "sword", "vr", "sleepyhead",
            "alien", "baby", "cave", "chipmunk", "robot", "underwater", "zombie", "deep"
        };

        /// <summary>Every voice but nofx has these parameters; a switch has typecontroller 1.</summary>
        private static readonly Parameter[] parameters =
        {
            new Parameter { name = "Pitch", def = 0.5f, max = 1f, min = 0f, type = 0f, group = 0f },
            new Parameter { name = "Reverb", def = 0.2f, max = 1f, min = 0f, type = 0f, group = 0f },
            new Parameter { name = "Background", def = 1f, max = 1f, min = 0f, type = 1f, group = 1f },
        };

        private struct Parameter
        {
            public string name;
            public float def, max, min, type, group;
        }

        private static ErrorCallback errorCallback;
        private static bool running;
        private static bool recording;
        private static string loadedVoice = "";
        private static readonly Dictionary<string, Dictionary<string, float>> values = new Dictionary<string, Dictionary<string, float>>();

        public static VmErrorCode InitEngine(string bundleId, string clientKey, ErrorCallback callback, int mode)
        {
            errorCallback = callback;
            return VmErrorCode.Success;
        }

        public static void DestroyEngine()
        {
            running = false;
            recording = false;
            loadedVoice = "";
            errorCallback = null;
        }

        public static StreamInfo StartStreamDefault()
        {
            return StartStream(inputs.First(d => d.defaultDevice).id, outputs.First(d => d.defaultDevice).id);
        }

        public static StreamInfo StartStream(int inputId, int outputId)
        {
            StreamInfo info = new StreamInfo { idInputDevice = inputId, idOutputDevice = outputId, inputDeviceName = "", outputDeviceName = "" };
            int input = System.Array.FindIndex(inputs, d => d.id == inputId);
            int output = System.Array.FindIndex(outputs, d => d.id == outputId);
            if (input < 0)
                info.error = VmErrorCode.VmErrorInputDevice;
            else if (output < 0)
                info.error = VmErrorCode.VmErrorOutputDevice;
            else
            {
                info.inputDeviceName = inputs[input].deviceName;
                info.outputDeviceName = outputs[output].deviceName;
                info.inputLatency = 0.01;
                info.outputLatency = 0.01;
                running = true;
            }
            return info;
        }

        public static VmErrorCode StopStream()
        {
            running = false;
            return VmErrorCode.Success;
        }

        public static bool IsRunning() { return running; }

        public static List<InputDeviceInfo> GetInputDevicesList() { return inputs.ToList(); }

        public static List<OutputDeviceInfo> GetOutputDevicesList() { return outputs.ToList(); }

        public static List<string> GetPresetsList() { return presets.ToList(); }

        /// <summary>Loads a preset by name; "" unloads the current voice.</summary>
        public static VmErrorCode LoadVoice(string name)
        {
            if (name != "" && !presets.Contains(name))
                return VmErrorCode.VMERR_UNKNOWN;
            loadedVoice = name;
            if (name != "" && name != "nofx" && !values.ContainsKey(name))
                values[name] = parameters.ToDictionary(p => p.name, p => p.def);
            return VmErrorCode.Success;
        }

        public static void SetBackgroundSoundsEnabled(bool enabled) { }

        public static void EnabledFeedback(bool enabled) { }

        public static void StartRecording() { recording = true; }

        public static void StopRecording() { recording = false; }

        /// <summary>The stand-in records no sound, so there is nothing to write.</summary>
        public static void SaveRecording(string path) { }

        public static void ClearRecording() { }

        public static bool IsRecording() { return recording; }

        /// <summary>
        /// The loaded voice's parameters as JSON, each with its fields in this order: default,
        /// maxvalue, minvalue, typecontroller, switchGroup, value. No voice has none.
        /// </summary>
        public static string GetPublicParameters()
        {
            if (loadedVoice == "" || loadedVoice == "nofx")
                return "{}";
            var invariant = System.Globalization.CultureInfo.InvariantCulture;
            return "{" + string.Join(",", parameters.Select(p => string.Format(invariant,
                "\"{0}\": {{\"default\": {1}, \"maxvalue\": {2}, \"minvalue\": {3}, \"typecontroller\": {4}, \"switchGroup\": {5}, \"value\": {6}}}",
                p.name, p.def, p.max, p.min, p.type, p.group, values[loadedVoice][p.name]))) + "}";
        }

        /// <summary>Sets a parameter of the loaded voice; unknown names are ignored.</summary>
        public static void SetValue(string name, float value)
        {
            if (values.ContainsKey(loadedVoice) && values[loadedVoice].ContainsKey(name))
                values[loadedVoice][name] = value;
        }

        public static SessionStatus GetSession()
        {
            return new SessionStatus { status = VmErrorCode.Success };
        }
    }
}
