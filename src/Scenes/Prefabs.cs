/*
 * Builds in code the main canvas, cards, messages and views, adding each controller and bridge and
 * assigning the fields and click handlers they use. Navigation buttons and views call into
 * LayoutManager.instance, ViewManager and the controllers' own methods. Views are requested
 * through Player.Prefab under a name with a Portrait suffix for portrait builds, while cards and
 * messages are built fresh on each call. The titles array and the navigation item arrays are
 * indexed by ViewType, so their order must match that enum.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using ViewType = ViewManager.ViewType;

// The prefabs, as the editor would have saved them: only the objects the code looks up or binds.
public static class Prefabs
{
    /// <summary>
    /// BuildView indexes this by (int)ViewType, so entry n is the title of the view with value n; a
    /// view value beyond these 13 entries would throw.
    /// </summary>
    static readonly string[] titles = { "Launch", "Home", "My Collection", "About", "Help", "Settings", "Info", "Loading...",
        "Data privacy", "Accounts", "Search", "Exit", "Memory management" };

    public static GameObject MainCanvas()
    {
        MainCanvasBridge bridge = new GameObject("MainCanvas").AddComponent<MainCanvasBridge>();
        Transform t = bridge.transform;
        bridge.canvasScaler = bridge.gameObject.AddComponent<CanvasScaler>();
        // The scroll view and its content are both 1440 by 810; the views and the hidden More
        // button, which raises LayoutManager's page count, sit inside the content so they scroll
        // together.
        bridge.scrollRect = UIBuilder.Rect(t, "ScrollView", 1440, 810).gameObject.AddComponent<ScrollRect>();
        bridge.scrollRect.content = UIBuilder.Rect(bridge.scrollRect.transform, "Content", 1440, 810);
        bridge.viewRoot = UIBuilder.Obj(bridge.scrollRect.content, "Views").transform;
        bridge.moreButtonObject = UIBuilder.Btn(bridge.scrollRect.content, "LoadMoreButton", "More", LayoutManager.IncrementPageCount).gameObject;
        bridge.moreButtonObject.SetActive(false);

        bridge.headerRoot = UIBuilder.Rect(t, "Header", 1440, 120);
        // Sized to titles.Length so any ViewType can index it; NavigationButtons fills only the
        // slots of views that have a header button and leaves the rest null.
        bridge.navigationBarItems = new NavigationBarItem[titles.Length];
        NavigationButtons(bridge.headerRoot, bridge.navigationBarItems);
        bridge.searchInputField = UIBuilder.Field(bridge.headerRoot, "SearchField");

        bridge.portraitHeaderRoot = UIBuilder.Rect(t, "PortraitHeader", 800, 120);
        UIBuilder.Txt(bridge.portraitHeaderRoot, "Title", "Library");
        bridge.portraitFooterRoot = UIBuilder.Rect(t, "Footer", 800, 120);
        // The portrait footer gets the same buttons, but passing null keeps them out of
        // navigationBarItems, so only the header buttons are ever highlighted.
        NavigationButtons(bridge.portraitFooterRoot, null);
        bridge.upButton = UIBuilder.Btn(t, "UpButton", "Up", LayoutManager.PageUp);
        bridge.downButton = UIBuilder.Btn(t, "DownButton", "Down", LayoutManager.PageDown);

        // Overlay and message roots are added last, so they come after the scroll view and header
        // among the canvas's children and draw above them.
        bridge.overlayRoot = UIBuilder.Obj(t, "Overlay").transform;
        bridge.sideMessageRoot = UIBuilder.Obj(t, "SideMessages").transform;
        bridge.messageRoot = UIBuilder.Obj(t, "Messages").transform;
        return bridge.gameObject;
    }

    /// <summary>
    /// Makes seven buttons whose actions, names and view types share one index; Collection and
    /// Updates both open the library view, with 0 and 1. When items is given, button i's
    /// NavigationBarItem goes into the slot of types[i], e.g. the Search button into
    /// items[(int)ViewType.Search].
    /// </summary>
    static void NavigationButtons(Transform parent, NavigationBarItem[] items)
    {
        UnityAction[] actions =
        {
            () => LayoutManager.instance.OnHomeAreaTouch(),
            () => LayoutManager.instance.OnLibraryAreaTouch(0),
            () => LayoutManager.instance.OnLibraryAreaTouch(1),
            () => LayoutManager.instance.OnSearchAreaTouch(),
            () => LayoutManager.instance.OnMoreOptionsAreaTouch(),
            () => LayoutManager.instance.OnAboutAreaTouch(),
            () => ViewManager.ChangeToView(ViewType.Help),
        };
        string[] names = { "Home", "Collection", "Updates", "Search", "Settings", "About", "Help" };
        ViewType[] types = { ViewType.Home, ViewType.Collection, ViewType.Invalid, ViewType.Search, ViewType.Settings, ViewType.About, ViewType.Help };
        for (int i = 0; i < names.Length; i++)
        {
            Button button = UIBuilder.Btn(parent, names[i] + "Button", names[i], actions[i]);
            // Invalid marks a button without a slot, here only Updates, so that button is never
            // highlighted.
            if (items != null && types[i] != ViewType.Invalid)
            {
                items[(int)types[i]] = button.gameObject.AddComponent<NavigationBarItem>();
            }
        }
    }

    /// <summary>
    /// Builds a grid card. Portrait cards stop after the preview, title, tagline, hidden NEW tag
    /// and compatibility logos; landscape cards also get the description, action and bookmark
    /// buttons, a hidden Update button and a share menu.
    /// </summary>
    public static GameObject Card(bool portrait)
    {
        CardBridge card = new GameObject("Card").AddComponent<CardBridge>();
        Transform t = card.transform;
        card.preview2DImage = UIBuilder.Add<RawImage>(t, "Preview");
        card.cardButton = card.preview2DImage.gameObject.AddComponent<Button>();
        card.titleText = UIBuilder.Txt(t, "Title", "");
        card.taglineText = UIBuilder.Txt(t, "Tagline", "");
        card.newTagObject = UIBuilder.Txt(t, "NewTag", "NEW").gameObject;
        card.newTagObject.SetActive(false);
        CompatibleLogos(card);

        if (portrait)
        {
            return card.gameObject;
        }

        card.descriptionText = UIBuilder.Txt(t, "Description", "");
        ActionAndBookmark(card);
        card.updateButton = UIBuilder.Btn(t, "UpdateButton", "Update");
        card.updateButton.gameObject.SetActive(false);

        // The ... button toggles the share container, which starts inactive; the closure reads
        // card.shareContainerRootObject at click time, so it sees the object assigned on the next
        // line.
        card.moreButtonObject = UIBuilder.Btn(t, "MoreButton", "...", () => card.shareContainerRootObject.SetActive(!card.shareContainerRootObject.activeSelf)).gameObject;
        GameObject share = card.shareContainerRootObject = UIBuilder.Obj(t, "ShareContainer", false);
        card.linkButton = UIBuilder.Btn(share.transform, "LinkButton", "Copy link");
        // Kept in the order of ShareManager.SocialMediaType.
        card.shareButtons = new Button[]
        {
            UIBuilder.Btn(share.transform, "FacebookButton", "Facebook"),
            UIBuilder.Btn(share.transform, "TwitterButton", "Twitter"),
            UIBuilder.Btn(share.transform, "RedditButton", "Reddit"),
        };
        return card.gameObject;
    }

    // The parts of a card that LayoutManager updates, shared by the grid's cards and the Info view's
    static void CompatibleLogos(CardBridge card)
    {
        card.compatibleContainter = UIBuilder.Obj(card.transform, "Compatible");
        Transform logos = UIBuilder.Obj(card.compatibleContainter.transform, "TechLogoContainer").transform;
        foreach (string logo in new string[] { "Leap", "ONLY", "OSX", "Win", "Linux" })
        {
            UIBuilder.Txt(logos, logo, logo);
        }
    }

    /// <summary>
    /// Adds the action button with a hidden progress bar as its child, and a bookmark button with
    /// no label of its own, holding the Bookmarked, Bookmark and Hint texts; both grid cards and
    /// the Info view use this.
    /// </summary>
    static void ActionAndBookmark(CardBridge card)
    {
        card.actionButton = UIBuilder.Btn(card.transform, "ActionButton", "Download");
        card.progressBarImage = UIBuilder.Add<Image>(card.actionButton.transform, "ProgressBar");
        card.progressBarImage.gameObject.SetActive(false);
        card.bookmarkButton = UIBuilder.Btn(card.transform, "BookmarkButton", null);
        card.bookmarkActiveRootObject = UIBuilder.Txt(card.bookmarkButton.transform, "Bookmarked", "Bookmarked").gameObject;
        card.bookmarkInactiveRootObject = UIBuilder.Txt(card.bookmarkButton.transform, "Bookmark", "Bookmark").gameObject;
        card.bookmarkHintText = UIBuilder.Txt(card.bookmarkButton.transform, "Hint", "");
    }

    /// <summary>
    /// Builds a message box; only Side messages get a MultiButton, so a click anywhere on them
    /// raises its onClick. Every type gets an icon, title, text, close, OK and Cancel buttons and a
    /// labelled toggle.
    /// </summary>
    public static GameObject Message(MessageManager.MessageType type)
    {
        MessageBridge message = new GameObject("Message").AddComponent<MessageBridge>();
        Transform t = message.transform;
        message.backgroundImage = message.gameObject.AddComponent<Image>();
        if (type == MessageManager.MessageType.Side)
        {
            message.gameObject.AddComponent<MultiButton>();
        }
        message.iconImage = UIBuilder.Add<Image>(UIBuilder.Obj(t, "Icon").transform, "IconImage");
        message.titleText = UIBuilder.Txt(t, "Title", "");
        message.messageText = UIBuilder.Txt(t, "Message", "");
        message.closeButton = UIBuilder.Btn(t, "CloseButton", "X");
        message.primaryActionButton = UIBuilder.Btn(t, "PrimaryButton", "OK");
        message.secondaryActionButton = UIBuilder.Btn(t, "SecondaryButton", "Cancel");
        message.toggle = UIBuilder.Add<Toggle>(t, "Toggle");
        message.toggleText = UIBuilder.Txt(message.toggle.transform, "Label", "");
        return message.gameObject;
    }

    /// <summary>
    /// Asks Player.Prefab for a view under a name such as "Search Portrait" or "Home", passing the
    /// builder for it; the portrait and landscape builds of one view type get distinct names.
    /// </summary>
    public static GameObject View(ViewType type, bool portrait)
    {
        return Player.Prefab(type + (portrait ? " Portrait" : ""), () => BuildView(type, portrait));
    }

    /// <summary>
    /// Creates the view object named after its type with a Title text from titles, then adds the
    /// controller and children that type needs. Types without a case get a plain ViewController and
    /// a Back button that returns home.
    /// </summary>
    static GameObject BuildView(ViewType type, bool portrait)
    {
        GameObject view = new GameObject(type.ToString());
        Transform t = view.transform;
        Text title = UIBuilder.Txt(t, "Title", titles[(int)type]);
        // Used by the Back buttons of the Help and default cases.
        UnityAction home = () => LayoutManager.instance.OnHomeAreaTouch();
        switch (type)
        {
            case ViewType.Home:
                Home(view.AddComponent<HomeViewController>(), portrait);
                break;
            case ViewType.Collection:
                CollectionViewController collection = view.AddComponent<CollectionViewController>();
                // The tabs are NavigationBarItems on the All and Updates buttons, tab 0 and 1,
                // each holding a count text stored on CollectionAndUpdateDisplay.
                CollectionAndUpdateDisplay display = view.AddComponent<CollectionAndUpdateDisplay>();
                collection.allBar = UIBuilder.Btn(t, "AllTab", "All", () => collection.OnButtonAreaTouch(0)).gameObject.AddComponent<NavigationBarItem>();
                display.collectionCountText = UIBuilder.Txt(collection.allBar.transform, "Count", "0");
                collection.updateBar = UIBuilder.Btn(t, "UpdatesTab", "Updates", () => collection.OnButtonAreaTouch(1)).gameObject.AddComponent<NavigationBarItem>();
                display.updateCountText = UIBuilder.Txt(collection.updateBar.transform, "Count", "0");
                UIBuilder.Btn(t, "RefreshButton", "Refresh", collection.OnRefreshAreaTouch);
                UIBuilder.Btn(t, "BackButton", "Back", collection.OnBackAreaTouch);
                collection.gridRoot = UIBuilder.Grid(t, portrait);
                collection.emptyCollectionHintAreaRoot = UIBuilder.Txt(t, "EmptyCollectionHint", "Your collection is empty").gameObject;
                UIBuilder.Btn(collection.emptyCollectionHintAreaRoot.transform, "BrowseAppsButton", "Browse apps", collection.OnBrowseAppsAreaTouch);
                collection.emptyUpdateHintAreaRoot = UIBuilder.Txt(t, "EmptyUpdateHint", "Everything is up to date").gameObject;
                break;
            case ViewType.Search:
                SearchViewController search = view.AddComponent<SearchViewController>();
                search.titleText = title;
                search.subtitleRootObject = UIBuilder.Txt(t, "Subtitle", "Type #tag to search tags only").gameObject;
                Transform searchHeader = t;
                // A portrait search view has its own header and search field, whose edits feed
                // OnSearchTermChanged. Landscape reuses the main canvas's header field when a main
                // canvas bridge exists and otherwise leaves inputField unset.
                if (portrait)
                {
                    search.fixedHeader = UIBuilder.Obj(t, "SearchHeader");
                    searchHeader = search.fixedHeader.transform;
                    search.inputField = UIBuilder.Field(searchHeader, "SearchField");
                    search.inputField.onValueChanged.AddListener(search.OnSearchTermChanged);
                }
                else if (LayoutManager.GetMainCanvasBridge() != null)
                {
                    search.inputField = LayoutManager.GetMainCanvasBridge().searchInputField;
                }
                // Clear sits in the portrait header, or on the view itself in landscape.
                search.clearButtonRootObject = UIBuilder.Btn(searchHeader, "ClearButton", "Clear", search.OnClear).gameObject;
                search.gridRoot = UIBuilder.Grid(t, portrait);
                search.emptyHintAreaRoot = UIBuilder.Txt(t, "EmptyHint", "No results").gameObject;
                break;
            case ViewType.Info:
                InfoViewController info = view.AddComponent<InfoViewController>();
                info.titleText = title;
                info.taglineText = UIBuilder.Txt(t, "Tagline", "");
                info.descriptionText = UIBuilder.Txt(t, "Description", "");
                // The CardBridge sits on the view object itself and gets only the logos and the
                // action and bookmark parts that InfoViewController's Start updates.
                info.cardBridge = view.AddComponent<CardBridge>();
                CompatibleLogos(info.cardBridge);
                ActionAndBookmark(info.cardBridge);
                info.copyLinkButton = UIBuilder.Btn(t, "CopyLinkButton", "Copy link");
                // InfoViewController casts each index to a SocialMediaType, so slot 0 shares to
                // Facebook, 1 to Twitter and 2 to Reddit.
                info.shareButtons = new Button[]
                {
                    UIBuilder.Btn(t, "FacebookButton", "Facebook"),
                    UIBuilder.Btn(t, "TwitterButton", "Twitter"),
                    UIBuilder.Btn(t, "RedditButton", "Reddit"),
                };
                UIBuilder.Btn(t, "BackButton", "Close", info.OnBackAreaTouch);
                break;
            case ViewType.Exit:
                ExitViewController exit = view.AddComponent<ExitViewController>();
                // Replaces the title taken from titles for this view.
                title.text = "Quit the Library?";
                UIBuilder.Btn(t, "YesButton", "Y", exit.OnQuitAreaTouch);
                UIBuilder.Btn(t, "NoButton", "N", exit.OnBackAreaTouch);
                break;
            case ViewType.DataPrivacy:
                DataPrivacyViewController privacy = view.AddComponent<DataPrivacyViewController>();
                UIBuilder.Txt(t, "Message", "The Library sends anonymous usage data to improve the service.");
                UIBuilder.Btn(t, "PrivacyPolicyButton", "Privacy policy", privacy.OnPrivacyPolicyAreaTouch);
                UIBuilder.Btn(t, "CloseButton", "OK", privacy.OnBackAreaTouch);
                break;
            case ViewType.Accounts:
                UIBuilder.Btn(t, "BackButton", "Back", view.AddComponent<ViewController>().OnBackAreaTouch);
                break;
            case ViewType.Launch:
            case ViewType.Loading:
                view.AddComponent<ViewController>();
                break;
            case ViewType.Help:
                view.AddComponent<HelpViewController>();
                UIBuilder.Btn(t, "BackButton", "Back", home);
                break;
            default:
                view.AddComponent<ViewController>();
                UIBuilder.Btn(t, "BackButton", "Back", home);
                break;
        }
        return view;
    }

    /// <summary>
    /// Builds the home view. In portrait, the three filter buttons and Refresh go into a separate
    /// header object; otherwise they sit on the view itself. The banner is clickable through
    /// ShowInfoView and holds two stacked images, title, description, hover hint and previous and
    /// next buttons.
    /// </summary>
    static void Home(HomeViewController home, bool portrait)
    {
        Transform t = home.transform;
        Transform header = t;
        if (portrait)
        {
            home.fixedHeader = UIBuilder.Obj(t, "HomeHeader");
            header = home.fixedHeader.transform;
        }

        home.bannerRootObject = UIBuilder.Obj(t, "Banner");
        Transform banner = home.bannerRootObject.transform;
        // HoverArea passes pointer enter and exit on the banner to the nearest IHoverable on it or
        // above it.
        home.bannerRootObject.AddComponent<HoverArea>();
        home.bannerRootObject.AddComponent<Button>().onClick.AddListener(home.ShowInfoView);
        // LastImage is added before CurrentImage, so the current image draws on top of the last
        // one.
        home.lastRawImage = UIBuilder.Add<RawImage>(banner, "LastImage");
        home.lastRawImage.gameObject.AddComponent<AspectRatioFitter>();
        home.currentRawImage = UIBuilder.Add<RawImage>(banner, "CurrentImage");
        home.currentRawImage.gameObject.AddComponent<AspectRatioFitter>();
        home.bannerTitleText = UIBuilder.Txt(banner, "BannerTitle", "");
        home.bannerDescriptionText = UIBuilder.Txt(banner, "BannerDescription", "");
        home.hoverContainer = UIBuilder.Txt(banner, "HoverHint", "Showing on your Looking Glass").gameObject;
        UIBuilder.Btn(banner, "PreviousButton", "<", home.GoToPreviousImage);
        UIBuilder.Btn(banner, "NextButton", ">", home.GoToNextImage);

        // Filter index 0, 1 and 2 are Everything, Interactive and Non-interactive.
        home.navigationButtons = new Button[]
        {
            UIBuilder.Btn(header, "EverythingButton", "Everything", () => home.OnNavigationAreaTouch(0)),
            UIBuilder.Btn(header, "InteractiveButton", "Interactive", () => home.OnNavigationAreaTouch(1)),
            UIBuilder.Btn(header, "NonInteractiveButton", "Non-interactive", () => home.OnNavigationAreaTouch(2)),
        };
        UIBuilder.Btn(header, "RefreshButton", "Refresh", home.OnRefreshAreaTouch);
        UIBuilder.Btn(t, "MadeWithButton", "Made with", home.OnMadeWithAreaTouch);
        home.gridRoot = UIBuilder.Grid(t, portrait);
        home.emptyHintAreaRoot = UIBuilder.Txt(t, "EmptyHint", "Nothing to show yet").gameObject;
    }
}
