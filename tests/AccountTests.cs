/*
 * Drives the account flows of AccountsManager and CollectionManager against the shared test
 * server: signing up, logging in, profile and picture updates, password and account changes, and
 * the collection kept on the account across restarts. Each test starts the app through Lib, then
 * calls the static managers and steps frames until their asynchronous answers arrive. Server
 * answers reach the test through the OnServerResponded event. The constructor subscribes to it and
 * Dispose unsubscribes, so each test instance records only its own answers in the list that Ask
 * clears. Tests in the "Library" collection share one ServerFixture and run one after another,
 * since the managers are static.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;
using Status = AccountsManager.Status;
using Sub = CollectionViewController.SubCategory;

[Collection("Library")]
public class AccountTests : IDisposable
{
    readonly ServerFixture server;
    readonly List<Status> answers = new List<Status>();
    /// <summary>
    /// Kept as a field so that Dispose removes the very delegate the constructor added;
    /// unsubscribing a new lambda would match nothing and leave the ended test's handler
    /// subscribed.
    /// </summary>
    readonly AccountsManager.ServerResponded record;

    public AccountTests(ServerFixture server)
    {
        this.server = server;
        record = s => answers.Add(s);
        AccountsManager.OnServerResponded += record;
    }

    public void Dispose() { AccountsManager.OnServerResponded -= record; }

    // Calls, then steps until the server's answers came; the first is the call's.
    Status Ask(Action call, int count = 1)
    {
        answers.Clear();
        call();
        Lib.Until(() => answers.Count >= count);
        return answers[0];
    }

    /// <summary>
    /// Picture bytes for the upload tests; after uploading them the tests wait for a texture of
    /// width 3.
    /// </summary>
    static readonly byte[] Png3x2 = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAMAAAACCAIAAAASFvFNAAAAEElEQVR4nGP4z8AAQQxwFgBB0gX7h/C5SAAAAABJRU5ErkJggg==");

    /// <summary>
    /// A fresh name per call so tests don't reuse an account on the shared server: format "N" gives
    /// 32 hex digits without hyphens, and the first 10 follow "u", eleven characters in all.
    /// </summary>
    static string NewName() { return "u" + Guid.NewGuid().ToString("N").Substring(0, 10); }

    // Logs in (its answer and the collection's), then waits for the profile.
    void LogIn(string user, string password)
    {
        Assert.Equal(Status.success, Ask(() => AccountsManager.LogIn(user, password), 2));
        // The email is the one SignUp registers, user plus "@mail.example", so the wait ends on
        // this user's profile and not one left from an earlier login.
        Lib.Until(() => AccountsManager.ActiveProfile != null && AccountsManager.ActiveProfile.email == user + "@mail.example");
    }

    void SignUp(string user)
    {
        // Every account gets the password "secret1", which the tests log in with.
        Assert.Equal(Status.success, Ask(() => AccountsManager.SignUp(user + "@mail.example", user, "secret1", "")));
    }

    [Fact]
    public void SignUpLogInProfilePictureLogInAgainAtStartAndLogOut()
    {
        string data = Lib.Start(server), user = NewName();
        Player.Step(10);
        SignUp(user);
        // A wrong password gives invalid_credentials and leaves the app logged out.
        Assert.Equal(Status.invalid_credentials, Ask(() => AccountsManager.LogIn(user, "wrong")));
        Assert.False(AccountsManager.IsLoggedIn());
        Environment.SetEnvironmentVariable("LIBRARY_CERTIFICATE", null);   // a server that can't prove it is the accounts service gets no password
        // With the certificate unset the only answer is Status.none, neither a success nor a
        // failure from the server.
        Assert.Equal(Status.none, Ask(() => AccountsManager.LogIn(user, "secret1")));
        // Environment variables are process-wide, so the certificate is put back at once for the
        // logins that follow.
        Environment.SetEnvironmentVariable("LIBRARY_CERTIFICATE", server.Certificate);
        LogIn(user, "secret1");
        Assert.Equal(user, AccountsManager.GetUsername());

        string pic = Path.Combine(data, "me.png");
        File.WriteAllBytes(pic, Png3x2);
        Assert.Equal(Status.success, Ask(() => AccountsManager.UpdateProfile("Me Myself", null, pic, "hi")));
        // The update's answer comes before the picture is loaded back, hence this separate wait
        // for a texture of the uploaded width.
        Lib.Until(() => AccountsManager.ProfilePicTexture != null && AccountsManager.ProfilePicTexture.width == 3);
        Assert.Equal("Me Myself", AccountsManager.ActiveProfile.display_name);
        Assert.True(File.Exists(AccountsManager.GetProfilePicPath()));

        // a restart on the same data logs in again with the saved account: the new session (sessionid cookie) is accepted
        answers.Clear();
        // Restarting on the same data folder: IsLoggedIn is already true on return, while the
        // automatic login's two answers come over the next steps.
        Lib.Start(server, data);
        Assert.True(AccountsManager.IsLoggedIn());
        Lib.Until(() => answers.Count >= 2);
        Assert.Equal(Status.success, answers[0]);
        Assert.Equal(Status.success, Ask(() => AccountsManager.ChangePassword("secret1", "secret2")));
        Assert.Equal(Status.success, Ask(AccountsManager.LogOut));
        Assert.False(AccountsManager.IsLoggedIn());
        // After LogOut a restart on the same data stays logged out, so logging out also drops the
        // saved account.
        Lib.Start(server, data);
        Assert.False(AccountsManager.IsLoggedIn());
    }

    // A picture the server lost or a dropped connection: the profile's next request loads it all the same.
    [Fact]
    public void AProfileRequestThatFailedLetsTheNextOneLoad()
    {
        string data = Lib.Start(server), user = NewName();
        Player.Step(10);
        SignUp(user);
        LogIn(user, "secret1");
        // Restarting on the same data logs in automatically; Ask waits for its two answers, whose
        // status isn't checked here.
        Ask(() => Lib.Start(server, data), 2);   // logged in again at start
        Player.Step(90);
        Assert.Null(AccountsManager.ProfilePicTexture);   // no picture downloaded: the default one (none in the scene) stays

        string pic = Path.Combine(data, "me.png");
        File.WriteAllBytes(pic, Png3x2);
        Assert.Equal(Status.success, Ask(() => AccountsManager.UpdateProfile(null, null, pic, null)));
        Lib.Until(() => AccountsManager.ProfilePicTexture != null && AccountsManager.ProfilePicTexture.width == 3);
        // Removes the picture from the server's data folder, at the name it is stored under, the
        // username plus "_profile_pic.png".
        File.Delete(Path.Combine(server.DataDir, "profile_pics", user + "_profile_pic.png"));
        Assert.Equal(Status.success, Ask(() => AccountsManager.UpdateProfile("Second", null, null, null)));
        // The next profile load finds no picture, and the app's picture path becomes empty.
        Lib.Until(() => AccountsManager.GetProfilePicPath() == "");

        var logs = new List<string>();
        Application.logMessageReceived += (line, trace, type) => logs.Add(line);
        // A proxy on a port nothing listens on makes the request fail, which the app logs as
        // "Cannot connect to destination host" followed by a tab.
        Environment.SetEnvironmentVariable("LIBRARY_PROXY", "http://127.0.0.1:" + Lib.FreePort());
        AccountsManager.RequestProfile();
        Lib.Until(() => logs.Contains("Cannot connect to destination host\t"));
        // With the real proxy back, the next update succeeds and the profile loads, so the failed
        // request left nothing blocking.
        Environment.SetEnvironmentVariable("LIBRARY_PROXY", server.Url);
        Assert.Equal(Status.success, Ask(() => AccountsManager.UpdateProfile("Third", null, null, null)));
        Lib.Until(() => AccountsManager.ActiveProfile.display_name == "Third");
    }

    [Fact]
    public void ResetPasswordVerificationAndDeleteAccount()
    {
        Lib.Start(server);
        Player.Step(10);
        string user = NewName();
        SignUp(user);
        Assert.Equal(Status.success, Ask(() => AccountsManager.ResetPassword(user + "@mail.example")));
        Assert.Equal(Status.success, Ask(() => AccountsManager.CheckVerification(user)));
        Assert.Equal(Status.success, Ask(() => AccountsManager.ResendVerification(user)));
        LogIn(user, "secret1");
        // Deleting the account also ends the session: the app is logged out afterwards.
        Assert.Equal(Status.success, Ask(AccountsManager.DeleteAccount));
        Assert.False(AccountsManager.IsLoggedIn());
    }

    [Fact]
    public void TheCollectionBookmarkedWhileLoggedInComesBackOnAnotherDataFolder()
    {
        // StartHome without a data folder begins on a fresh one, so the bookmark can only come
        // back from the server.
        Lib.StartHome(server);
        string user = NewName();
        SignUp(user);
        LogIn(user, "secret1");
        // Bookmarking while logged in sends the collection to the server, whose answer Ask waits
        // for.
        Assert.Equal(Status.success, Ask(() => Lib.Do("click Card(Clone)/BookmarkButton")));

        Lib.StartHome(server);
        Assert.False(CollectionManager.HasBrowserItem("1"));
        LogIn(user, "secret1");
        // The item returns only once the login has loaded the account's collection.
        Lib.Until(() => CollectionManager.HasBrowserItem("1"));
        Lib.Do("click Header/CollectionButton");
        Lib.Until(() => Lib.Screen().Contains("Collection(Clone)") && Lib.Screen().Contains("Orbit Garden"));
    }

    // An item of the account's collection that no loaded page holds is asked of the server, then shown.
    [Fact]
    public void TheCollectionViewShowsAnAccountsItemThatNoLoadedPageHolds()
    {
        // A server of its own, disposed when the test ends, so the item AddLateComet adds never
        // reaches the shared fixture.
        using var own = new ServerFixture();
        Lib.StartHome(own);
        // Waits until items 25 and 3 are loaded, so the pages are in before item 26 is added on
        // the server.
        Lib.Until(() => BrowserItemManager.GetBrowserItemByID("25") != null && BrowserItemManager.GetBrowserItemByID("3") != null);
        string user = NewName();
        SignUp(user);
        LogIn(user, "secret1");
        own.AddLateComet();
        // Only item 26, Late Comet, is in the account's collection, and no page the app loaded
        // holds it.
        Assert.Equal(Status.success, Ask(() => AccountsManager.UpdateCollection(new[] { "26" })));
        Lib.Do("click Header/CollectionButton");
        Lib.Do("click Collection(Clone)/RefreshButton");
        Lib.UntilShown("Title Text \"Late Comet\"");
    }

    // Add, remove, top and blocked items, and their order, kept across a restart.
    [Fact]
    public void CollectionManagerKeepsItsItemsInOrderAcrossARestart()
    {
        string data = Lib.Start(server);
        Lib.UntilShown("Card(Clone)");
        // The test expects two items: the repeated "2" and the empty id add nothing.
        CollectionManager.AddBrowserItems(new[] { "2", "3", "2", "" });
        Assert.Equal(2, CollectionManager.GetCollectionLength(Sub.MyCollections));
        CollectionManager.AddBrowserItems("4");
        CollectionManager.TopCollectionItem("4");
        CollectionManager.RemoveBrowserItem("3");
        CollectionManager.AddBlockedItems(new[] { "5", "6" });
        CollectionManager.RemoveBlockedItem("5");
        Assert.False(CollectionManager.HasBlockedItem("5"));
        Assert.False(CollectionManager.HasBrowserItem("3"));
        Lib.Do("quit");
        File.Delete(Path.Combine(data, "updates.txt"));   // one file lost: the others still load

        Lib.StartHome(server, data);
        Assert.True(CollectionManager.HasBlockedItem("6"));
        Assert.Equal(3, CollectionManager.GetCollectionLength(Sub.MyCollections));
        Lib.Do("click Header/CollectionButton");
        Lib.Until(() => Lib.Screen().Contains("Collection(Clone)") && Lib.Screen().Contains("Skull Scan") && !Lib.Screen().Contains("Orbit Garden"));
        string screen = Lib.Screen();
        int skull = screen.IndexOf("Skull Scan"), hand = screen.IndexOf("Hand Sculpt"), cube = screen.IndexOf("Cube Stack");
        // Each title's first index in the dump gives the order; a missing title yields -1, which
        // fails skull >= 0 or one of the < comparisons, and the dump is shown when the check
        // fails.
        Assert.True(skull >= 0 && skull < hand && hand < cube, screen);
    }
}
