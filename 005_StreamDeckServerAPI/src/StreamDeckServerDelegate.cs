/*
 * Declares the callbacks the server relies on: the dispatch switch in StreamDeckServer calls the
 * methods that take a JObject, passing the request's actionObject, and a non-null JObject returned
 * by registerPlugin, getVoices or getBitmap is wrapped and sent back as the reply.
 */
using System;
using Newtonsoft.Json.Linq;


namespace StreamDeckServerAPI
{
    public interface StreamDeckServerDelegate 
    {
    
        JObject registerPlugin(JObject actionJObject);

        JObject getVoices(JObject actionObject);
        void Sockets_SendGetVoicesFromServer();

        /// <summary>
        /// Returns nothing, so a selectVoice request gets no reply.
        /// </summary>
        void selectVoice(JObject actionObject);

        void voiceChangedEvent(string voice);

        JObject getBitmap(JObject actionJObject);
        void Sockets_SendBitmapFromServer(string voiceid);
        
        void volume_UpDown_Receiver(JObject actionJObject);
        void ChangeVolumeFromServer();

        void background_OnOff_Receiver(JObject actionJObject);
        void toggleBackground(Boolean isOn);

        void hearMyVoice_OnOff_Receiver(JObject actionJObject);
        void toggleHearMyVoice(Boolean isOn);

        void voiceChanger_OnOff_And_PushToTalk_Receiver(JObject actionJObject);
        void toggleVoiceChanger(Boolean isOn);


        void mute_OnOff_Receiver(JObject actionJObject);
        void toggleMute_OnOff_FromServerResponse(Boolean isOn);

        
        void selectRandomVoice(JObject actionJObject);

        void appDownloadedFromSD(JObject actionJObject);
        void appDownloadedFromSD_FromServer(bool isOk);

    }
}
