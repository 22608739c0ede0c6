/*
 * Checks two kinds of start. In this process, it checks that the privacy overlay shows on a new
 * data folder but not on a second start with the same folder. As two real processes on one folder,
 * it checks that the second passes its deep link to the first and exits.
 */
using UnityEngine;
using Xunit;

[Collection("Library")]
public class StartTests
{
    readonly ServerFixture server;
    public StartTests(ServerFixture server) { this.server = server; }

    [Fact]
    public void HomeShowsTheServersItemsAndThePrivacyOverlayOnFirstRunOnly()
    {
        string data = Lib.Start(server);
        Lib.UntilShown("Card(Clone)");
        Lib.UntilShown("DataPrivacy(Clone)");
        string screen = Lib.Screen();
        Assert.Contains("Home(Clone)", screen);
        Assert.Contains("Orbit Garden", screen);
        Assert.Contains("Header", screen);

        Lib.Start(server, data);
        Lib.UntilShown("Card(Clone)");
        // 30 steps give the overlay time to appear if it were going to.
        Player.Step(30);
        Assert.DoesNotContain("DataPrivacy(Clone)", Lib.Screen());
    }

    // The single instance: a second start hands its deep link to the running one and quits.
    [Fact]
    public void ASecondStartForwardsItsDeepLinkToTheFirstAndQuits()
    {
        string data = Lib.TempDir("data");
        using (var first = new LibraryProcess(server, data, "dranelix://lib/browseritem3"))
        {
            Assert.True(first.WaitFor("load main scene"), first.Output);
            Assert.True(ScreenShows(first, "Deep Reef"), first.Output);
            Assert.Contains("[LookingGlass] screen saver", first.Output);   // what the display shows from the start
            using (var second = new LibraryProcess(server, data, "dranelix://lib/browseritem7"))
            {
                Assert.True(second.Exited(), second.Output);
                // The second process logs the item number it forwards.
                Assert.Contains("sending ipc open 7", second.Output);
            }
            Assert.True(ScreenShows(first, "Star Map"), first.Output);
            first.Send("quit");
            Assert.True(first.Exited());
        }
    }

    // The Info view's title in the latest screen print.
    static bool ScreenShows(LibraryProcess library, string title)
    {
        // Asks for a screen print up to 40 times, 250 ms apart, about 10 seconds in all;
        // FindLastIndex reads only the newest print, and the title must be on the line right after
        // Info(Clone).
        for (int i = 0; i < 40; i++)
        {
            library.Send("screen");
            System.Threading.Thread.Sleep(250);
            string[] lines = library.Output.Split('\n');
            int info = System.Array.FindLastIndex(lines, l => l.Trim() == "Info(Clone)");
            if (info >= 0 && info + 1 < lines.Length && lines[info + 1].Trim() == "Title Text \"" + title + "\"") return true;
        }
        return false;
    }
}
