using System.IO;
using UnityEngine;
using Xunit;

[Collection("Library")]
public class StartTests
{
    readonly ServerFixture server;
    public StartTests(ServerFixture server) { this.server = server; }

    [Fact]
    public void HomeShowsTheServersItemsAndThePrivacyOverlayOnFirstRun()
    {
        string data = Lib.Start(server);
        Lib.UntilShown("Card(Clone)");
        Lib.UntilShown("DataPrivacy(Clone)");
        string screen = Lib.Screen();
        Assert.Contains("Home(Clone)", screen);
        Assert.Contains("Orbit Garden", screen);
        Assert.Contains("HomeButton", screen);
    }
}
