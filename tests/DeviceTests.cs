/*
 * Covers how the app reacts to display hardware and screen size: plugging in a Looking Glass, a
 * pro-mode argument, the driver's calibration answers, resizes between landscape and portrait,
 * scrolling by key and buttons, deep links and which preview the display shows. Hardware is
 * simulated through environment variables, which With sets around a test and then puts back. One
 * test runs the app as a separate process through LibraryProcess and talks to it by commands; the
 * rest use the in-process Lib and Player.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

[Collection("Library")]
public class DeviceTests
{
    readonly ServerFixture server;
    public DeviceTests(ServerFixture server) { this.server = server; }

    static readonly string[] Settings = { "LIBRARY_JOYSTICKS", "HOLOPLAY_DEVICE", "HOLOPLAY_ERROR" };

    // Runs with the given joysticks / driver settings, restoring them after.
    static void With(string joysticks, string device, string error, Action run)
    {
        // GetEnvironmentVariable gives null for an unset variable and setting null deletes it, so
        // the old state, set or not, comes back; the finally block restores it even when an
        // assertion throws.
        string[] old = Array.ConvertAll(Settings, Environment.GetEnvironmentVariable);
        string[] values = { joysticks, device, error };
        try
        {
            for (int i = 0; i < 3; i++) Environment.SetEnvironmentVariable(Settings[i], values[i]);
            run();
        }
        finally { for (int i = 0; i < 3; i++) Environment.SetEnvironmentVariable(Settings[i], old[i]); }
    }

    static float ScrollY() { return LayoutManager.GetMainCanvasBridge().scrollRect.content.anchoredPosition.y; }

    [Fact]
    public void PluggingInAProWorkstationSwitchesTo800x1280Portrait()
    {
        With(null, null, null, () =>
        {
            Lib.Start(server);
            Lib.UntilShown("No Looking Glass found");
            // The joystick list now names a Looking Glass and the device is pro, and the running
            // app switches to it.
            Environment.SetEnvironmentVariable("LIBRARY_JOYSTICKS", "Gamepad,HoloPlay Looking Glass");
            Environment.SetEnvironmentVariable("HOLOPLAY_DEVICE", "pro");
            Lib.UntilShown("Card Portrait(Clone)");
            Assert.Equal(800, Screen.width);
            Assert.Equal(1280, Screen.height);
            Assert.Equal(ViewManager.OrientationMode.Portrait, ViewManager.GetOrientation());
            Assert.Contains("Home Portrait(Clone)", Lib.Screen());
        });
    }

    [Fact]
    public void ProModeArgumentStartsInPortrait()
    {
        using (var library = new LibraryProcess(server, Lib.TempDir("data"), "-pro-mode", "true"))
        {
            // Up to 30 rounds, each asking the process for a screen dump and waiting for the
            // portrait card in its output.
            for (int i = 0; i < 30 && !library.WaitFor("Card Portrait(Clone)", 1); i++) library.Send("screen");
            Assert.Contains("Home Portrait(Clone)", library.Output);
            library.Send("quit");
            Assert.True(library.Exited());
        }
    }

    [Theory]
    [InlineData("nodriver", null, "No response from driver")]
    [InlineData("standard,nocalibration", null, "No calibration data from Looking Glass")]
    [InlineData("pro", "7", "Error #7 from driver")]
    [InlineData("standard", null, null)]
    public void CalibrationAnswersOfTheDriver(string device, string error, string message)
    {
        With("HoloPlay", device, error, () =>
        {
            Lib.StartHome(server);
            if (message != null) Lib.UntilShown(message);
            else Player.Step(60);
            string screen = Lib.Screen();
            foreach (string m in new[] { "No Looking Glass found", "No calibration data", "from driver", "No response from driver" })
                if (message == null || !message.Contains(m)) Assert.DoesNotContain(m, screen);
            // Calibration answers don't change the layout: it stays 1080 wide and landscape.
            Assert.Equal(1080, Screen.width);
            Assert.Equal(ViewManager.OrientationMode.Landscape, ViewManager.GetOrientation());
        });
    }

    [Fact]
    public void ResizeRebuildsTheViewsForTheOrientation()
    {
        Lib.StartHome(server);
        Lib.Do("resize 800 1280");
        Lib.UntilShown("Card Portrait(Clone)");
        Assert.Equal(ViewManager.OrientationMode.Portrait, ViewManager.GetOrientation());
        Assert.Contains("Home Portrait(Clone)", Lib.Screen());
        Assert.DoesNotContain("Card(Clone)", Lib.Screen());
        Lib.Do("resize 1080 810");
        Lib.UntilShown("Card(Clone)");
        Assert.Equal(ViewManager.OrientationMode.Landscape, ViewManager.GetOrientation());
        Assert.Contains("Home(Clone)", Lib.Screen());
        Assert.DoesNotContain("Card Portrait(Clone)", Lib.Screen());
    }

    [Fact]
    public void DownArrowScrollsInLandscapeAndPagesDownInPortrait()
    {
        Lib.StartHome(server);
        Lib.Do("click \"DataPrivacy(Clone)/CloseButton\"");
        Player.Step(2);
        float y = ScrollY();
        Lib.Do("key DownArrow");
        Player.Step(2);
        float step = ScrollY() - y;
        // One key press in landscape scrolls by step, which must lie between 1 and 50.
        Assert.InRange(step, 1, 50);
        Lib.Do("resize 800 1280");
        Lib.UntilShown("Card Portrait(Clone)");
        y = ScrollY();
        Lib.Do("key DownArrow");
        Player.Step(30);
        // In portrait the same key pages: the move must exceed five landscape steps, so a step of
        // 10 needs more than 50.
        Assert.True(ScrollY() - y > 5 * step, "paged " + (ScrollY() - y));
    }

    [Fact]
    public void PortraitUpAndDownFollowTheScrollAndHomeScrollsBackToTheTop()
    {
        Lib.StartHome(server);
        Lib.Do("resize 800 1280");
        Lib.UntilShown("UpButton Button (disabled)");
        var down = LayoutManager.GetMainCanvasBridge().downButton;
        // Clicks DownButton while it is interactable, one click per check, and stops once it is
        // disabled at the bottom; 60 is passed as the limit.
        Lib.Until(() => { if (down.interactable) Lib.Do("click DownButton"); return !down.interactable; }, 60);
        Assert.Contains("UpButton Button\n", Lib.Screen());
        Lib.Do("click Footer/HomeButton");
        // Home sets the scroll back to 0 at once, while the Up button turns disabled over the
        // following steps.
        Assert.Equal(0, ScrollY());
        Lib.UntilShown("UpButton Button (disabled)");
    }

    [Fact]
    public void DeepLinkAsksTheServerForUnknownIDsAndTellsOfMissingOnes()
    {
        using (var own = new ServerFixture())
        {
            Lib.StartHome(own);
            own.AddLateComet();
            // Item 26 is in none of the app's loaded pages, so the deep link asks the server,
            // which has it since AddLateComet; "999" exists nowhere.
            LGRendererManager.PassDeeplink("26");
            Lib.Until(() => Regex.IsMatch(Lib.Screen(), "Info\\(Clone\\)\\s+Title Text \"Late Comet\""));
            LGRendererManager.PassDeeplink("999");
            Lib.UntilShown("This app is no longer available");
        }
    }

    [Fact]
    public void TheDisplayShowsTheHighestPlayingPriority()
    {
        Lib.Start(server);
        Player.Step(2);
        // Previews with priorities 1, 2 and 0: the highest, 2, is shown, and clearing it falls
        // back to priority 1.
        LayoutManager.ShowPreview("a.mp4", 1);
        LayoutManager.ShowPreview("b.png", 2);
        LayoutManager.ShowPreview("c.png", 0);
        Assert.Equal("b.png", HoloPlay.Display.Current);
        LayoutManager.Clear(2);
        Assert.Equal("a.mp4", HoloPlay.Display.Current);
        LayoutManager.Clear(0);
        Assert.Null(HoloPlay.Display.Current);
    }

    // An answer's items fetch their previews as they arrive, also a copy that a known item keeps out:
    // the known item's image loads when that copy's download ends.
    [Fact]
    public void APreviewFetchedForAnotherCopyOfItsItemShowsOnceThere()
    {
        Lib.StartHome(server);
        Lib.Until(DeviceManager.GetIsInternetConnected);
        DownloadableItem preview = BrowserItemManager.GetBrowserItemByID("1").GetDownloadableItemByPlatformType("2D Preview");
        Lib.Until(() => File.Exists(preview.GetPath(false)));
        // Clears the loaded preview and deletes its file, so the image must be fetched again.
        LGRendererManager.ClearPreview(preview);
        File.Delete(preview.GetPath(false));
        string json = JsonUtility.ToJson(preview);
        JsonUtility.FromJson<DownloadableItem>(json);   // the copy that fetches it
        LGTexture2D image = LGRendererManager.GetImage(JsonUtility.FromJson<DownloadableItem>(json));
        // The image is ready once the copy's download ends and the texture carries the file's
        // name.
        Lib.Until(() => image.texture.name == "OrbitGarden-2d.png");
    }
}
