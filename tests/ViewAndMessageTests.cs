/*
 * Calls MessageManager, ViewManager and AudioManager directly in the in-process app and checks
 * both the screen dump and the components found by Message. Messages are followed through style,
 * type, icon, check box and timeout, and the account reminder through its timer and its
 * preference. Escape and Exit are followed through to quitting, sound and mute across restarts on
 * one data folder, and the view stack through push, change and pop.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using MM = MessageManager;
using VT = ViewManager.ViewType;

[Collection("Library")]
public class ViewAndMessageTests
{
    readonly ServerFixture server;
    public ViewAndMessageTests(ServerFixture server) { this.server = server; }

    // The shown message with this title (null: gone).
    static MessageBridge Message(string title)
    {
        MainCanvasBridge canvas = LayoutManager.GetMainCanvasBridge();
        // Both the main and the side message roots are searched; m && uses UnityEngine.Object's
        // bool test, so destroyed messages are skipped.
        return canvas.messageRoot.GetComponentsInChildren<MessageBridge>().Concat(canvas.sideMessageRoot.GetComponentsInChildren<MessageBridge>())
            .FirstOrDefault(m => m && m.titleText.text == title);
    }

    [Fact]
    public void MessagesShowIconColoursButtonsAndCheckBoxAndNonBlockingOnesGoAfter3AndAHalfSeconds()
    {
        Lib.Start(server);
        Player.Step(2);
        bool retried = false;
        // Negative style, blocking, auto type and icon, a primary Retry with a callback, a
        // secondary Later, and a check box whose state goes to the AskDisk preference.
        MM.ShowMessage(MM.MessageStyle.Negative, "Disk full", "Free some space", true, MM.MessageType.Auto, MM.IconType.Auto,
            "Retry", () => retried = true, "Later", null, null, "Don't ask again", "AskDisk");
        MM.ShowMessage(MM.MessageStyle.Positive, "Saved", null, false, MM.MessageType.Side, MM.IconType.HeartIcon);
        Player.Step(1);
        // Removing \r lets the expected multi-line text match whatever line endings the dump uses;
        // the auto icon for the negative style is WarningIcon.
        string screen = Lib.Screen().Replace("\r", "");
        Assert.Contains("IconImage Image <WarningIcon>\n      Title Text \"Disk full\"\n      Message Text \"Free some space\"", screen);
        Assert.Contains("Text Text \"Retry\"", screen);
        Assert.Contains("Text Text \"Later\"", screen);
        Assert.Contains("Toggle Toggle [ ]\n        Label Text \"Don't ask again\"", screen);
        // Compared as Color32, so the byte values must match exactly.
        Assert.Equal(new Color32(46, 125, 50, 224), (Color32)Message("Saved").backgroundImage.color);
        Assert.Equal("HeartIcon", Message("Saved").iconImage.sprite.name);
        Assert.Contains("SideMessages\n    Side Message(Clone)", screen);

        // The non-blocking Saved is still there after 200 steps and gone 20 steps later, while the
        // blocking Disk full stays until it is answered.
        Player.Step(200);
        Assert.NotNull(Message("Saved"));
        Player.Step(20);
        Assert.Null(Message("Saved"));
        Assert.NotNull(Message("Disk full"));
        Message("Disk full").toggle.isOn = true;   // as a click (the version check's alert may share the path)
        // Ticking the box stores 1 under the key passed to ShowMessage.
        Assert.Equal(1, PlayerPrefs.GetInt("AskDisk"));
        Message("Disk full").primaryActionButton.onClick.Invoke();
        Player.Step(1);
        Assert.True(retried);
        Assert.Null(Message("Disk full"));
    }

    // Auto type: Simple without secondary text, Alert with it; a Side message's Auto icon is none; one Update message at a time.
    [Fact]
    public void MessageManagerPicksTheTypeAndKeepsOneUpdateMessage()
    {
        Lib.Start(server);
        Player.Step(2);
        // ShowMessage returns 0 or more when it shows a message, and -1 when an Update message is
        // already up.
        Assert.True(MM.ShowMessage(MM.MessageStyle.Update, "Update 1", null, true) >= 0);
        Assert.Equal(-1, MM.ShowMessage(MM.MessageStyle.Update, "Update 2", null, true));
        MM.ShowMessage(MM.MessageStyle.Neutral, "Plain", "text");
        // With secondary button text and an auto type the message becomes an Alert; Plain, with no
        // buttons, is a Simple message.
        MM.ShowMessage(MM.MessageStyle.Neutral, "Asking", "text", false, MM.MessageType.Auto, MM.IconType.Auto, null, null, "No");
        MM.ShowMessage(MM.MessageStyle.Neutral, "Aside", null, true, MM.MessageType.Side);
        Player.Step(1);
        Assert.Equal("Simple Message(Clone)", Message("Plain").name);
        Assert.Equal("Alert Message(Clone)", Message("Asking").name);
        Assert.Null(Message("Aside").iconImage.sprite);
        Assert.Null(Message("Update 2"));
        // Destroying the Update message frees the single slot, so Update 3 shows.
        MM.DestroyUpdateMessage();
        Player.Step(1);
        Assert.Null(Message("Update 1"));
        Assert.True(MM.ShowMessage(MM.MessageStyle.Update, "Update 3", null, true) >= 0);
    }

    [Fact]
    public void TheAccountReminderComesAfter300SecondsUntilDoNotRemind()
    {
        string data = Lib.Start(server);
        Player.Step(2);
        // After the 290 passed here the reminder is still absent, and 11 more put it past the 300
        // seconds in the test's name.
        Player.Step(1, 290f);
        Assert.DoesNotContain("Create an account now!", Lib.Screen());
        Player.Step(1, 11f);
        Lib.UntilShown("Create an account now!");
        // The title holds a space and a newline exactly as matched here.
        MessageBridge reminder = Message("Make the most out of the Library. \nCreate an account now!");
        Assert.Equal("DISMISS", reminder.secondaryActionButton.GetComponentInChildren<UnityEngine.UI.Text>().text);
        // Ticking Do not remind stores 1 under DoNotRemind, and the primary button then opens the
        // Accounts view.
        reminder.toggle.isOn = true;
        Assert.Equal(1, PlayerPrefs.GetInt("DoNotRemind"));
        reminder.primaryActionButton.onClick.Invoke();
        Assert.Equal(VT.Accounts, ViewManager.GetCurrentView());

        Lib.Start(server, data);
        Player.Step(2);
        // A second start on the same folder runs past 301 and shows no reminder, so the choice was
        // kept.
        Player.Step(1, 301f);
        Player.Step(2);
        Assert.DoesNotContain("Create an account now!", Lib.Screen());
    }

    [Fact]
    public void OfflineShowsCantConnectToInternet()
    {
        // A null server makes the proxy a closed port, so the app cannot connect.
        Lib.Start(null);
        Lib.UntilShown("Title Text \"Can't connect to internet\"");
    }

    // Escape: closes the Info view, else shows Exit; N cancels; Y quits, hides the display and saves the collection.
    [Fact]
    public void EscapeAndTheExitOverlay()
    {
        string data = Lib.Start(server);
        Lib.UntilShown("Card(Clone)");
        Lib.Do("click Card(Clone)/BookmarkButton");
        Lib.Do("click Card(Clone)/Preview");
        Lib.UntilShown("Info(Clone)");
        // The first Escape only closes Info, and the Exit overlay needs a second one.
        Lib.Do("key Escape");
        Player.Step(2);
        Assert.DoesNotContain("Info(Clone)", Lib.Screen());
        Assert.DoesNotContain("Exit(Clone)", Lib.Screen());
        Lib.Do("key Escape");
        Lib.UntilShown("Quit the Library?");
        Lib.Do("key N");
        Player.Step(2);
        Assert.DoesNotContain("Exit(Clone)", Lib.Screen());
        Assert.False(Player.HasQuit);
        Lib.Do("key Escape");
        Player.Step(2);
        Lib.Do("key Y");
        Player.Step(2);
        Assert.True(Player.HasQuit);
        Assert.True(HoloPlay.Display.Hidden);
        // The card bookmarked at the start is in the saved collection.txt in the data folder.
        Assert.Contains("Orbit Garden", File.ReadAllText(Path.Combine(data, "collection.txt")));
    }

    [Fact]
    public void HelpAndDataPrivacyViewsAndThePrivacyPolicyLink()
    {
        Lib.Start(server);
        Lib.UntilShown("DataPrivacy(Clone)");
        Lib.Do("click PrivacyPolicyButton");
        Assert.Contains("https://www.vendor.example/privacy-policy/", Application.OpenedURLs);
        Lib.Do("click \"DataPrivacy(Clone)/CloseButton\"");
        Lib.Do("click Header/HelpButton");
        Player.Step(2);
        string screen = Lib.Screen();
        Assert.Contains("Help(Clone)", screen);
        Assert.DoesNotContain("DataPrivacy(Clone)", screen);
        Assert.DoesNotContain("Home(Clone)", screen);
        Lib.Do("click \"Help(Clone)/BackButton\"");
        Lib.UntilShown("Home(Clone)");
    }

    [Fact]
    public void EachActionPlaysItsSoundAndMuteIsKept()
    {
        string data = Lib.Start(server);
        Lib.UntilShown("Card(Clone)");
        // Do returns the command's output, where each sound shows as an [Audio] line.
        Assert.Contains("[Audio] play Cancel", Lib.Do("click \"DataPrivacy(Clone)/CloseButton\""));
        Assert.Contains("[Audio] play Bookmark", Lib.Do("click Card(Clone)/BookmarkButton"));
        Assert.Contains("[Audio] play Unbookmark", Lib.Do("click Card(Clone)/BookmarkButton"));
        Assert.Contains("[Audio] play Hover", Lib.Do("hover Card(Clone) on"));
        Assert.Contains("[Audio] play Click", Lib.Do("click Header/SearchButton"));
        AudioManager.Mute();

        // The mute set before restarting on the same data folder is in force, down to a zero
        // volume.
        Lib.Start(server, data);
        Assert.True(AudioManager.IsMuted());
        Lib.Do("click Header/SearchButton");
        Assert.Equal(0f, Object.FindObjectOfType<AudioSource>().volume);
        AudioManager.Unmute();
        Lib.Start(server, data);
        Assert.False(AudioManager.IsMuted());
    }

    // The stack: push on top, change replaces the top, pop to the bottom view, pop the last.
    [Fact]
    public void ViewManagerKeepsAStackOfViews()
    {
        Lib.Start(server);
        Lib.Until(() => ViewManager.GetCurrentView() == VT.DataPrivacy);
        ViewManager.PopToBottomScreen();
        Assert.Equal(VT.Home, ViewManager.GetCurrentView());
        ViewManager.PushView(VT.Accounts);
        ViewManager.ChangeToView(VT.Settings);
        Assert.Equal(VT.Settings, ViewManager.GetCurrentView());
        // ChangeToView replaced Accounts on top rather than stacking over it, and Home stays
        // below.
        Assert.False(ViewManager.ContainsView(VT.Accounts));
        Assert.True(ViewManager.ContainsView(VT.Home));
        ViewManager.PushView(VT.Help);
        Player.Step(1);
        string screen = Lib.Screen();
        // Settings is still shown under the pushed Help.
        Assert.True(screen.Contains("Settings(Clone)") && screen.Contains("Help(Clone)") && !screen.Contains("Accounts(Clone)"), screen);
        ViewManager.PopToBottomScreen();
        Player.Step(1);
        screen = Lib.Screen();
        Assert.Equal(VT.Home, ViewManager.GetCurrentView());
        Assert.True(screen.Contains("Home(Clone)") && !screen.Contains("Settings(Clone)") && !screen.Contains("Help(Clone)"), screen);
        ViewManager.PopView();
        // Popping the last view leaves Invalid, and ChangeToView then works on the empty stack.
        Assert.Equal(VT.Invalid, ViewManager.GetCurrentView());
        ViewManager.ChangeToView(VT.About, null, 0);
        Assert.Equal(VT.About, ViewManager.GetCurrentView());
    }
}
