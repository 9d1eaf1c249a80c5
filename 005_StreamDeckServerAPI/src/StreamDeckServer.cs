/*
 * Runs a local WebSocket server that accepts connections from a Stream Deck plug-in, reads JSON
 * requests, dispatches each by its actionType to a StreamDeckServerDelegate and writes any
 * returned object back as a JSON reply. SetDelegate must be called first: it builds the single
 * instance and starts the listen loop, which hands each accepted socket to its own receive loop.
 * The open sockets are kept in a shared list so SendRequest can push unrequested messages to all
 * of them. Every outgoing frame, reply or push, passes through one semaphore so sends never
 * overlap.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;

namespace StreamDeckServerAPI{
    public class StreamDeckServer{
    
        /// <summary>
        /// Receiver of every dispatched action; it is set in SetDelegate before Start runs, so
        /// ProcessRequest always finds it assigned.
        /// </summary>
        private StreamDeckServerDelegate streamDeckDelegate;

        /// <summary>
        /// Incremented once for each WebSocket that is accepted.
        /// </summary>
        private int count = 0;
        private const int RECEIVE_BUFFER_LENGHT = 1024;    // to read StreamDeck response        
        private const int SEND_BUFFER_LENGHT = 1024;       // to send StreamDeck response

        /// <summary>
        /// Guards openShockets, which ProcessRequest changes from each connection's loop while
        /// SendRequest iterates it.
        /// </summary>
        private object openShocketsLock = new object();
        // A WebSocket takes one SendAsync at a time, so requests and replies wait their turn here.
        private readonly SemaphoreSlim sendLock = new SemaphoreSlim(1);
        /// <summary>
        /// Contexts of accepted sockets; each one is removed when its receive loop ends, normally
        /// or by an exception.
        /// </summary>
        List<WebSocketContext> openShockets = new List<WebSocketContext>();
        static StreamDeckServer instance = null;
        static readonly object initLock = new object();

        private StreamDeckServer(){
        }

        /// <summary>
        /// Only the first call creates the instance, stores the delegate and starts listening;
        /// later calls, with any delegate, change nothing. The lock keeps two concurrent first
        /// calls from starting two listeners on the same prefix.
        /// </summary>
        public static void SetDelegate(StreamDeckServerDelegate sdsd)
        {
            lock (initLock)
            {
                if(instance == null)
                {
                    instance = new StreamDeckServer();
                    instance.streamDeckDelegate = sdsd;
                    // Start is async void, so this returns once Start reaches its first await and
                    // the listen loop keeps running on its own.
                    instance.Start("http://localhost:20000/vmsd/");
                }
            }
        }

        /// <summary>
        /// Returns null until SetDelegate has run.
        /// </summary>
        public static StreamDeckServer Instance()
        {
            return instance;
        }

        /// <summary>
        /// Accepts HTTP requests forever, one at a time; each WebSocket upgrade is handed to
        /// ProcessRequest without awaiting it, so a long-lived connection does not block the next
        /// accept.
        /// </summary>
        async void Start(string listenerPrefix)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(listenerPrefix);
            listener.Start();
            LogWriteLine("Listening...");

            while (true)
            {
                HttpListenerContext listenerContext = await listener.GetContextAsync();

                // Only WebSocket upgrades whose Origin is absent or not an http/https page pass. A
                // browser page on any site is refused, as are plain HTTP requests; an Origin of
                // "null" or a file origin is accepted, while an https origin gets 400.
                if (listenerContext.Request.IsWebSocketRequest && !listenerContext.Request.Headers["Origin"].IsWebPageOrigin())
                {
                    ProcessRequest(listenerContext);
                }
                else
                {
                    listenerContext.Response.StatusCode = 400;
                    listenerContext.Response.Close();
                }
            }
        } //// Start()

        /// <summary>
        /// Pushes one message to every socket still in the Open state, with actionID "-1" and an
        /// empty context because it answers no request. The Send calls are not awaited, so their
        /// frames queue on sendLock while the list lock is held only long enough to start them.
        /// </summary>
        public async void SendRequest(string actionType, JObject responseJObject)
        {
            lock (openShocketsLock)
            {
                foreach (WebSocketContext webSocketContext in openShockets)
                {
                    if (webSocketContext.WebSocket.State == WebSocketState.Open)
                    {
                        JObject responseFinal = new JObject();
                        responseFinal["actionType"] = actionType;
                        System.Reflection.AssemblyName assembly = System.Reflection.Assembly.GetEntryAssembly().GetName();
                        responseFinal["appVersion"] = assembly.Version.ToString();
                        responseFinal["actionID"] = "-1";
                        responseFinal["actionObject"] = responseJObject;
                        responseFinal["context"] = "";

                        string responseString = responseFinal.ToString();
                        byte[] responseByteArray = System.Text.Encoding.UTF8.GetBytes(responseString);
                        Send(webSocketContext.WebSocket, responseByteArray);
                    }
                }
            }
        }

        /// <summary>
        /// Upgrades the connection and registers the socket, then reads messages until the socket
        /// leaves the Open state, and finally removes and disposes it.
        /// </summary>
        private async void ProcessRequest(HttpListenerContext listenerContext)
        {
            WebSocketContext webSocketContext;

            try
            {
                webSocketContext = await listenerContext.AcceptWebSocketAsync(subProtocol: null);

                Interlocked.Increment(ref count);
                lock (openShocketsLock)
                {
                    openShockets.Add(webSocketContext);
                }
            }
            catch (Exception e)
            {
                // A failed upgrade is answered with 500 and never enters the list.
                listenerContext.Response.StatusCode = 500;
                listenerContext.Response.Close();
                return;
            }

            var webSocket = webSocketContext.WebSocket;

            try
            {
                byte[] receiveBuffer = new byte[RECEIVE_BUFFER_LENGHT];
                // Collects a message's fragments until EndOfMessage; a 2500-byte message read with
                // the 1024-byte buffer arrives as 1024, 1024 and 452 bytes.
                List<byte> receiveBufferTogether = new List<byte>();

                while (webSocket.State == WebSocketState.Open)
                {
                    WebSocketReceiveResult result = await webSocket.ReceiveAsync(new ArraySegment<byte>(receiveBuffer), CancellationToken.None);

                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        // Answering the close handshake moves the state off Open, so the while
                        // loop ends and the socket is removed below.
                        await webSocket.CloseAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
                    }
                    else
                    {
                        // Only result.Count bytes are valid; the rest of the buffer can still hold
                        // bytes from an earlier read.
                        byte[] decodificatedReceiveBuffer = receiveBuffer.SubArray(0, result.Count);
                        receiveBufferTogether.AddRange(decodificatedReceiveBuffer);

                        if (result.EndOfMessage)
                        {
                            // Reassigned before each stage so the log shows which stage threw.
                            string exceptionMessage = "";

                            try
                            {
                                exceptionMessage = "Fail on Converting Byte data to UTF8";
                                string receiveString = System.Text.Encoding.UTF8.GetString(receiveBufferTogether.ToArray());
                                Console.WriteLine("RECEIVED STRING = " + receiveString);
                                // Emptied here, before parsing, so a message that fails to parse
                                // does not carry into the next one.
                                receiveBufferTogether.Clear();

                                exceptionMessage = "Fail on parse jobject";
                                JObject jObject = JObject.Parse(receiveString);

                                JValue actionType = jObject["actionType"] as JValue;
                                // A missing or non-scalar actionType becomes "<NULL>", which falls
                                // to the default case.
                                if (actionType == null) { actionType = new JValue("<NULL>"); }
                                // A missing pluginVersion yields an empty string, which
                                // System.Version rejects, so the message is logged and dropped
                                // without a reply.
                                var pluginVersion = new System.Version(jObject["pluginVersion"] as JValue + "");
                                // actionID must be present and convertible to int; otherwise this
                                // throws and the message is dropped with no reply.
                                var actionID = (jObject["actionID"] as JValue).ToObject<int>();
                                var context = jObject["context"] as JValue + "";
                                JToken actionObject;
                                jObject.TryGetValue("actionObject", out actionObject);

                                // A scalar actionObject such as null or a string is swapped for an
                                // empty object; if the key is absent or holds an array,
                                // argsJObject ends up null and the delegate receives null.
                                if (actionObject is JValue) { actionObject = new JObject(); }
                                JObject argsJObject = actionObject as JObject;

                                exceptionMessage = "Fail on the asociated action";
                                JObject responseJObject = null;

                                // Only the cases that assign responseJObject can produce a reply;
                                // the others act through the delegate and send nothing back.
                                switch (actionType + "")
                                {
                                    case "registerPlugin":
                                        responseJObject = streamDeckDelegate.registerPlugin(argsJObject);
                                        break;

                                    case "getVoices":
                                        responseJObject = streamDeckDelegate.getVoices(argsJObject);
                                    break;

                                    case "selectVoice":
                                        streamDeckDelegate.selectVoice(argsJObject);
                                    break;
                                        
                                    case "getBitmap":
                                        responseJObject = streamDeckDelegate.getBitmap(argsJObject);
                                        break;                                    

                                    case "hearMyVoice_OnOff":
                                        streamDeckDelegate.hearMyVoice_OnOff_Receiver(argsJObject);
                                        break;                                    
                                        
                                    case "voiceChanger_OnOff":
                                        streamDeckDelegate.voiceChanger_OnOff_And_PushToTalk_Receiver(argsJObject);
                                        break;                                    
                                        
                                    case "background_OnOff":
                                        streamDeckDelegate.background_OnOff_Receiver(argsJObject);
                                        break;                                                                        
                                        
                                    case "volume_UpDown":
                                        streamDeckDelegate.volume_UpDown_Receiver(argsJObject);
                                        break;
                                        
                                    case "mute_OnOff":
                                        streamDeckDelegate.mute_OnOff_Receiver(argsJObject);
                                        break;
                                        
                                    case "selectRandomVoice":
                                        streamDeckDelegate.selectRandomVoice(argsJObject);
                                        break;

                                    case "appDownloadedFromSD":
                                        streamDeckDelegate.appDownloadedFromSD(argsJObject);
                                        break;

                                    default:
                                        // Unknown action types stop here under a debugger and are
                                        // otherwise ignored without a reply.
                                        if (Debugger.IsAttached)
                                            Debugger.Break();
                                        break;

                                }

                                // A null return, even from the delegate methods that return a
                                // JObject, means no reply is sent.
                                if (responseJObject != null)
                                {
                                    JObject responseFinal = new JObject();
                                    // The reply echoes actionType, actionID and context so the
                                    // plug-in can match it to its request, and reports the host's
                                    // entry-assembly version.
                                    responseFinal["actionType"] = actionType + "";
                                    System.Reflection.AssemblyName assembly = System.Reflection.Assembly.GetEntryAssembly().GetName();
                                    responseFinal["appVersion"] = assembly.Version.ToString();
                                    responseFinal["actionID"] = actionID;
                                    responseFinal["actionObject"] = responseJObject;
                                    responseFinal["context"] = context;

                                    exceptionMessage = "Fail sending the response";
                                    string responseString = responseFinal.ToString();
                                    byte[] responseByteArray = System.Text.Encoding.UTF8.GetBytes(responseString);
                                    // Awaited, so the next message on this socket is read only
                                    // after this reply has been written.
                                    await Send(webSocket, responseByteArray);
                                }

                            }
                            catch (Exception e)
                            {
                                // Any failure in one message is logged and swallowed, and the loop
                                // keeps reading the same socket.
                                Console.WriteLine("¡¡BOOM!!");
                                Console.WriteLine("Exception name = " + e.GetType().Name);
                                Console.WriteLine("Exception mess = " + e.Message);

                                Console.WriteLine("DEBUG_exceptionMessage = " + exceptionMessage);
                                Console.WriteLine("DEBUG_extraData = " + e.Message);
                            }

                            Console.WriteLine ("------------------------------------------------------------------------------------------");
                        }
                    }

                }

                // Reached when the loop ends after a close or any other state other than Open.
                lock (openShocketsLock)
                {
                    openShockets.Remove(webSocketContext);
                }
            }
            catch (Exception e)
            {
                // A receive or send error ends the connection; the socket is still removed so
                // SendRequest stops seeing it.
                lock (openShocketsLock)
                {
                    openShockets.Remove(webSocketContext);
                }
            }
            finally
            {
                // Clean up by disposing the WebSocket once it is closed/aborted.
                if (webSocket != null)
                    webSocket.Dispose();
            }
        }

        /// <summary>
        /// Sends the whole array as one final Text frame. The semaphore is shared by all sockets,
        /// so only one send runs at a time across the server, and the finally releases it even when
        /// SendAsync throws.
        /// </summary>
        private async Task Send(WebSocket webSocket, byte[] responseByteArray)
        {
            await sendLock.WaitAsync();
            try
            {
                await webSocket.SendAsync(new ArraySegment<byte>(responseByteArray, 0, responseByteArray.Length),
                    WebSocketMessageType.Text, true, CancellationToken.None);
            }
            finally
            {
                sendLock.Release();
            }
        }

        /// <summary>
        /// Prefixes server messages so they stand apart from the request logging in the console.
        /// </summary>
        private static void LogWriteLine(string message)
        {
            Console.WriteLine("SDS: " + message);
        }
    } /// StreamDeckServer

    static class HelperExtensions
    {
        // Need to wrap EAP to Task
        private static Task GetContextAsync(this HttpListener listener)
        {
            return Task.Factory.FromAsync<HttpListenerContext>(listener.BeginGetContext, listener.EndGetContext, TaskCreationOptions.None);
        }

        // A page in a browser connects with its http or https site as Origin; a plug-in sends none,
        // or a file or null one.
        public static bool IsWebPageOrigin(this string origin)
        {
            return origin != null && (origin.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || origin.StartsWith("https://", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Copies length elements starting at index into a new array; Array.Copy throws if the
        /// range runs past the end of data.
        /// </summary>
        public static T[] SubArray<T>(this T[] data, int index, int length)
        {
            T[] result = new T[length];
            Array.Copy(data, index, result, 0, length);
            return result;

        }

    }

}
