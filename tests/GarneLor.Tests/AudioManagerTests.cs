/*
 * Each test builds a fresh AudioManager with NewAudioManager, which rewrites the free-voice list
 * in the shared Settings.Default before construction. FavouriteVoices is never reset here, so a
 * test that sets favourites leaves them in place for later tests in the collection. The pro-user
 * tests set the favourites first and then switch IsPro to true, and they expect the voice sets and
 * shortcuts to reflect those favourites afterwards.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using AlreniaSDKDotNET;
using GarneLor;
using GarneLor.Properties;
using Newtonsoft.Json.Linq;
using Xunit;

// AudioManager over the engine stand-in: devices, voice sets, shortcuts and parameters.
[Collection("GarneLor")]
public class AudioManagerTests
{
    /// <summary>
    /// Entries are a bare voice name or a name followed by its shortcut keys, as in
    /// "vr#Control#Shift#V". The list must be written before the constructor runs, because the
    /// manager reads it from Settings.Default.
    /// </summary>
    static AudioManager NewAudioManager(params string[] freeVoices)
    {
        Settings.Default.FreeVoices = new StringCollection();
        Settings.Default.FreeVoices.AddRange(freeVoices);
        return new AudioManager("test", null);
    }

    /// <summary>
    /// The names are compared in the order the set enumerates them, so a set with the right voices
    /// in a different order fails.
    /// </summary>
    static void AssertVoices(string[] expected, System.Collections.Generic.Dictionary<int, string> set)
    {
        Assert.Equal(expected, set.Values);
        // Each key is the voice's index in the engine's list, which LoadVoice uses.
        Assert.All(set, voice => Assert.Equal(Alrenia.GetPresetsList()[voice.Key], voice.Value));
    }

    [Fact]
    public void VirtualDeviceIsFoundOnBothSidesAndKeptOutOfTheLists()
    {
        AudioManager audio = NewAudioManager();

        Assert.True(audio.HasVAC);
        Assert.DoesNotContain(audio.CaptureDevices, d => d.deviceName.Contains("Alrenia Audio Driver"));
        Assert.DoesNotContain(audio.RenderDevices, d => d.deviceName.Contains("Alrenia Audio Driver"));
        // Once the virtual driver is taken out, the engine's lists are expected to hold two real
        // devices on each side.
        Assert.Equal(2, audio.CaptureDevices.Count);
        Assert.Equal(2, audio.RenderDevices.Count);
    }

    [Fact]
    public void InitStartsTheDefaultDevicesAndLeavesThemRunning()
    {
        AudioManager audio = NewAudioManager();

        // A negative error code from Init fails the test. Zero or any positive code counts as
        // success.
        Assert.True(audio.Init().error >= 0);

        Assert.True(Alrenia.IsRunning());
        Assert.Equal("Microphone (USB Audio Device)", audio.SelectedCaptureName);
        Assert.Equal("Speakers (High Definition Audio)", audio.SelectedRenderName);
    }

    [Fact]
    public void CheckVirtualIsTrueOnBothSidesWhenRealDevicesAreTheDefaults()
    {
        // The engine's defaults are a real microphone and speakers: no alert at start or exit.
        AudioManager audio = NewAudioManager();

        Assert.True(audio.CheckVirtual(true));
        Assert.True(audio.CheckVirtual());
    }

    [Fact]
    public void FreeUserGetsTheFreeVoicesFirstAndTheProVoicesApart()
    {
        AudioManager audio = NewAudioManager();

        // Set 1 starts with "nofx", followed by the six free voices. Set 2 repeats those same six
        // and then adds the pro voices, so the free voices appear in both sets.
        AssertVoices(new[] { "nofx", "party-time", "speechifier", "wah-wah", "sword", "vr", "sleepyhead" }, audio.VoicesSet1);
        AssertVoices(new[] { "party-time", "speechifier", "wah-wah", "sword", "vr", "sleepyhead", "alien", "baby", "cave", "chipmunk", "robot", "underwater", "zombie", "deep" }, audio.VoicesSet2);
    }

    [Fact]
    public void ProUserGetsTheFavouritesFirstAndEveryOtherVoiceApart()
    {
        AudioManager audio = NewAudioManager();
        Settings.Default.FavouriteVoices = new StringCollection { "nofx", "robot#Control#R", "alien" };

        audio.IsPro = true;

        // The favourites were saved as nofx, robot, alien, but set 1 comes back as nofx, alien,
        // robot. It follows the engine's order, as set 2 does with alien before robot, and the
        // "#Control#R" shortcut is stripped from the name.
        AssertVoices(new[] { "nofx", "alien", "robot" }, audio.VoicesSet1);
        // Set 2 holds every other voice: the free ones followed by the remaining pro voices, with
        // alien and robot left out.
        AssertVoices(new[] { "party-time", "speechifier", "wah-wah", "sword", "vr", "sleepyhead", "baby", "cave", "chipmunk", "underwater", "zombie", "deep" }, audio.VoicesSet2);
    }

    [Fact]
    public void SavedShortcutsAreReadFromTheFreeOrFavouriteVoices()
    {
        AudioManager audio = NewAudioManager("vr#Control#Shift#V", "sword");
        Assert.Equal("Control#Shift#V", audio.SavedShortcuts["vr"]);
        Assert.Equal("", audio.SavedShortcuts["sword"]);
        // A voice listed twice takes its last shortcut.
        Assert.Equal("Alt#S", NewAudioManager("sword", "sword#Alt#S").SavedShortcuts["sword"]);

        Settings.Default.FavouriteVoices = new StringCollection { "robot#Control#R" };
        audio.IsPro = true;
        // Once the user is pro, shortcuts are read only from the favourites, so "vr" and "sword"
        // drop out and robot's is the single entry.
        Assert.Equal("Control#R", Assert.Single(audio.SavedShortcuts).Value);
    }

    [Theory]
    [InlineData("Headphones (USB Audio Device)", true)]
    [InlineData("Monitor Headphones", false)]   // the exclusion list wins
    [InlineData("Line In (High Definition Audio)", true)]   // on neither list
    public void CheckDeviceNameTellsHeadphonesFromSpeakers(string name, bool headphones)
    {
        Assert.Equal(headphones, NewAudioManager().CheckDeviceName(name));
    }

    [Fact]
    public void DeleteVoiceParamsGoesBackToTheEngineDefaults()
    {
        AudioManager audio = NewAudioManager();
        Alrenia.LoadVoice("robot");
        // The pitch is moved off its default so that the reset has something to undo.
        Alrenia.SetValue("Pitch", 0.9f);
        audio.VoiceNameSelected = "robot";

        audio.DeleteVoiceParams();

        JObject engine = JObject.Parse(Alrenia.GetPublicParameters());
        // The parameters are expected to mirror the engine's public parameters name for name and
        // in the same order.
        Assert.Equal(engine.Properties().Select(p => p.Name), audio.VoiceParameters.Select(p => p.Name));
        Assert.All(audio.VoiceParameters, p => Assert.Equal((float)engine[p.Name]["default"], p.Value));
        // The reset also reaches the engine itself, whose current values all go back to their
        // defaults.
        Assert.All(engine.Properties(), p => Assert.Equal((float)p.Value["default"], (float)p.Value["value"]));
    }
}
