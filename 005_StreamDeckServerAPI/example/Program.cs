using System;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using StreamDeckServerAPI;

// Starts the Stream Deck server at ws://localhost:20000/vmsd/ and prints each action a plug-in sends.
class Program
{
    static void Main()
    {
        StreamDeckServer.SetDelegate(new PrintingDelegate());
        Console.WriteLine("Waiting for a plug-in at ws://localhost:20000/vmsd/ (Ctrl+C stops).");
        Thread.Sleep(Timeout.Infinite);
    }
}

class PrintingDelegate : StreamDeckServerDelegate
{
    static void Print(string action, JObject actionObject) => Console.WriteLine("ACTION " + action + " " + actionObject?.ToString(Formatting.None));

    public JObject registerPlugin(JObject actionJObject) { Print("registerPlugin", actionJObject); return new JObject { ["registered"] = true }; }
    public JObject getVoices(JObject actionObject) { Print("getVoices", actionObject); return new JObject { ["voices"] = new JArray("robot", "alien") }; }
    public JObject getBitmap(JObject actionJObject) { Print("getBitmap", actionJObject); return new JObject { ["bitmap"] = "" }; }
    public void selectVoice(JObject actionObject) => Print("selectVoice", actionObject);
    public void volume_UpDown_Receiver(JObject actionJObject) => Print("volume_UpDown", actionJObject);
    public void background_OnOff_Receiver(JObject actionJObject) => Print("background_OnOff", actionJObject);
    public void hearMyVoice_OnOff_Receiver(JObject actionJObject) => Print("hearMyVoice_OnOff", actionJObject);
    public void voiceChanger_OnOff_And_PushToTalk_Receiver(JObject actionJObject) => Print("voiceChanger_OnOff", actionJObject);
    public void mute_OnOff_Receiver(JObject actionJObject) => Print("mute_OnOff", actionJObject);
    public void selectRandomVoice(JObject actionJObject) => Print("selectRandomVoice", actionJObject);
    public void appDownloadedFromSD(JObject actionJObject) => Print("appDownloadedFromSD", actionJObject);

    // Called by the host program, not by the plug-in: nothing to do here.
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
