using System;
using Microsoft.Win32;
using RemoteServices;
using Xunit;

// Every test shares one process state: the remote services stand-in, set as the HTTP proxy before
// the code's HttpClients are first used, and the machine id that Windows always has.
public class RemoteFixture : IDisposable
{
    public readonly RemoteServer Server = new RemoteServer();

    public RemoteFixture()
    {
        Environment.SetEnvironmentVariable("http_proxy", Server.Address);
        // Mono keeps the machine's registry in a folder of its own, which needs root; this one does not.
        Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "registry"));
        using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Cryptography"))
            if (key.GetValue("MachineGuid") == null)
                key.SetValue("MachineGuid", Guid.NewGuid().ToString());
    }

    public void Dispose() => Server.Dispose();
}

[CollectionDefinition("GarneLor")]
public class GarneLorCollection : ICollectionFixture<RemoteFixture> { }
