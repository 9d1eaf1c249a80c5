using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Http;
using System.Net.WebSockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using StreamDeckServerAPI;
using Xunit;

// The delegate a host program hands in: records each call and answers requests with what it got.
public class RecordingDelegate : StreamDeckServerDelegate
{
    /// <summary>
    /// Thread-safe and blocking, so a test can wait, with a timeout, for a call the server makes on
    /// its own thread.
    /// </summary>
    public readonly BlockingCollection<(string, JObject)> Calls = new();
    /// <summary>
    /// CallerMemberName fills in the calling delegate method's name, such as "getVoices", so each
    /// record shows which method the server chose for an action.
    /// </summary>
    JObject Record(JObject actionObject, [CallerMemberName] string method = null)
    {
        Calls.Add((method, actionObject));
        // The returned object embeds the received actionObject, letting request tests check it
        // made the round trip unchanged.
        return new JObject { ["from"] = method, ["got"] = actionObject };
    }
    public JObject registerPlugin(JObject actionJObject) => Record(actionJObject);
    public JObject getVoices(JObject actionObject) => Record(actionObject);
    public JObject getBitmap(JObject actionJObject) => Record(actionJObject);
    /// <summary>
    /// For the void actions, the record is kept and the returned object is discarded.
    /// </summary>
    public void selectVoice(JObject actionObject) => Record(actionObject);
    public void volume_UpDown_Receiver(JObject actionJObject) => Record(actionJObject);
    public void background_OnOff_Receiver(JObject actionJObject) => Record(actionJObject);
    public void hearMyVoice_OnOff_Receiver(JObject actionJObject) => Record(actionJObject);
    public void voiceChanger_OnOff_And_PushToTalk_Receiver(JObject actionJObject) => Record(actionJObject);
    public void mute_OnOff_Receiver(JObject actionJObject) => Record(actionJObject);
    public void selectRandomVoice(JObject actionJObject) => Record(actionJObject);
    public void appDownloadedFromSD(JObject actionJObject) => Record(actionJObject);
    /// <summary>
    /// Server-side notifications are no-ops: no test here observes them through the delegate.
    /// </summary>
    public void Sockets_SendGetVoicesFromServer() { }
    public void voiceChangedEvent(string voice) { }
    public void Sockets_SendBitmapFromServer(string voiceid) { }
    public void ChangeVolumeFromServer() { }
    public void toggleBackground(bool isOn) { }
    public void toggleHearMyVoice(bool isOn) { }
    public void toggleVoiceChanger(bool isOn) { }
    public void toggleMute_OnOff_FromServerResponse(bool isOn) { }
    public void appDownloadedFromSD_FromServer(bool isOk) { }
}

// StreamDeckServer is one per process, on port 20000: every test shares it and its delegate.
public class ServerFixture
{
    public readonly RecordingDelegate Delegate = new();
    /// <summary>
    /// Built once for the whole "server" collection, so SetDelegate runs a single time for all
    /// tests sharing the server.
    /// </summary>
    public ServerFixture() => StreamDeckServer.SetDelegate(Delegate);
}

/// <summary>
/// The definition binds ServerFixture as the shared fixture of every class marked
/// [Collection("server")].
/// </summary>
[CollectionDefinition("server")]
public class ServerCollection : ICollectionFixture<ServerFixture> { }

[Collection("server")]
public class StreamDeckServerTests
{
    readonly RecordingDelegate recorder;

    public StreamDeckServerTests(ServerFixture fixture)
    {
        recorder = fixture.Delegate;
        // Drains calls left by earlier tests, so TryTake below sees only this test's call.
        while (recorder.Calls.TryTake(out _)) { }
    }

    static async Task<ClientWebSocket> Connect()
    {
        ClientWebSocket client = new ClientWebSocket();
        await client.ConnectAsync(new Uri("ws://localhost:20000/vmsd/"), CancellationToken.None);
        return client;
    }

    static Task Send(ClientWebSocket client, string message) =>
        client.SendAsync(Encoding.UTF8.GetBytes(message), WebSocketMessageType.Text, true, CancellationToken.None);

    /// <summary>
    /// context is "ctx" plus the id, so a reply to id 42 must carry "ctx42".
    /// </summary>
    static Task Send(ClientWebSocket client, string actionType, int actionID, JObject actionObject) =>
        Send(client, new JObject { ["actionType"] = actionType, ["pluginVersion"] = "1.2.0", ["actionID"] = actionID, ["context"] = "ctx" + actionID, ["actionObject"] = actionObject }.ToString());

    static async Task<JObject> Receive(ClientWebSocket client)
    {
        // Reassembles a message that may arrive in several frames, appending each at offset count;
        // 64 KiB holds a 3000-character voiceID.
        byte[] buffer = new byte[65536];
        int count = 0;
        using CancellationTokenSource timeout = new CancellationTokenSource(5000);
        WebSocketReceiveResult result;
        do
        {
            // The token cancels after 5 seconds, so a missing reply fails the test instead of
            // hanging it.
            result = await client.ReceiveAsync(new ArraySegment<byte>(buffer, count, buffer.Length - count), timeout.Token);
            count += result.Count;
        } while (!result.EndOfMessage);
        return JObject.Parse(Encoding.UTF8.GetString(buffer, 0, count));
    }

