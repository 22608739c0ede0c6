/*
 * Exercises an item's app from download to launch: verification and unpacking, cancelling,
 * failures on the server or offline, updating to a new version, ending the app when its Info view
 * closes, and fetching again a cached file whose bytes don't match. Tests act through Lib.Do
 * commands and read the result from the text dump that Lib.Screen returns. Helpers build the
 * expected install path, cut the dump down to the Orbit Garden card, reach a running app's process
 * through a private field of LayoutManager and rewrite a server's catalogue. Tests that change the
 * catalogue use a ServerFixture of their own, so the shared one keeps version 1.0.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

[Collection("Library")]
public class AppTests
{
    readonly ServerFixture server;
    public AppTests(ServerFixture server) { this.server = server; }

    const string Action = "click Card(Clone)/ActionButton";   // the first card: Orbit Garden (id 1)

    // An earlier run's update message index would hide this run's update messages
    static string Home(ServerFixture at)
    {
        string data = Lib.Start(at);
        Lib.UntilShown("Card(Clone)");
        // Waiting for the internet check too, since downloads and updates depend on it.
        Lib.Until(DeviceManager.GetIsInternetConnected);
        return data;
    }

    static string App(string data, string version = "1.0")
    {
        // For example version "1.1" gives data/Apps/1/OrbitGarden-1.1-linux/OrbitGarden.x86_64,
        // one folder per version under the item's id.
        return Path.Combine(data, "Apps", "1", "OrbitGarden-" + version + "-linux", "OrbitGarden.x86_64");
    }

    /// <summary>
    /// Takes everything after the Orbit Garden title up to the next "Card(Clone)", that is the rest
    /// of that card's lines; if the title is absent, index 1 throws.
    /// </summary>
    static string Card() { return Lib.Screen().Split(" Title Text \"Orbit Garden\"")[1].Split("Card(Clone)")[0]; }

    static Process Running(string id)
    {
        // runningProcesses is a private instance field, read by reflection; it is keyed by item
        // id, and the indexer throws when that app isn't running.
        var running = (Dictionary<string, Process>)typeof(LayoutManager).GetField("runningProcesses", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(LayoutManager.instance);
        return running[id];
    }

    static void SetVersion(ServerFixture own, string version)
    {
        JsonNode catalogue = JsonNode.Parse(File.ReadAllText(own.Catalogue));
        // Only the first catalogue entry's version changes, and the file is written back as
        // compact JSON.
        catalogue["items"][0]["version"] = version;
        File.WriteAllText(own.Catalogue, catalogue.ToJsonString());
    }

    [Fact]
    public void AnAppIsDownloadedVerifiedUnpackedAndLaunched()
    {
        string data = Home(server);
        Lib.Do(Action);
        string screen = Lib.Screen();
        Assert.Contains("<i>Orbit Garden</i> is downloading", screen);
        Assert.Contains("Text \"Downloading\"\n                ProgressBar", screen);
        Lib.UntilShown("<i>Orbit Garden</i> is ready!");
        Assert.True(File.Exists(App(data)));
        // The zip is gone once unpacked, and the verified key is the id plus the platform.
        Assert.False(File.Exists(Path.Combine(data, "Apps", "1", "OrbitGarden-1.0-linux.zip")));
        Assert.True(DownloadManager.GetVerified("1-linux"));
        Assert.Contains("Text \"Play\"", Card());

        Lib.Do(Action);
        Process app = Running("1");
        Assert.Equal(App(data), app.StartInfo.FileName);
        // While the app runs the display is hidden; the "focus on" command brings it back.
        Assert.True(HoloPlay.Display.Hidden);
        Assert.True(app.WaitForExit(10000));
        Assert.Equal(0, app.ExitCode);
        Lib.Do("focus on");
        Assert.False(HoloPlay.Display.Hidden);
    }

    [Fact]
    public void AnInfoViewOpenedDuringADownloadReadsPlayOnceItEnds()
    {
        Home(server);
        Lib.Do(Action);
        Lib.Do("click Card(Clone)/Preview");   // same frame: its Start sees the download in flight
        Lib.UntilShown("<i>Orbit Garden</i> is ready!");
        Assert.Contains("Text \"Play\"", Lib.Screen().Split("Info(Clone)")[1].Split("BackButton")[0]);
    }

    [Fact]
    public void ClickingWhileDownloadingCancelsAndLeavesNothingBehind()
    {
        string data = Home(server);
        Lib.Do(Action);
        Lib.Do(Action);   // same frame: still in flight
        Assert.Contains("<i>Orbit Garden</i>'s download has been cancelled", Lib.Screen());
        // A predicate that never holds turns this into a plain wait for the given limit, letting
        // the cancel finish before the checks.
        Player.StepUntil(() => false, 1);
        Assert.Contains("Text \"Download\"", Card());
        Assert.False(Directory.Exists(Path.Combine(data, "Apps", "1")));
        // No partial ".part" download is left in the cache folder.
        Assert.DoesNotContain(Directory.GetFiles(DownloadManager.GetCacheDirectoryPath()), f => f.EndsWith(".part"));
        Assert.Equal(0, DownloadManager.NumDownloadingApps);
    }

    [Fact]
    public void FailedDownloadOfflineDownloadAndLaunchFailedAreReported()
    {
        using var own = new ServerFixture();
        string data = Home(own);
        SetVersion(own, "1.1");   // the known 1.0 binary is gone from the server
        Lib.Do(Action);
        Lib.UntilShown("Fails to download <i>Orbit Garden</i>");
        Assert.Contains("Text \"Download\"", Card());
        Assert.False(Directory.Exists(Path.Combine(data, "Apps", "1", "OrbitGarden-1.0-linux")));

        Lib.Start(null, data);   // offline: Home shows the kept answer
        Lib.UntilShown(" Title Text \"Orbit Garden\"");
        Lib.Do(Action);
        Assert.Contains("<i>Orbit Garden</i> download failed!", Lib.Screen());
        Assert.Equal(0, DownloadManager.NumDownloadingApps);

        LayoutManager.instance.LaunchApp(Path.Combine(data, "dataRequests.json"), "1");   // not the item's app
        Assert.Contains("Launch failed", Lib.Screen());
    }

    [Fact]
    public void AnUpdatedBinaryGoesOnTheUpdatesListAndItsUpdateButtonDownloadsIt()
    {
        using var own = new ServerFixture();
        string data = Home(own);
        Lib.Do("click DataPrivacy(Clone)/CloseButton");
        Lib.Do(Action);
        Lib.Until(() => File.Exists(App(data)));
        SetVersion(own, "1.1");
        Lib.Do("click Home(Clone)/RefreshButton");
        Lib.UntilShown("has a new version");
        Player.StepUntil(() => false, 0.5);   // let the refresh's next page land before leaving Home
        Lib.Do("click \"Side Message(Clone)/PrimaryButton\"");   // SEE UPDATES
        Lib.UntilShown("UpdateButton Button");
        Assert.Matches("My Collection(.|\n)*Updates\"\n *Count Text \"1\"(.|\n)*Title Text \"Orbit Garden\"", Lib.Screen());

        // A proxy on an unused port cuts the connection; the test waits until the app reports
        // being offline, then the update is refused and the 1.0 install stays.
        Environment.SetEnvironmentVariable("LIBRARY_PROXY", "http://127.0.0.1:" + Lib.FreePort());
        Lib.Until(() => !DeviceManager.GetIsInternetConnected());
        Lib.Do("click Card(Clone)/UpdateButton");
        Lib.UntilShown("Need internet connection");
        Assert.True(File.Exists(App(data)));

        Environment.SetEnvironmentVariable("LIBRARY_PROXY", own.Url);
        Lib.Until(() => DeviceManager.GetIsInternetConnected());
        Lib.Do("click Card(Clone)/UpdateButton");
        Lib.Until(() => File.Exists(App(data, "1.1")));
        Lib.UntilShown("Everything is up to date");
        // Once the new version is in, the 1.0 folder is removed.
        Assert.False(Directory.Exists(Path.GetDirectoryName(App(data))));
    }

    [Fact]
    public void AFileNotMatchingTheIntegrityHeaderIsDownloadedAgain()
    {
        // A fake cached preview is put in a new data folder before the start, where the app keeps
        // item 2's 2D image.
        string data = Lib.TempDir("data"), png = Path.Combine(data, "Cache", "2", "CubeStack-2d.png");
        Directory.CreateDirectory(Path.GetDirectoryName(png));
        File.WriteAllText(png, "tampered");
        Lib.Start(server, data);
        Lib.Until(() => DownloadManager.GetVerified("2-2d"));
        // The bytes now equal the server's media file, so the tampered file was replaced, not
        // kept.
        Assert.Equal(File.ReadAllBytes(Path.Combine(server.DataDir, "media", "2", "CubeStack-2d.png")), File.ReadAllBytes(png));
    }

    [Fact]
    public void ClosingItsInfoViewEndsARunningAppUnlessTheSettingIsOffAndAResizeIsNoClose()
    {
        string data = Home(server);
        var viewed = new List<string>();
        Application.logMessageReceived += (c, s, t) => { if (c.StartsWith("[Analytics] ContentViewed")) viewed.Add(c); };
        Lib.Do(Action);
        Lib.UntilShown("<i>Orbit Garden</i> is ready!");
        File.WriteAllText(App(data), "#!/bin/sh\nexec sleep 60\n");   // an app that runs until it is ended
        Lib.Do(Action);   // launches it and opens its Info view
        Process app = Running("1");
        Lib.Do("wait 1");
        // A resize rebuilds the views, but neither the app nor the viewing time ends there: no
        // ContentViewed line appears.
        Lib.Do("resize 600 1000");
        Lib.Do("wait 1");
        Assert.Empty(viewed);
        Assert.False(app.HasExited);
        Lib.Do("click \"Info Portrait(Clone)/BackButton\"");
        Player.Step();
        Assert.True(app.WaitForExit(5000));
        Assert.False(HoloPlay.Display.Hidden);
        // The single logged line is read after "duration=" and parsed with the invariant culture,
        // so the decimal point is a dot on any machine.
        Assert.True(float.Parse(Assert.Single(viewed).Split("duration=")[1], CultureInfo.InvariantCulture) > 1.5);   // 1 s before the resize, 1 s after

        LayoutManager.SetKillAppOnInfoClose(false);
        Lib.Do("resize 1080 810");
        Lib.UntilShown("Card(Clone)");
        Lib.Do(Action);
        app = Running("1");
        Lib.Do("click Info(Clone)/BackButton");
        Player.Step(2);
        // With the setting off, closing Info leaves the app running; the test kills it so the
        // sleep doesn't outlive the run.
        Assert.False(app.WaitForExit(500));
        app.Kill();
    }
}
