/*
 * Each test sends hits through TelriRia under a random client id of its own, then reads them back
 * from the shared RemoteServer. Filtering on cid keeps hits from other tests in the collection out
 * of the counts.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using GarneLor;
using Xunit;

// TelriRia's usage hits, as the analytics collector stand-in receives them.
[Collection("GarneLor")]
public class TelriRiaTests
{
    readonly RemoteFixture remote;
    readonly string client = Guid.NewGuid().ToString();

    public TelriRiaTests(RemoteFixture remote) => this.remote = remote;

    // Waits for the count of this client's hits that match, then a moment for any more.
    NameValueCollection[] Hits(Func<NameValueCollection, bool> match, int count)
    {
        // The loop polls up to 100 times at 100 ms, about ten seconds in all. The extra 500 ms
        // afterwards lets any surplus hits arrive, so a test that sent too many fails its count.
        for (int i = 0; i < 100 && Mine(match).Length < count; i++)
            Thread.Sleep(100);
        Thread.Sleep(500);
        return Mine(match);
    }

    NameValueCollection[] Mine(Func<NameValueCollection, bool> match) =>
        remote.Server.AnalyticsHits().Where(h => h["cid"] == client && match(h)).ToArray();

    [Fact]
    public void VoiceTimeIsSentUnderThePreviousVoiceAndNeverForNofx()
    {
        // Trace: the tracker starts on robot. Switching to nofx sends robot.Time, switching from
        // nofx to alien sends nothing, and switching from alien to deep sends alien.Time. Deep's
        // own time is not sent yet, which leaves two hits.
        TelriRia analytics = new TelriRia("VoicesScreen", "robot", true, false, client, "UA-12345-1");
        analytics.SetCurrentVoice("nofx");
        analytics.SetCurrentVoice("alien");
        analytics.SetCurrentVoice("deep");

        NameValueCollection[] hits = Hits(h => h["ec"] == "Voices", 2);

        Assert.Equal(new[] { "alien.Time", "robot.Time" }, hits.Select(h => h["ea"]).OrderBy(a => a));
        Assert.All(hits, h => Assert.True(long.TryParse(h["ev"], out _), "whole seconds"));
        Assert.All(hits, h => Assert.Equal("UA-12345-1", h["tid"]));
    }

    [Fact]
    public void StaticFeaturesGoUnderTheLastTrackersClient()
    {
        // The tracker is discarded at once, but the static SetProVersion still sends under its
        // client id.
        new TelriRia("VoicesScreen", "nofx", false, false, client);

        TelriRia.SetProVersion(false);

        NameValueCollection hit = Assert.Single(Hits(h => h["ec"] == "GetPro", 1));
        Assert.Equal("Free", hit["ea"]);
    }
}