    [Theory]
    [InlineData("registerPlugin")]
    [InlineData("getVoices")]
    [InlineData("getBitmap")]
    public async Task RequestIsAnsweredWithTheDelegatesObject(string actionType)
    {
        using ClientWebSocket client = await Connect();
        // Longer than the server's 1024-byte receive buffer, so it arrives in parts.
        JObject actionObject = new JObject { ["voiceID"] = new string('v', 3000) };
        await Send(client, actionType, 42, actionObject);

        JObject reply = await Receive(client);
        // A reply to a request echoes its type, id and context, adds a non-empty appVersion, and
        // carries the delegate's object intact.
        Assert.Equal(actionType, (string)reply["actionType"]);
        Assert.Equal(42, (int)reply["actionID"]);
        Assert.Equal("ctx42", (string)reply["context"]);
        Assert.False(string.IsNullOrEmpty((string)reply["appVersion"]));
        Assert.True(JToken.DeepEquals(new JObject { ["from"] = actionType, ["got"] = actionObject }, reply["actionObject"]));
    }

    [Theory]
    [InlineData("selectVoice", "selectVoice")]
    [InlineData("hearMyVoice_OnOff", "hearMyVoice_OnOff_Receiver")]
    [InlineData("voiceChanger_OnOff", "voiceChanger_OnOff_And_PushToTalk_Receiver")]
    [InlineData("background_OnOff", "background_OnOff_Receiver")]
    [InlineData("volume_UpDown", "volume_UpDown_Receiver")]
    [InlineData("mute_OnOff", "mute_OnOff_Receiver")]
    [InlineData("selectRandomVoice", "selectRandomVoice")]
    [InlineData("appDownloadedFromSD", "appDownloadedFromSD")]
    public async Task ActionReachesItsDelegateMethod(string actionType, string method)
    {
        using ClientWebSocket client = await Connect();
        // The wire names differ from the delegate method names, such as "mute_OnOff" reaching
        // mute_OnOff_Receiver.
        JObject actionObject = new JObject { ["state"] = 1 };
        await Send(client, actionType, 7, actionObject);

        // Waits up to 5 seconds for the server thread to call the delegate.
        Assert.True(recorder.Calls.TryTake(out (string, JObject) call, 5000));
        Assert.Equal(method, call.Item1);
        Assert.True(JToken.DeepEquals(actionObject, call.Item2));
    }

    [Fact]
    public async Task SendRequestReachesEveryOpenPlugin()
    {
        using ClientWebSocket first = await Connect(), second = await Connect();
        // The first test message can only be answered once the server has taken the connection, so
        // both are known to be registered before the broadcast.
        foreach (ClientWebSocket client in new[] { first, second })
        {
            // A first answer shows that the server holds the connection.
            await Send(client, "getVoices", 1, new JObject());
            await Receive(client);
        }

        // A broadcast carries actionID -1 and an empty context, since it answers no plugin
        // message.
        StreamDeckServer.Instance().SendRequest("voiceChanged", new JObject { ["voiceID"] = "robot" });

        foreach (ClientWebSocket client in new[] { first, second })
        {
            JObject request = await Receive(client);
            Assert.Equal("voiceChanged", (string)request["actionType"]);
            // The string cast accepts -1 whether the server sends it as a number or as a string.
            Assert.Equal("-1", (string)request["actionID"]);
            Assert.Equal("", (string)request["context"]);
            Assert.Equal("robot", (string)request["actionObject"]["voiceID"]);
        }
    }

    [Theory]
    [InlineData("not json")]
    [InlineData("{\"actionType\":\"unknownAction\",\"pluginVersion\":\"1.2.0\",\"actionID\":3,\"context\":\"\"}")]
    public async Task BadMessageLeavesTheConnectionServing(string message)
    {
        using ClientWebSocket client = await Connect();
        // The malformed or unknown message gets no reply; the answer to id 5 that follows proves
        // the same connection still serves.
        await Send(client, message);
        await Send(client, "getVoices", 5, new JObject());

        Assert.Equal(5, (int)(await Receive(client))["actionID"]);
    }

    [Fact]
    public async Task PlainHttpRequestGets400()
    {
        using HttpClient http = new HttpClient();
        // A GET without a WebSocket upgrade is answered with 400.
        HttpResponseMessage response = await http.GetAsync("http://localhost:20000/vmsd/");
        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
    }

    [Fact]
    public async Task BrowserPageIsRefused()
    {
        using ClientWebSocket client = new ClientWebSocket();
        // A handshake that claims a web page origin is refused, so ConnectAsync throws.
        client.Options.SetRequestHeader("Origin", "https://example.com");
        await Assert.ThrowsAsync<WebSocketException>(() => client.ConnectAsync(new Uri("ws://localhost:20000/vmsd/"), CancellationToken.None));
    }
}
