/*
 * Runs the main scene in this process against the shared server and checks it the way a user sees
 * it: each test opens Home and closes the privacy overlay, then clicks, hovers and types by
 * command. Results are read from the text screen dump with substring and regex matches. They are
 * also read from process-wide outputs: the display's current file, opened URLs, the copy buffer
 * and log lines caught by Log.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using HoloPlay;
using UnityEngine;
using Xunit;

[Collection("Library")]
public class HomeTests
{
    readonly ServerFixture server;
    public HomeTests(ServerFixture server) { this.server = server; }

    /// <summary>
    /// Each call adds a handler that is never removed, so it keeps collecting every later log
    /// condition; the lock guards adds made from other threads.
    /// </summary>
    static List<string> Log()
    {
        var lines = new List<string>();
        Application.logMessageReceived += (c, s, t) => { lock (lines) lines.Add(c); };
        return lines;
    }

    /// <summary>
    /// StartHome uses a new data folder, so the first-run privacy overlay appears and is closed
    /// before any test step.
    /// </summary>
    static void Home(ServerFixture server)
    {
        Lib.StartHome(server);
        Lib.UntilShown("DataPrivacy(Clone)");
        Lib.Do("click DataPrivacy(Clone)/CloseButton");
    }

    /// <summary>
    /// The leading space matches a node named Title only, not BannerTitle, whose line reads
    /// "BannerTitle Text".
    /// </summary>
    static bool Shows(string title) { return Lib.Screen().Contains(" Title Text \"" + title + "\""); }

    static int Cards() { return Regex.Matches(Lib.Screen(), "Card\\(Clone\\)").Count; }

    /// <summary>
    /// Group 1 is the quoted banner title; with no banner the match fails and Value is empty, so
    /// Until keeps polling instead of throwing.
    /// </summary>
    static string Banner() { return Regex.Match(Lib.Screen(), "BannerTitle Text \"([^\"]*)\"").Groups[1].Value; }

    [Fact]
    public void HomeShowsCardsAndTheBannerCarousel()
    {
        Home(server);
        Lib.UntilShown("<OrbitGarden-2d.png>");
        string screen = Lib.Screen();
        Assert.Contains("Title Text \"Orbit Garden\"", screen);
        Assert.Contains("Tagline Text \"Grow plants in orbit.\"", screen);
        Assert.Contains("Leap Text \"Leap\"", screen);
        Assert.Contains("Linux Text \"Linux\"", screen);
        Assert.Contains("Hint Text \"Add to My Collection\"", screen);
        Lib.UntilShown("CurrentImage RawImage <OrbitGarden-banner.png>");
        Assert.Equal("Orbit Garden", Banner());

        Lib.Do("click NextButton");
        Assert.Equal("Hand Sculpt", Banner());
        // 305 more steps move the carousel on by itself one item, from Hand Sculpt to Star Map.
        Player.Step(5 * 60 + 5);
        Assert.Equal("Star Map", Banner());

        Lib.Do("hover Banner on");
        Assert.EndsWith("StarMap-3d.png", Display.Current);
        Assert.Contains("HoverHint", Lib.Screen());
        // While the banner is hovered, 360 further steps leave Star Map in place, so hovering
        // holds the carousel.
        Player.Step(6 * 60);
        Assert.Equal("Star Map", Banner());
        Lib.Do("hover Banner off");
        Assert.Null(Display.Current);

        Lib.Do("click MadeWithButton");
        Assert.Contains("https://showcase.example/?filter=quilts", Application.OpenedURLs);
        Lib.Do("click Home(Clone)/RefreshButton");
        Lib.UntilShown("Everything is up-to-date now");
        Lib.Do("click Banner");
        Lib.UntilShown("Info(Clone)");
        Assert.Contains("Title Text \"Star Map\"", Lib.Screen());
    }

    [Fact]
    public void BannerPreviousFromTheFirstWrapsToTheLast()
    {
        Home(server);
        Lib.Until(() => Banner() == "Orbit Garden");
        Lib.Do("click PreviousButton");
        // Previous from the first item wraps to the last, Paper Birds, and Next wraps back.
        Assert.Equal("Paper Birds", Banner());
        Lib.Do("click NextButton");
        Assert.Equal("Orbit Garden", Banner());
    }

    [Fact]
    public void TheFilterShowsOnlyItsKindOfItems()
    {
        Home(server);
        Lib.Do("click InteractiveButton");
        Assert.True(Shows("Orbit Garden"));
        Assert.False(Shows("Deep Reef"));
        Lib.Do("click EverythingButton");
        Assert.True(Shows("Deep Reef"));
        Assert.Equal(20, Cards());
    }

    [Fact]
    public void MoreShowsTheNextPageAndGoesWhenAllAreShown()
    {
        Home(server);
        Lib.UntilShown("LoadMoreButton");
        Assert.Equal(20, Cards());
        Lib.Do("click LoadMoreButton");
        // One click adds 5 cards, from 20 to 25, and with all of them shown the button is removed.
        Lib.Until(() => Cards() == 25);
        Assert.Contains("Title Text \"Aurora\"", Lib.Screen());
        Assert.DoesNotContain("LoadMoreButton", Lib.Screen());
    }

    [Fact]
    public void SearchFindsByTermOrTagAndAnEmptyTermClears()
    {
        Home(server);
        Lib.Do("type Header/SearchField cube");
        Lib.UntilShown("Search(Clone)");
        Lib.Until(() => Cards() == 1);
        Assert.True(Shows("Cube Stack"));
        Lib.Do("type Header/SearchField #art");   // tags only: not Heart Model
        Lib.Until(() => Cards() == 6);
        Assert.False(Shows("Heart Model"));
        // The trailing space types an empty term, which clears the results to no cards.
        Lib.Do("type Header/SearchField ");
        Lib.Until(() => Cards() == 0);

        Lib.Do("resize 600 1000");
        Lib.UntilShown("PortraitHeader");
        Lib.Do("click Footer/SearchButton");
        Lib.Do("type SearchHeader/SearchField reef");
        Lib.UntilShown("Title Text \"Deep Reef\"");
    }

    /// <summary>
    /// The text between the first Info(Clone) and the next BackButton; it throws
    /// IndexOutOfRangeException when no Info view is shown.
    /// </summary>
    static string Info() { return Lib.Screen().Split("Info(Clone)")[1].Split("BackButton")[0]; }

    [Fact]
    public void InfoViewFollowsTheItemsStateSharesAndOnCloseLogsTheView()
    {
        Home(server);
        var log = Log();
        Lib.Do("click Card(Clone)/Preview");
        Player.Step();
        string info = Info();
        Assert.Contains("Title Text \"Orbit Garden\"", info);
        Assert.Contains("Description Text \"Tend a tiny garden circling a planet.\"", info);
        Assert.Contains("Text \"Download\"", info);
        Lib.Do("click CopyLinkButton");
        Assert.Equal("http://library.example/share/1", GUIUtility.systemCopyBuffer);
        Lib.Do("click Info(Clone)/TwitterButton");
        // The share link is percent-encoded inside the opened URL, and sharing also logs
        // ContentShared.
        Assert.Contains("https://twitter.com/intent/tweet?url=http%3A%2F%2Flibrary.example%2Fshare%2F1&text=Orbit%20Garden", Application.OpenedURLs);
        Assert.Contains("[Analytics] ContentShared ID=1", log);

        Lib.Do("click Info(Clone)/BookmarkButton");
        // The slice from Orbit Garden's title to the next card is that card's own text, so a
        // bookmark set in Info shows on the card.
        Assert.Contains("Bookmarked Text \"Bookmarked\"", Lib.Screen().Split(" Title Text \"Orbit Garden\"")[1].Split("Card(Clone)")[0]);
        Lib.Do("click Info(Clone)/ActionButton");
        Assert.Contains("Text \"Downloading\"", Info());
        Lib.UntilShown("is ready!", 30);
        Assert.Contains("Text \"Play\"", Info());
        Lib.Do("click Info(Clone)/BackButton");
        Player.Step();
        Assert.DoesNotContain("Info(Clone)", Lib.Screen());
        // The view is logged only when Info closes, with a duration.
        Assert.Contains(log, l => l.StartsWith("[Analytics] ContentViewed ID=1, duration="));

        Lib.Do("click Card(Clone)/Preview");   // opened again: it shows the item's state
        Player.Step();
        // (.|\n)* lets the match cross lines, and Play must come before Bookmarked.
        Assert.Matches("Text \"Play\"(.|\n)*Bookmarked Text \"Bookmarked\"", Info());
    }

    [Fact]
    public void VideoPlaysAndStopsOnTheDisplayAndHoverShowsThe3DPreview()
    {
        Home(server);
        Lib.Do("hover Card(Clone) on");
        Assert.EndsWith("OrbitGarden-3d.png", Display.Current);
        Lib.Do("hover Card(Clone) off");
        Assert.Null(Display.Current);
        // Under the non-interactive filter the first card is Deep Reef, whose action plays a video
        // on the display.
        Lib.Do("click NonInteractiveButton");
        Lib.Do("click Card(Clone)/ActionButton");
        Assert.EndsWith("DeepReef-3d.mp4", Display.Current);
        Assert.Contains("Text Text \"Stop\"", Lib.Screen());
        Lib.Do("hover Card(Clone) on");
        Lib.Do("hover Card(Clone) off");
        // Hovering while a video plays leaves the video on the display.
        Assert.EndsWith("DeepReef-3d.mp4", Display.Current);
        Lib.Do("click Card(Clone)/ActionButton");
        Assert.Null(Display.Current);

        Lib.Do("type Header/SearchField skull");
        Lib.Until(() => Cards() == 1);
        Lib.Do("click Card(Clone)/ActionButton");
        Lib.Until(() => (Display.Current ?? "").EndsWith("SkullScan-3d.png"));
    }

    [Fact]
    public void AnalyticsLogsNavigationAndTheCarouselLaunch()
    {
        Home(server);
        var log = Log();
        Lib.Do("click InteractiveButton");
        Assert.Contains("[Analytics] ScreenNavigated screenID=1, subscreenID=1", log);
        Lib.Until(() => Banner() == "Orbit Garden");
        Lib.Do("click Banner");
        Assert.Contains("[Analytics] CarouselContentLaunched ID=1", log);
    }
}
