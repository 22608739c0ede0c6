/*
 * Gives the tests one shared server for the whole run and two ways to run the Library: in this
 * process through Lib, or as a child dotnet process through LibraryProcess. Both point the app at
 * a data folder, a proxy URL and a certificate path through the LIBRARY_DATA_PATH, LIBRARY_PROXY
 * and LIBRARY_CERTIFICATE environment variables. Lib.Start also resets static fields by reflection
 * before starting the Player, so each in-process start begins from the same state, and tests then
 * poll the screen dump with Until.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.AspNetCore.Builder;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The server stand-in on a free loopback port with its own data folder and catalogue copy.
public sealed class ServerFixture : IDisposable
{
    public readonly string Url, DataDir, Catalogue, Certificate;
    readonly WebApplication app;

    public ServerFixture()
    {
        DataDir = Lib.TempDir("server");
        Catalogue = Path.Combine(DataDir, "catalogue.json");
        // The catalogue is copied into the data folder, so AddLateComet can rewrite it without
        // changing the copy in the build output.
        File.Copy(Path.Combine(AppContext.BaseDirectory, "catalogue.json"), Catalogue);
        Url = "http://127.0.0.1:" + Lib.FreePort();
        app = LibraryServer.Start(Url, DataDir, Catalogue);
        Certificate = Path.Combine(DataDir, "certificate.pem");
    }

    // Item 26, "Late Comet" (a copy of item 7), added to the catalogue, which the server re-reads.
    public void AddLateComet()
    {
        string catalogue = File.ReadAllText(Catalogue);
        // [^{}]* keeps the match inside one flat object, so it never spans into a neighbouring
        // item, and any number of spaces may follow the colon.
        var item = new Regex("\\{[^{}]*\"id\": *\"7\"[^{}]*\\}").Match(catalogue);
        // The edited copy and a comma go just before item 7, e.g. [{"id": "7", … "Star Map"}]
        // becomes [{"id": "26", … "Late Comet"},{"id": "7", …}], so the list stays valid; with no
        // match, Index is 0 and Value is empty, so only a comma is inserted at the start.
        File.WriteAllText(Catalogue, catalogue.Insert(item.Index, item.Value.Replace("\"7\"", "\"26\"").Replace("Star Map", "Late Comet") + ","));
    }

    public void Dispose() { app.StopAsync().Wait(5000); }
}

/// <summary>
/// Every class marked [Collection("Library")] gets this one ServerFixture, which is built once and
/// disposed after the last of those classes.
/// </summary>
[CollectionDefinition("Library")]
public class LibraryCollection : ICollectionFixture<ServerFixture> { }

// Starts the Library's main scene in this process, as the start builds it, and drives it like a user.
public static class Lib
{
    public static string TempDir(string what)
    {
        string dir = Path.Combine(Path.GetTempPath(), "library-tests", what + "-" + Guid.NewGuid().ToString("N").Substring(0, 8));
        Directory.CreateDirectory(dir);
        return dir;
    }

    public static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    // server null: offline (the proxy is a closed port). data null: a new data folder.
    public static string Start(ServerFixture server, string data = null, params string[] args)
    {
        Player.Reset();
        data = data ?? TempDir("data");
        Environment.SetEnvironmentVariable("LIBRARY_DATA_PATH", data);
        // Offline means a freshly freed loopback port where nothing listens, so every request
        // fails to connect.
        Environment.SetEnvironmentVariable("LIBRARY_PROXY", server != null ? server.Url : "http://127.0.0.1:" + FreePort());
        Environment.SetEnvironmentVariable("LIBRARY_CERTIFICATE", server?.Certificate);
        // Private statics outlive a start in this process, and clearing them keeps values from an
        // earlier start from carrying over; a renamed field makes GetField return null and this
        // line throw.
        foreach (string name in new[] { "isConnected", "isProWorkstation" })
            typeof(DeviceManager).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        foreach (string name in new[] { "lastUpdateIndex", "lastReminderIndex" })
            typeof(MessageManager).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, -1);
        HomeViewController.BannerIDs = new string[0];
        Player.RegisterScene("Main", Scenes.BuildMain);
        // Everything above is set before Player.Start, so the started scene reads this start's
        // settings.
        Player.Start("Main", args);
        // The returned folder lets a test start again on the same data and check what was kept.
        return data;
    }

    public static string Screen() { return Player.Execute("screen"); }
    public static string Do(string command) { return Player.Execute(command); }

    public static void Until(Func<bool> done, double seconds = 15)
    {
        Assert.True(Player.StepUntil(done, seconds), "timed out; screen:\n" + Screen());
    }

    public static void UntilShown(string text, double seconds = 15) { Until(() => Screen().Contains(text), seconds); }

    // Home with the server's cards.
    public static void StartHome(ServerFixture server, string data = null)
    {
        Start(server, data);
        UntilShown("Card(Clone)");
    }
}

// The Library as its own process, from its start (Startup scene), read through its output.
public sealed class LibraryProcess : IDisposable
{
    readonly Process process;
    readonly StringBuilder output = new StringBuilder();

    public LibraryProcess(ServerFixture server, string data, params string[] args)
    {
        var info = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false };
        info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Library.dll"));
        foreach (string arg in args) info.ArgumentList.Add(arg);
        info.Environment["LIBRARY_DATA_PATH"] = data;
        info.Environment["LIBRARY_PROXY"] = server.Url;
        info.Environment["LIBRARY_CERTIFICATE"] = server.Certificate;
        process = Process.Start(info);
        // Lines arrive on another thread, hence the lock shared with Output; a null Data marks the
        // end of the stream and is skipped.
        process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (output) output.AppendLine(e.Data); };
        process.BeginOutputReadLine();
    }

    public string Output { get { lock (output) return output.ToString(); } }

    public void Send(string command) { process.StandardInput.WriteLine(command); process.StandardInput.Flush(); }

    public bool WaitFor(string text, double seconds = 30)
    {
        var clock = Stopwatch.StartNew();
        while (clock.Elapsed.TotalSeconds < seconds)
        {
            if (Output.Contains(text)) return true;
            Thread.Sleep(50);
        }
        return Output.Contains(text);
    }

    public bool Exited(double seconds = 30) { return process.WaitForExit((int)(seconds * 1000)); }

    public void Dispose()
    {
        if (!process.HasExited) process.Kill(true);
        process.Dispose();
    }
}
