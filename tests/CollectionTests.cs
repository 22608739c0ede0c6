/*
 * Checks bookmarking from the cards into My Collection, the tab counts and empty hints, the
 * bookmark button's hint text, and that the collection and LayoutManager settings survive a
 * restart on the same data folder. Cards counts the cards in the screen dump, so waits can follow
 * what the collection holds.
 */
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

[Collection("Library")]
public class CollectionTests
{
    readonly ServerFixture server;
    public CollectionTests(ServerFixture server) { this.server = server; }

    /// <summary>
    /// The parentheses are escaped because unescaped they would form a regex group and match "Card"
    /// followed by "Clone".
    /// </summary>
    static int Cards() { return Regex.Matches(Lib.Screen(), "Card\\(Clone\\)").Count; }

    static void OpenCollection()
    {
        Lib.Do("click Header/CollectionButton");
        Lib.UntilShown("Collection(Clone)");
    }

    [Fact]
    public void BookmarkedItemsShowInTheCollectionAndPersistAcrossARestart()
    {
        string data = Lib.Start(server);
        Lib.UntilShown("DataPrivacy(Clone)");
        Lib.Do("click DataPrivacy(Clone)/CloseButton");
        Lib.UntilShown("Card(Clone)");
        Lib.Do("click Card(Clone)/BookmarkButton");
        Assert.Contains("Bookmarked Text \"Bookmarked\"", Lib.Screen());
        OpenCollection();
        Lib.Until(() => Cards() == 1);
        string screen = Lib.Screen();
        Assert.Contains("Title Text \"Orbit Garden\"", screen);
        // The count line lies two lines below the AllTab button line: the pattern allows one whole
        // line in between.
        Assert.Matches("AllTab Button\\n.*\\n\\s+Count Text \"1\"", screen);
        Assert.DoesNotContain("EmptyCollectionHint", screen);
        Lib.Do("click UpdatesTab");
        Lib.Until(() => Cards() == 0);
        Assert.Contains("EmptyUpdateHint Text \"Everything is up to date\"", Lib.Screen());

        Lib.Start(server, data);
        Lib.UntilShown("Card(Clone)");
        OpenCollection();
        Lib.Do("click Collection(Clone)/RefreshButton");
        Lib.Until(() => Cards() == 1);
        Assert.Contains("Title Text \"Orbit Garden\"", Lib.Screen());
        Lib.Do("click Card(Clone)/BookmarkButton");
        Lib.UntilShown("EmptyCollectionHint Text \"Your collection is empty\"");
        Assert.Matches("AllTab Button\\n.*\\n\\s+Count Text \"0\"", Lib.Screen());
    }

    [Fact]
    public void TheBookmarkHintFollowsTheStateAndADownloadedAppCannotBeRemoved()
    {
        Lib.StartHome(server);
        Lib.Do("click Card(Clone)/BookmarkButton");
        Assert.Contains("Hint Text \"Remove from My Collection\"", Lib.Screen());
        Lib.Do("click Card(Clone)/BookmarkButton");
        Assert.Contains("Hint Text \"Add to My Collection\"", Lib.Screen());
        // Starting a download bookmarks the item and disables the bookmark button, whose hint then
        // points to uninstalling.
        Lib.Do("click Card(Clone)/ActionButton");
        string screen = Lib.Screen();
        Assert.Contains("BookmarkButton Button (disabled)", screen);
        Assert.Contains("Hint Text \"Uninstall to remove\"", screen);
        Assert.Contains("Bookmarked Text \"Bookmarked\"", screen);
    }

    [Fact]
    public void SettingsPersistAcrossARestart()
    {
        string data = Lib.Start(server);
        Player.Step(2);
        Assert.True(LayoutManager.KillAppOnInfoClose);
        LayoutManager.SetKillAppOnInfoClose(false);
        LayoutManager.SetHideInfoViewSettingsByID("5", true);
        LayoutManager.SetHideInfoViewSettingsByID("7", true);
        // "7" set on and then off must read false after the restart, so turning a setting off is
        // saved too.
        LayoutManager.SetHideInfoViewSettingsByID("7", false);

        Lib.Start(server, data);
        Player.Step(2);
        Assert.False(LayoutManager.KillAppOnInfoClose);
        Assert.True(LayoutManager.GetHideInfoViewSettingsByID("5"));
        Assert.False(LayoutManager.GetHideInfoViewSettingsByID("7"));
    }
}
