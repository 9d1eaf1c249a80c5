/*
 * Tests two utilities against real machine state: LogWriter must append timestamped lines to
 * error.txt in the user's local application data folder, and StartupLauncher must add, then
 * remove, a quoted GarneLor.exe path under the current user's Run registry key. Both classes join
 * the "GarneLor" collection, so xUnit never runs them in parallel with other tests of that
 * collection.
 */
using System;
using System.IO;
using GarneLor.Util;
using Microsoft.Win32;
using Xunit;

[Collection("GarneLor")]
public class LogWriterTests
{
    [Fact]
    public void LogWriteAppendsTimeStampedLinesToTheLogFeedbackSends()
    {
        string log = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Alrenia", "error.txt");
        // Fresh GUIDs tell these two lines apart from anything earlier runs left in the log.
        string first = Guid.NewGuid().ToString(), second = Guid.NewGuid().ToString();

        LogWriter.LogWrite(first);
        LogWriter.LogWrite(second);

        string[] lines = File.ReadAllLines(log);
        Assert.EndsWith(" " + first, lines[lines.Length - 2]);
        Assert.EndsWith(" " + second, lines[lines.Length - 1]);
        // The first 19 characters hold the timestamp; ParseExact throws, failing the test, if they
        // are not in this exact format.
        DateTime.ParseExact(lines[lines.Length - 1].Substring(0, 19), "yyyy-MM-dd HH:mm:ss", null);
    }
}

[Collection("GarneLor")]
public class StartupLauncherTests
{
    [Fact]
    public void StartupLaunchAddsAndRemovesTheProgramInTheRunKey()
    {
        StartupLauncher.SetStartupLaunch(true);
        Assert.True(StartupLauncher.IsStartupItem());
        // The value must end with a closing quote after GarneLor.exe, so the stored path is
        // quoted.
        using (RegistryKey run = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run"))
            Assert.EndsWith("GarneLor.exe\"", (string)run.GetValue("GarneLor"));

        StartupLauncher.SetStartupLaunch(false);

        Assert.False(StartupLauncher.IsStartupItem());
    }
}
