// Stands in for the Fleck WebSocket server library (not served on NuGet): only the members that
// 005_StreamDeckServerAPI's SocketsServerFleck calls, served by HttpListener's WebSockets.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Fleck
{
    public interface IWebSocketConnection
    {
        Action OnOpen { get; set; }
        Action OnClose { get; set; }
        Action<string> OnMessage { get; set; }
        Action<Exception> OnError { get; set; }
        Task Send(string message);
    }

    public class WebSocketServer
    {
        readonly Uri location;
        HttpListener listener;

        public int Port { get; private set; }

        public WebSocketServer(string location)
        {
            this.location = new Uri(location);
            Port = this.location.Port;
        }

        // Listens on the location's host, port and path; port 0 takes a free port, read back from Port.
        public void Start(Action<IWebSocketConnection> config)
        {
            if (Port == 0)
            {
                TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                Port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            listener = new HttpListener();
            listener.Prefixes.Add("http://" + location.Host + ":" + Port + location.AbsolutePath.TrimEnd('/') + "/");
            listener.Start();
            Task.Run(() => Listen(config));
        }

        async Task Listen(Action<IWebSocketConnection> config)
        {
            while (listener.IsListening)
            {
                HttpListenerContext context = await listener.GetContextAsync();
                if (!context.Request.IsWebSocketRequest)
                {
                    context.Response.StatusCode = 400;
                    context.Response.Close();
                    continue;
                }
                WebSocketConnection connection = new WebSocketConnection();
                config(connection);
                _ = connection.Serve(context);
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

        // Reads whole text messages until the peer closes; an error ends the connection after OnError.
        internal async Task Serve(HttpListenerContext context)
        {
            try
            {
                socket = (await context.AcceptWebSocketAsync(null)).WebSocket;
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
                    if (result.EndOfMessage)
                    {
                        string text = Encoding.UTF8.GetString(message.ToArray());
                        message.SetLength(0);
                        OnMessage(text);
                    }
                }
            }
            catch (Exception exception)
            {
                OnError(exception);
            }
            socket?.Dispose();
            OnClose();
        }
    }
}
