/*
 * Tests WebCommunicator's static calls against the user and licence API, observing each result
 * through the static event the call raises. The constructor blanks the stored settings before
 * every test, because Settings.Default is shared, process-wide state. UserStarts both checks the
 * start-up exchange and supplies the user id that the voice query needs. The "GarneLor" collection
 * keeps these tests from running alongside the other tests of that collection, which also touch
 * shared settings.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using GarneLor;
using GarneLor.Properties;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Xunit;

// WebCommunicator's exchanges with the user and licence API stand-in. Its calls are async void:
// each test waits for the event the call raises.
[Collection("GarneLor")]
public class WebCommunicatorTests
{
    public WebCommunicatorTests()
    {
        // The UUID sent is then the machine id; no stored data of an earlier run is used.
        Settings.Default.UUID = "";
        Settings.Default.Data = "";
        Settings.Default.AvailableVoices = "";
        Settings.Default.LicenseKey = "";
    }

    /// <summary>
    /// Subscribes before calling, so an event raised synchronously is not missed, and returns the
    /// first event's argument; the test fails if none arrives within 15 seconds.
    /// </summary>
    static T Wait<T>(Action<EventHandler<T>> add, Action<EventHandler<T>> remove, Action call)
    {
        TaskCompletionSource<T> received = new TaskCompletionSource<T>();
        // TrySetResult ignores later raises of the same event instead of throwing on an already
        // completed task.
        EventHandler<T> handler = (sender, e) => received.TrySetResult(e);
        add(handler);
        try
        {
            call();
            Assert.True(received.Task.Wait(15000), "the event was not raised");
            return received.Task.Result;
        }
        finally
        {
            // Unsubscribes even on failure, so a handler from this test never completes another
            // test's wait on the same static event.
            remove(handler);
        }
    }

    static WebCommunicator.UserData UserStarts() =>
        Wait<WebCommunicator.UserData>(h => WebCommunicator.UserStartsReceived += h, h => WebCommunicator.UserStartsReceived -= h, WebCommunicator.UserStarts);

    [Fact]
    public void UserStartsReportsThePlansAndALicenceThatIsNotActive()
    {
        WebCommunicator.UserData user = UserStarts();

        Assert.Equal("ok", user.status);
        WebCommunicator.Plan onetime = user.Plans.Single(p => p.InternalName == "onetimepayment");
        Assert.True(onetime.Offer);
        Assert.Equal("60", onetime.OfferInfo.OfferDuration);
        Assert.Contains(user.Plans, p => p.PlanType == "subscription");
        Assert.NotEqual("active", user.LicenseKeyInfo.LicenseStatus);
        // UserStarts stores the user id it received as a string in the settings.
        Assert.Equal(user.IdUser.ToString(), Settings.Default.UserID);

        // The licence info is kept encrypted under the machine's UUID, for when the service is out of reach.
        string machineId;
        using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography"))
            machineId = (string)key.GetValue("MachineGuid");
        // The Data setting decrypts, using the registry MachineGuid as the password, to JSON that
        // carries the same licenseStatus the event reported.
        JObject stored = JObject.Parse(new RNCryptor.Decryptor().Decrypt(Settings.Default.Data, machineId));
        Assert.Equal(user.LicenseKeyInfo.LicenseStatus, (string)stored["licenseStatus"]);
    }

    [Fact]
    public void LinkLicenseReportsTheRefusalAndKeepsNoKey()
    {
        string error = Wait<string>(h => WebCommunicator.LinkLicenseError += h, h => WebCommunicator.LinkLicenseError -= h,
            () => WebCommunicator.LinkLicense("ABCD-EFGH-IJKL"));

        Assert.Equal("license_not_active", error);
        // A refused key is not saved: LicenseKey stays as empty as the constructor left it.
        Assert.Equal("", Settings.Default.LicenseKey);
    }

    [Fact]
    public void RecoverLicenseReportsTheServicesError()
    {
        string error = Wait<string>(h => WebCommunicator.RecoverLicenseErrorReceived += h, h => WebCommunicator.RecoverLicenseErrorReceived -= h,
            () => WebCommunicator.RecoverLicense("someone@example.com"));

        Assert.Equal("email_not_registered", error);
    }

    [Fact]
    public void VoiceQueryReportsFreeVoicesAndKeepsThemForReadSavedVoices()
    {
        // The voice query names the user by the id UserStarts got.
        UserStarts();
        // The same mutex goes to both the query and ReadSavedVoices, which guard the saved voice
        // list with it.
        Mutex voicesMutex = new Mutex();

        string[] voices = Wait<string[]>(h => WebCommunicator.VoicesListReceived += h, h => WebCommunicator.VoicesListReceived -= h,
            () => WebCommunicator.SendVoiceQuery(voicesMutex));

        Assert.NotEmpty(voices);
        // Each voice reported must be one of AudioManager's free voices, leaving out "nofx".
        Assert.All(voices, v => Assert.Contains(v, new AudioManager("test", null).voicesFreeAvailable.Except(new[] { "nofx" })));
        // The list the event carried is also what was saved, and reads back in the same order.
        Assert.Equal(voices, WebCommunicator.ReadSavedVoices(voicesMutex));
    }
}
