// Stands in for the Fleck WebSocket server library (not served on NuGet): only the members that
// 005_StreamDeckServerAPI's SocketsServerFleck calls. It listens on a plain socket, as Fleck does,
// answers the HTTP upgrade (RFC 6455) for any Host and path, and hands the stream to
// System.Net.WebSockets.WebSocketProtocol.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Fleck
{
    /// <summary>
    /// Fleck's interface also has OnBinary, OnPing, OnPong, IsAvailable and a binary Send. This one
    /// keeps only the text members.
    /// </summary>
    public interface IWebSocketConnection
    {
        Action OnOpen { get; set; }
        Action OnClose { get; set; }
        Action<string> OnMessage { get; set; }
        Action<Exception> OnError { get; set; }
        WebSocketConnectionInfo ConnectionInfo { get; }
        Task Send(string message);
        void Close();
    }

    public class WebSocketConnectionInfo
    {
        /// <summary>
        /// Only Origin is filled here. Fleck's ConnectionInfo also gives the host, path, headers,
        /// cookies and client address.
        /// </summary>
        public string Origin { get; internal set; }
    }

    public class WebSocketServer : IDisposable
    {
        readonly Uri location;
        TcpListener listener;

        public int Port { get; private set; }

        public WebSocketServer(string location)
        {
            this.location = new Uri(location);
            Port = this.location.Port;
        }

        // Listens on the location's address and port; port 0 takes a free port, read back from Port.
        public void Start(Action<IWebSocketConnection> config)
        {
            listener = new TcpListener(IPAddress.Parse(location.Host), Port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            Task.Run(() => Listen(config));
        }

        public void Dispose()
        {
            listener?.Stop();
        }

        async Task Listen(Action<IWebSocketConnection> config)
        {
            while (true)
            {
                TcpClient client = await listener.AcceptTcpClientAsync();
                _ = Task.Run(() => Accept(client, config));
            }
        }

        // Answers the upgrade request with 101 and its Sec-WebSocket-Accept; any other request gets 400.
        static async Task Accept(TcpClient client, Action<IWebSocketConnection> config)
        {
            using (client)
            {
                NetworkStream stream = client.GetStream();
                StringBuilder request = new StringBuilder();
                int next;
                while (!request.ToString().EndsWith("\r\n\r\n") && (next = stream.ReadByte()) >= 0)
                    request.Append((char)next);
                string Header(string name) => request.ToString().Split(new[] { "\r\n" }, StringSplitOptions.None)
                    .Where(line => line.StartsWith(name + ":", StringComparison.OrdinalIgnoreCase))
                    .Select(line => line.Substring(line.IndexOf(':') + 1).Trim()).FirstOrDefault();
                string key = Header("Sec-WebSocket-Key");
                string response = key == null
                    ? "HTTP/1.1 400 Bad Request\r\nContent-Length: 0\r\nConnection: close\r\n\r\n"
                    : "HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Accept: " +
                      Convert.ToBase64String(SHA1.Create().ComputeHash(Encoding.ASCII.GetBytes(key + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11"))) + "\r\n\r\n";
                byte[] bytes = Encoding.ASCII.GetBytes(response);
                await stream.WriteAsync(bytes, 0, bytes.Length);
                if (key == null)
                    return;
                WebSocketConnection connection = new WebSocketConnection();
                connection.ConnectionInfo = new WebSocketConnectionInfo { Origin = Header("Origin") };
                config(connection);
                await connection.Serve(WebSocketProtocol.CreateFromStream(stream, true, null, TimeSpan.Zero));
            }
        }
    }

    class WebSocketConnection : IWebSocketConnection
    {
        readonly SemaphoreSlim sending = new SemaphoreSlim(1);
        WebSocket socket;

        public Action OnOpen { get; set; } = () => { };
        public Action OnClose { get; set; } = () => { };
        public Action<string> OnMessage { get; set; } = message => { };
        public Action<Exception> OnError { get; set; } = exception => { };
        public WebSocketConnectionInfo ConnectionInfo { get; set; }

        public async Task Send(string message)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(message);
            await sending.WaitAsync();
            try
            {
                await socket.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, CancellationToken.None);
            }
            finally
            {
                sending.Release();
            }
        }

        // Drops the connection; Serve then ends it with OnClose.
        public void Close()
        {
            // This aborts the socket without a close frame, unlike Fleck's Close, which sends a
            // normal-closure frame to the peer.
            socket.Abort();
        }

        // Reads whole text messages until the peer closes; an error ends the connection after OnError.
        internal async Task Serve(WebSocket socket)
        {
            this.socket = socket;
            try
            {
                OnOpen();
                byte[] buffer = new byte[4096];
                MemoryStream message = new MemoryStream();
                while (socket.State == WebSocketState.Open)
                {
                    WebSocketReceiveResult result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        await socket.CloseAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
                        break;
                    }
                    message.Write(buffer, 0, result.Count);
                    // Binary messages are decoded as UTF-8 and passed to OnMessage, where Fleck
                    // would raise OnBinary instead.
                    if (result.EndOfMessage)
                    {
                        string text = Encoding.UTF8.GetString(message.ToArray());
                        message.SetLength(0);
                        OnMessage(text);
                    }
                }
            }
            catch (Exception exception) when (exception is WebSocketException || exception is IOException)
            {
                // The peer went away without a close handshake: reported as Fleck reports a reset socket.
                OnError(new IOException("The connection was dropped.", new SocketException((int)SocketError.ConnectionReset)));
            }
            catch (Exception exception)
            {
                OnError(exception);
            }
            socket.Dispose();
            OnClose();
        }
    }
}
