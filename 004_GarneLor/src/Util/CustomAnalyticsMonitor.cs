using System;
using System.Collections.Generic;
using System.Net.Http;

namespace GarneLor.Util
{
    /// <summary>
    /// Sends usage hits to the analytics property (a "UA-..." id) through its measurement
    /// protocol, one hit per call, for the client id given. A feature name "Category.Action"
    /// becomes an event of that category and action. The static calls use the client and property
    /// of the monitor made last.
    /// </summary>
    public class CustomAnalyticsMonitor
    {
        private const string CollectUrl = "http://www.google-analytics.com/collect";
        private static readonly HttpClient client = new HttpClient();
        private static string lastClientID = "";
        private static string lastPID = "";

        private readonly string clientID;
        private readonly string PID;

        public CustomAnalyticsMonitor(string clientID, string PID)
        {
            this.clientID = clientID;
            this.PID = PID;
            lastClientID = clientID;
            lastPID = PID;
        }

        public static void TrackAtomicFeature(string feature)
        {
            Send(lastClientID, lastPID, EventHit(feature));
        }

        public void TrackValue(string feature, long value)
        {
            var hit = EventHit(feature);
            hit["ev"] = value.ToString();
            Send(clientID, PID, hit);
        }

        public void TrackError(string feature, Exception e)
        {
            Send(clientID, PID, new Dictionary<string, string> { { "t", "exception" }, { "exd", feature + ": " + e.Message }, { "exf", "0" } });
        }

        public void setScreen(string screen)
        {
            Send(clientID, PID, new Dictionary<string, string> { { "t", "screenview" }, { "an", "GarneLor" }, { "cd", screen } });
        }

        private static Dictionary<string, string> EventHit(string feature)
        {
            int dot = feature.IndexOf('.');
            return new Dictionary<string, string>
            {
                { "t", "event" },
                { "ec", dot < 0 ? feature : feature.Substring(0, dot) },
                { "ea", dot < 0 ? feature : feature.Substring(dot + 1) }
            };
        }

        private static async void Send(string clientID, string PID, Dictionary<string, string> hit)
        {
            hit["v"] = "1";
            hit["tid"] = PID;
            hit["cid"] = clientID;
            try
            {
                await client.PostAsync(CollectUrl, new FormUrlEncodedContent(hit));
            }
            catch (Exception ex)
            {
                LogWriter.LogWrite("Analytics hit not sent: " + ex.Message);
            }
        }
    }
}
