/*
 * Runs a WebSocket server on the loopback address, at path /vmsd, that exchanges JSON envelopes
 * with a client and routes each incoming action to a single delegate. SetDelegate creates and
 * starts the one shared instance, which first tries a fixed list of ports and then a random one.
 * Incoming messages are parsed and dispatched on the delegate's Dispatcher, and only some actions
 * send a reply to the socket that asked. SendRequest pushes unsolicited messages to every open
 * socket, which is tracked in a locked list kept up to date by the open, close and error
 * callbacks.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Threading;

namespace StreamDeckServerAPI
{
    public class SocketsServerPortInfo
    {
        public const int RANDOM_PORT = 0;

        /// <summary>
        /// Tried in this order by Start; the first port where the server starts without throwing is
        /// kept, so clients can probe a short known list.
        /// </summary>
        internal static readonly int[] DEFAULT_PORTS = new int[] { 59129, 39273, 42152, 43782, 46667, 35679, 37170, 38501, 33952, 30546 };

        /// <summary>
        /// Returns -1 when SetDelegate has not yet created the instance or the instance is not the
        /// Fleck server.
        /// </summary>
        public static int CurrentPort()
        {
            SocketsServerFleck instance = SocketsServerBase.Instance() as SocketsServerFleck;
            if (instance != null)
                return instance.server.Port;
            else
                return -1;
        }
    }

    internal class SocketsServerFleck : SocketsServerBase
    {
        /// <summary>
        /// Guards openShockets, which is changed from Fleck's connection callbacks and read by
        /// SendRequest on the caller's thread.
        /// </summary>
        object openShocketsLock = new object();
        List<Fleck.IWebSocketConnection> openShockets = new List<Fleck.IWebSocketConnection>();


        internal Fleck.WebSocketServer server;

        /// <summary>
        /// Broadcasts to every open socket, holding the lock during the sends so that sockets
        /// cannot be added or removed partway through. The envelope carries actionID "-1" and an
        /// empty context, which sets it apart from replies that echo the client's values.
        /// </summary>
        public override void SendRequest(string actionType, JObject responseJObject)
        {
            lock (openShocketsLock)
            {
                foreach (Fleck.IWebSocketConnection socket in openShockets)
                {
                    string jsonString = BuildRequestJSonString(actionType, responseJObject);
                    socket.Send(jsonString);
                }
            }
        }

        protected override void Start()
        {
            // Built once and handed to both start attempts, so every connection gets the same four
            // handlers whichever port was bound.
            Action<Fleck.IWebSocketConnection> configSocket = (socket) =>
            {
                socket.OnOpen = () =>
                {
                    streamDeckDelegate.Log($"OnOpen socket = {socket}");
                    // The check runs before the socket is added, so a rejected connection never
                    // receives broadcasts.
                    if (socket.ConnectionInfo.Origin.IsWebPageOrigin())
                    {
                        socket.Close();
                        return;
                    }

                    lock (openShocketsLock)
                        openShockets.Add(socket);
                };
                socket.OnClose = () =>
                {
                    streamDeckDelegate.Log($"OnClose socket = {socket}");

                    lock (openShocketsLock)
                        openShockets.Remove(socket);
                };
                socket.OnMessage = (message) =>
                {
                    // Invoke is synchronous, so the delegate's handlers run on its Dispatcher
                    // thread while this callback waits. The reply goes only to the sending socket,
                    // and a null result sends nothing. With no delegate set, the message is
                    // dropped.
                    streamDeckDelegate?.GetDelegateDispatcher().Invoke(() =>
                        {
                            string outReceivedString = ProcessRecivedJSON(message);
                            if (outReceivedString != null)
                                socket.Send(outReceivedString);
                        });
                };
                socket.OnError = (exception) =>
                {
                    // Only a connection reset removes the socket here. Other errors keep it in the
                    // list, and they only break into an attached debugger.
                    if (exception.InnerException != null && exception.InnerException is System.Net.Sockets.SocketException && ((System.Net.Sockets.SocketException)exception.InnerException).SocketErrorCode == System.Net.Sockets.SocketError.ConnectionReset)
                    {
                        lock (openShocketsLock)
                            openShockets.Remove(socket);
                    }
                    else if (System.Diagnostics.Debugger.IsAttached)
                        System.Diagnostics.Debugger.Break();
                };
            };

            // On success the break after the try ends the loop. On failure the partly built server
            // is disposed and nulled, so the random-port attempt below runs only if every default
            // port failed.
            foreach (int port  in SocketsServerPortInfo.DEFAULT_PORTS)
            {
                try
                {
                    server = new Fleck.WebSocketServer("ws://127.0.0.1:" + port + "/vmsd");
                    server.Start(configSocket);
 
                    streamDeckDelegate.Log("Socket port = " + server.Port);
                }
                catch (Exception ex)
                {
                    server?.Dispose();
                    server = null;
                    streamDeckDelegate.Log("ERROR Initializing Socket server DEFAULT PORT" + ex.GetType().Name + " " + ex.Message);
                    continue;
                }
                break;
            }
            if (server == null)
            {
                try
                {
                    // Port RANDOM_PORT (0) leaves the choice of a free port to the operating
                    // system.
                    server = new Fleck.WebSocketServer("ws://127.0.0.1:" + SocketsServerPortInfo.RANDOM_PORT + "/vmsd");
                    server.Start(configSocket);

                    streamDeckDelegate.Log("Socket port = " + server.Port);
                }
                catch (Exception ex)
                {
                    streamDeckDelegate.Log("ERROR Initializing Socket server RANDOM PORT" + ex.GetType().Name + " " + ex.Message);
                }
            }
        }
    }


    public abstract class SocketsServerBase
    {
        protected static readonly object initLock = new object();
        internal SocketsDelegateInterface streamDeckDelegate;
        protected static SocketsServerBase instance = null;

        public abstract void SendRequest(string actionType, JObject responseJObject);

        protected abstract void Start();

        /// <summary>
        /// Only the first call creates and starts the server with its delegate. Later calls,
        /// including any delegate they pass, are ignored. The lock stops two racing first calls
        /// from starting two servers.
        /// </summary>
        public static void SetDelegate(SocketsDelegateInterface sdsd)
        {
            lock (initLock)
            {
                if (instance == null)
                {
                    instance = new SocketsServerFleck();
                    instance.streamDeckDelegate = sdsd;
                    instance.Start();
                }
            }
        }

        /// <summary>
        /// Null until SetDelegate has run.
        /// </summary>
        public static SocketsServerBase Instance()
        {
            return instance;
        }

        /// <summary>
        /// Produces the same envelope shape that ProcessRecivedJSON returns: actionType, appVersion
        /// (the entry assembly's version), actionID, actionObject and context.
        /// </summary>
        protected string BuildRequestJSonString(string actionType, JObject responseJObject)
        {
            JObject jo = new JObject
            {
                ["actionType"] = actionType,
            };

            AssemblyName name = Assembly.GetEntryAssembly().GetName();
            jo["appVersion"] = name.Version.ToString();

            jo["actionID"] = "-1";
            jo["actionObject"] = responseJObject;
            jo["context"] = "";

            return jo.ToString();
        }

        /// <summary>
        /// Parses one client message, dispatches it by actionType and returns the reply JSON, or
        /// null when the action yields nothing. For example,
        /// {"actionType":"getVoices","pluginVersion":"1.2","actionID":5,"context":"abc","actionObject":{}}
        /// calls getVoices, and if that returns an object, the reply carries actionType
        /// "getVoices", actionID 5 and context "abc".
        /// </summary>
        protected string ProcessRecivedJSON(string receivedString)
        {
            JObject jObjectIn = JObject.Parse(receivedString);
            JValue actionTypeJValue = (JValue)jObjectIn["actionType"];
            // A missing actionType becomes "<NULL>", which matches no case and reaches default.
            if (actionTypeJValue == null)
                actionTypeJValue = new JValue("<NULL>");

            // pluginVersion, actionID and context must be present. If one is missing, the cast
            // gives null and the following call throws, so the message is not processed.
            Version pluginVersion = new Version(((JValue)jObjectIn["pluginVersion"]).ToString());

            int actionID = ((JValue)jObjectIn["actionID"]).ToObject<int>();

            string stringContext = ((JValue)jObjectIn["context"]).ToString();

            JToken actonObjectJToken = null;
            jObjectIn.TryGetValue("actionObject", out actonObjectJToken);

            // Special Case, returned an empty object
            if (actonObjectJToken is JValue)
                actonObjectJToken = new JObject();

            // If actionObject is absent, TryGetValue leaves the token null, so handlers receive a
            // null actionObject.
            JObject actionObject = (JObject)actonObjectJToken;

            JObject jObjectOut = null;

            // Only registerPlugin, getVoices, getMemes and getBitmap assign jObjectOut. Every
            // other action is applied with no reply.
            switch (actionTypeJValue.ToString())
            {
                case "registerPlugin":
                    // This is the only handler that receives the client's pluginVersion.
                    jObjectOut = streamDeckDelegate.registerPlugin(actionObject, pluginVersion);
                    break;
                case "getVoices":
                    jObjectOut = streamDeckDelegate.getVoices(actionObject);
                    break;
                case "getMemes":
                    jObjectOut = streamDeckDelegate.getMemes(actionObject);
                    break;
                case "playMeme":
                    streamDeckDelegate.playMeme(actionObject);
                    break;
                case "selectVoice":
                    streamDeckDelegate.selectVoice(actionObject);
                    break;
                case "getBitmap":
                    jObjectOut = streamDeckDelegate.getBitmap(actionObject);
                    break;
                case "hearMyVoice_OnOff":
                    streamDeckDelegate.hearMyVoice_OnOff_Receiver(actionObject);
                    break;
                case "voiceChanger_OnOff":  /* + pushToTalk */
                    streamDeckDelegate.voiceChanger_OnOff_And_PushToTalk_Receiver(actionObject);
                    break;
                case "background_OnOff":
                    streamDeckDelegate.background_OnOff_Receiver(actionObject);
                    break;
                case "volume_UpDown":
                    streamDeckDelegate.volume_UpDown_Receiver(actionObject);
                    break;
                case "mute_OnOff":
                    streamDeckDelegate.mute_OnOff_Receiver(actionObject);
                    break;
                case "selectRandomVoice":
                    streamDeckDelegate.selectRandomVoice(actionObject);
                    break;
                case "beepSound_OnOff":
                    streamDeckDelegate.beepSound(actionObject);
                    break;
                case "showPrices":
                    streamDeckDelegate.showSDPricesFromClient(actionObject);
                    break;
                case "stopAllMemeSounds":
                    streamDeckDelegate.stopAllMemeSounds(actionObject);
                    break;
                default:
                    // An unknown action is otherwise ignored and gets no reply.
                    if (System.Diagnostics.Debugger.IsAttached)
                        System.Diagnostics.Debugger.Break();
                    break;
            }

            // Echoing actionID and context lets the client match the reply to its request.
            if (jObjectOut != null)
            {
                JObject jo = new JObject
                {
                    ["actionType"] = actionTypeJValue.ToString(),
                };

                AssemblyName name = Assembly.GetEntryAssembly().GetName();
                jo["appVersion"] = name.Version.ToString();

                jo["actionID"] = actionID;
                jo["actionObject"] = jObjectOut;
                jo["context"] = stringContext;

                return jo.ToString();
            }
            return null;
        }
     }

    /// <summary>
    /// Implemented by the host application. The server uses GetDelegateDispatcher for threading and
    /// Log for diagnostics, and ProcessRecivedJSON calls the actionType handlers with the parsed
    /// actionObject.
    /// </summary>
    public interface SocketsDelegateInterface
    {
        // Session
        JObject registerPlugin(JObject actionJObject, Version pluginVersion);
        /// <summary>
        /// Every incoming message is run through this Dispatcher, so it must be able to process
        /// Invoke calls or message handling blocks.
        /// </summary>
        Dispatcher GetDelegateDispatcher();
        void Log(string message);
        
        // Get
        JObject getVoices(JObject actionObject);
        void Sockets_SendGetVoicesFromServer();
        JObject getMemes(JObject actionObject);
        void getMemesFromServer();

        // Actions
        void playMeme(JObject actionObject);
        void selectVoice(JObject actionObject);
        void voiceChangedEvent(string voice);
        JObject getBitmap(JObject actionJObject);
        void Sockets_SendBitmapFromServer(string voiceid);

        void volume_UpDown_Receiver(JObject actionJObject);
        void ChangeVolumeFromServer();

        void background_OnOff_Receiver(JObject actionJObject);
        void toggleBackground(int state);
        
        void hearMyVoice_OnOff_Receiver(JObject actionJObject);
        void toggleHearMyVoice(bool isOn);

        void voiceChanger_OnOff_And_PushToTalk_Receiver(JObject actionJObject);
        void toggleVoiceChanger(bool isOn);
        
        void mute_OnOff_Receiver(JObject actionJObject);
        void toggleMute_OnOff_FromServerResponse(bool isOn);

        void selectRandomVoice(JObject actionJObject);
        void randomVoiceSelected(string voiceID);
        
        void beepSound(JObject actionJObject);

        void showSDPricesFromClient(JObject actionJObject);

        void stopAllMemeSounds(JObject actionJObject);

        void updateSDdata_FromServer(string SID, bool DownloadFromSD);
    }
}
