/*
 * Drives the main browser screen. It builds a grid of cards from an ordered list of browser item
 * IDs and keeps each card's buttons, badges and download state in step with the item data. It also
 * launches, tracks, focuses and kills the programs those items download. Static wrappers forward
 * to the single instance and do nothing, or return 0, -1, null or false, when there is none. Card
 * clicks feed OnInfoAreaTouch, OnBookmark, OnStaticAction and OnInteractiveAction, while downloads
 * wait in downloadingItems, keyed by download path, until a completion handler resolves them.
 * Whether runningProcesses is empty decides, through EvaluateShouldRender, if the LG renderer is
 * shown or hidden.
 */
using System;
using ImaginationOverflow.UniversalDeepLinking;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

using System.Diagnostics;
using Process = System.Diagnostics.Process;
using Debug = UnityEngine.Debug;
using UnityEngine.Events;

/// <summary>
/// The Singleton base supplies the static instance that every static wrapper below checks before
/// forwarding to a private counterpart.
/// </summary>
public class LayoutManager : Singleton<LayoutManager>
{
    #region properties
    /// <summary>
    /// Raised from OnApplicationFocus after Focus is updated, and from LaunchApp after a process
    /// has started.
    /// </summary>
    public delegate void FocusChanged();
    public static event FocusChanged OnFocusChanged;

    public static Color HighlightColor = new Color32(212, 149, 241, 255);
    public GameObject cardPrefab;
    public GameObject portraitCardPrefab;
    public GameObject mainCanvasPrefab;

    /// <summary>
    /// Counts the IDs last given to SetBrowserItemIDs, not the cards created, which can be fewer
    /// when the list runs past the current page count.
    /// </summary>
    public static int BrowserItemCount
    {
        get
        {
            if (instance)
            {
                return instance.browserItemIDs.Length;
            }

            return 0;
        }
    }

    /// <summary>
    /// Mirrors the last value Unity passed to OnApplicationFocus; Awake starts it as true.
    /// </summary>
    public static bool Focus { get; private set; }

    /// <summary>
    /// Loaded in Awake from PlayerPrefs with a default of 1, which reads as true; changed only
    /// through SetKillAppOnInfoClose, which also saves it.
    /// </summary>
    public static bool KillAppOnInfoClose { get; private set; }

    /// <summary>
    /// Starts at 1 in Awake; multiplied by numAppsPerPage, it gives how many cards a layout pass
    /// may create.
    /// </summary>
    public static int NumPages { get; private set; }

    public static Dictionary<String, float> ContentViewBeginTimes = new Dictionary<string, float>();

    public static string ActiveID = null;
    public static float ActiveDuration = 0f;
    /// <summary>
    /// The share buttons set this to the item ID just before logging the shared event and reset it
    /// to null right after, so it is non-null only during that call.
    /// </summary>
    public static string ShareID = null;
    #endregion properties

    #region member variables
    
    /// <summary>
    /// Set in Awake to the screen height, so a held arrow key in landscape scrolls one screen
    /// height per second; at 1080 pixels and 60 fps that is 18 units per frame.
    /// </summary>
    float scrollSpeed;
    private const string killAppOnInfoCloseKey = "KillAppOnInfoClose";
    private const string hideInfoViewSettingsKey = "HideInfoViewSettings";
    /// <summary>
    /// Order defines grid order, and an ID's index here is also the index of its card in
    /// cardBridges.
    /// </summary>
    string[] browserItemIDs = new string[0];
    /// <summary>
    /// Parallel to browserItemIDs by index, sized to NumPages * numAppsPerPage by each layout pass;
    /// slots past the ID count, or for IDs with no known item, stay null.
    /// </summary>
    CardBridge[] cardBridges = new CardBridge[0];
    /// <summary>
    /// Persisted as JSON under hideInfoViewSettingsKey and reloaded in Awake; changes are written
    /// back only when membership actually changes.
    /// </summary>
    static ListWrapper HideInfoViewSettingsIDs = new ListWrapper();
    MainCanvasBridge mainCanvasBridge;
    /// <summary>
    /// True while MoveCoroutine animates; the paging methods ignore requests until it clears, so
    /// holding an arrow key starts one move at a time.
    /// </summary>
    bool isScrolling = false;
    /// <summary>
    /// Holds the most recent ID passed to WaitToLoadInfoView; a non-empty value also means a wait
    /// coroutine is already running.
    /// </summary>
    string savedId;
    /// <summary>
    /// Keyed by DownloadableItem.GetDownloadPath(); first is the item and second is every card that
    /// shows its progress, so one completion updates all of them.
    /// </summary>
    Dictionary<String, Tuple<DownloadableItem, List<CardBridge>>> downloadingItems = new Dictionary<String, Tuple<DownloadableItem, List<CardBridge>>>();
    /// <summary>
    /// Keyed by browser item ID; an entry can outlive its process until OnApplicationFocus prunes
    /// exited ones or the ID is killed or relaunched.
    /// </summary>
    Dictionary<string, Process> runningProcesses = new Dictionary<string, Process>();
    /// <summary>
    /// Reset to 20 when the landscape layout applies with a canvas scaler; together with NumPages
    /// it bounds how many cards are built.
    /// </summary>
    int numAppsPerPage = 20;
    
    #endregion member variables

    #region monobehavior
    void Awake()
    {
        // Without a main canvas prefab, mainCanvasBridge stays null and every UI method below
        // skips its canvas work.
        if (mainCanvasPrefab)
        {
            mainCanvasBridge = Instantiate(mainCanvasPrefab).GetComponent<MainCanvasBridge>();
        }

        UpdateMainCanvasUI();

        scrollSpeed = Screen.height * 1.0f;

        KillAppOnInfoClose = PlayerPrefs.GetInt(killAppOnInfoCloseKey, 1) == 1;

        // With no saved value, the default JSON yields an empty list, so no item hides its info
        // view settings.
        HideInfoViewSettingsIDs = JsonUtility.FromJson<ListWrapper>(PlayerPrefs.GetString(hideInfoViewSettingsKey, "{\"l\":[]}"));

        Focus = true;

        NumPages = 1;
        
        SetActiveNavigationBarItem(ViewManager.ViewType.Invalid);

        // The static event holds a reference to this object, so OnDestroy removes the same handler
        // to keep a destroyed manager from being called.
        DeviceManager.OnLookingGlassConnectionStatusChanged += LookingGlassConnectionChanged;
    }

    void OnDestroy()
    {
        DeviceManager.OnLookingGlassConnectionStatusChanged -= LookingGlassConnectionChanged;
    }

    void Update()
    {
        // Portrait moves by whole pages through the animated PageDown/PageUp, which are requested
        // every frame the key is held but ignored while a move runs; landscape scrolls
        // continuously, only in the Home, Collection and Search views.
        if (mainCanvasBridge != null && mainCanvasBridge.scrollRect != null && mainCanvasBridge.scrollRect.content != null)
        {
            if (ViewManager.GetOrientation() == ViewManager.OrientationMode.Portrait)
            {
                if (Input.GetKey(KeyCode.DownArrow))
                {
                    PageDown();
                }
                else if (Input.GetKey(KeyCode.UpArrow))
                {
                    PageUp();
                }
            }
            else if (ViewManager.GetCurrentView() == ViewManager.ViewType.Home || ViewManager.GetCurrentView() == ViewManager.ViewType.Collection || ViewManager.GetCurrentView() == ViewManager.ViewType.Search)
            {
                if (Input.GetKey(KeyCode.DownArrow))
                {
                    // Multiplying by Vector2.up rebuilds the position with x set to 0, so only the
                    // vertical offset carries over; a larger y shows content further down.
                    mainCanvasBridge.scrollRect.content.anchoredPosition = Vector2.up * (mainCanvasBridge.scrollRect.content.anchoredPosition.y + scrollSpeed * Time.deltaTime);
                }
                else if (Input.GetKey(KeyCode.UpArrow))
                {
                    mainCanvasBridge.scrollRect.content.anchoredPosition = Vector2.up * (mainCanvasBridge.scrollRect.content.anchoredPosition.y - scrollSpeed * Time.deltaTime);
                }
            }
        }
    }

    void OnApplicationFocus(bool focus)
    {
        Focus = focus;

        // Exited processes are gathered first and removed afterwards, because removing from a
        // Dictionary while enumerating its Keys throws.
        List<string> removedIDs = new List<String>();
        foreach (string id in runningProcesses.Keys)
        {
            if (runningProcesses[id] != null && runningProcesses[id].HasExited)
            {
                removedIDs.Add(id);
            }
        }

        for (int i = 0; i < removedIDs.Count; i++)
        {
            runningProcesses.Remove(removedIDs[i]);
        }
        
        // Runs after pruning, so the renderer comes back once the last tracked program has exited
        // and the app regains or loses focus.
        EvaluateShouldRender();
        
        if (LayoutManager.OnFocusChanged != null)
        {
            LayoutManager.OnFocusChanged();
        }
    }
    private void LookingGlassConnectionChanged(bool isConnected)
    {
        EvaluateShouldRender();
    }
    #endregion monobehavior

    #region static functions
    public static void SetBrowserItemIDs(string[] newBrowserItemIDs)
    {
        if (instance)
        {
            // Only stores the IDs, except that null also clears the grid; callers must still call
            // LayoutBrowserItems to rebuild the cards.
            instance.internalSetBrowserItemIDs(newBrowserItemIDs);
        }
    }
    public static void AddFixedHeader(Transform header)
    {
        if (instance)
        {
            instance.internalAddFixedHeader(header);
        }
    }
    public static void UpdateMainCanvasUI()
    {
        if (instance)
        {
            instance.internalUpdateMainCanvasUI();
        }
    }
    public static void LayoutBrowserItems(Transform root)
    {
        if (instance)
        {
            instance.internalLayoutBrowserItems(root);
        }
    }
    
    public static BrowserItem GetBrowserItemByIndex(int index)
    {
        if (instance)
        {
            return instance.internalGetBrowserItemByIndex(index);
        }

        return null;
    }
    public static int GetIndexByBrowserItemID(String id)
    {
        if (instance)
        {
            return instance.internalGetIndexByBrowserItemID(id);
        }

        return -1;
    }
    /// <summary>
    /// Play the given path on the LG renderer; this file uses priority 2 for hover previews and 1
    /// for card actions, and Clear uses 0 or 2 to match.
    /// </summary>
    public static void ShowPreview(string path, int priority)
    {
        LGRendererManager.EnactCommand(LGRendererManager.CommandType.Play, priority, path);
    }
    public static void Clear(int priority)
    {
        LGRendererManager.EnactCommand(LGRendererManager.CommandType.Stop, priority, string.Empty);
    }
    /// <summary>
    /// With updateRender false the renderer is not re-evaluated, which lets LaunchApp replace an
    /// entry and evaluate once afterwards.
    /// </summary>
    public static void KillProcessById(string id, bool updateRender = true)
    {
        if (instance)
        {
            instance.internalKillProcessById(id, updateRender);
        }
    }
    public static bool ProcessIsRunning(string id)
    {
        if (instance)
        {
            return instance.internalProcessIsRunning(id);
        }

        return false;
    }


    public static void FocusOnProcess(String id)
    {
        if (instance)
        {
            instance.internalFocusOnProcess(id);
        }
    }
    public static bool IsProcessConfigurationWindowVisible(String id)
    {
        if (instance)
        {
            return instance.internalIsProcessConfigurationWindowVisible(id);
        }

        return false;
    }

    public static void SetNumPages(int numPages)
    {
        // Only stores the value; IncrementPageCount is the path that also refreshes and
        // re-requests the views.
        NumPages = numPages;
    }
    public static void PageUp()
    {
        if (instance)
        {
            instance.internalPageUp();
        }
    }
    public static void PageDown()
    {
        if (instance)
        {
            instance.internalPageDown();
        }
    }
    public static void IncrementPageCount()
    {
        // Adds one page of capacity and asks ViewManager to refresh and re-request, which leads to
        // a new layout pass with more cards.
        SetNumPages(NumPages + 1);
        ViewManager.Refresh(false);
        ViewManager.Request(false);
    }
    public static MainCanvasBridge GetMainCanvasBridge()
    {
        if (instance)
        {
            return instance.mainCanvasBridge;
        }

        return null;
    }
    

    public static void SetActiveNavigationBarItem(ViewManager.ViewType viewType)
    {
        if (instance && instance.mainCanvasBridge)
        {
            instance.mainCanvasBridge.SetActiveNavigationBarItem(viewType);
        }
    }

    // Descendent views can call the following
    public static void ResetScroll()
    {
        if (instance)
        {
            instance.internalResetScroll();
        }
    }
    /// <summary>
    /// sometimes the views haven't been created, we can use this function to do an internal waiting
    /// </summary>
    /// <param name="id"></param>
    public static void WaitToLoadInfoView(String id)
    {
        if (instance)
        {
            instance.InternalWaitToLoadInfoView(id);
        }
    }
    /// <summary>
    /// Called if a a specific browserItem is wanted to be shown
    /// - It could be definitely in our OS app (from our deep link callback)
    /// - It could be a text that's being typed into the address bar, it might not have been in our OS app yet but DownloadManager should have
    ///     handled it
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public static bool BrowserInfoView(String id)
    {
        if (instance)
        {
            instance.OnInfoAreaTouch(id);
            return true;
        }

        return false;
    }
    
    public static void SetKillAppOnInfoClose(bool newKillAppOnInfoClose)
    {
        KillAppOnInfoClose = newKillAppOnInfoClose;
        // Saved as 1 or 0 so the Awake read, which compares with 1, gets back the same boolean.
        PlayerPrefs.SetInt(killAppOnInfoCloseKey, KillAppOnInfoClose ? 1 : 0);
    }
    public static bool GetHideInfoViewSettingsByID(string id)
    {
        // Null or empty IDs never count as hidden and are never stored.
        if (string.IsNullOrEmpty(id))
        {
            return false;
        }

        return HideInfoViewSettingsIDs.Contains(id);
    }
    public static void SetHideInfoViewSettingsByID(string id, bool hide)
    {
        if (string.IsNullOrEmpty(id))
        {
            return;
        }

        // PlayerPrefs is written only when the list actually gained or lost the ID, so repeated
        // calls with the same value cost nothing.
        bool changed = false;
        if (hide)
        {
            if (!HideInfoViewSettingsIDs.Contains(id))
            {
                HideInfoViewSettingsIDs.Add(id);
                changed = true;
            }
        }
        else if (HideInfoViewSettingsIDs.Contains(id))
        {
            HideInfoViewSettingsIDs.Remove(id);
            changed = true;
        }

        if (changed)
        {
            PlayerPrefs.SetString(hideInfoViewSettingsKey, JsonUtility.ToJson(HideInfoViewSettingsIDs));
        }
    }
    
    
    public static void UpdateStaticUI(string id, CardBridge cardBridge)
    {
        // Handles only "video" and "image" items; cards for any other content type keep whatever
        // action state they already had.
        BrowserItem browserItem = BrowserItemManager.GetBrowserItemByID(id);
        if (browserItem == null || cardBridge == null)
        {
            return;
        }
        if (browserItem.contentType == "video")
        {
            // A video reads as Playing or Downloaded depending on the item's playing flag, which
            // OnStaticAction toggles.
            if (browserItem.GetIsPlaying())
            {
                cardBridge.SetActionState(CardBridge.ActionState.Playing);
            }
            else
            {
                cardBridge.SetActionState(CardBridge.ActionState.Downloaded);
            }
        }
        else if (browserItem.contentType == "image")
        {
            cardBridge.SetActionState(CardBridge.ActionState.Static);
        }
    }
    public static void UpdateInteractiveUI(string id, CardBridge cardBridge = null)
    {
        // With no card given, the grid card at the item's index is used; in portrait that card's
        // action state is set to Invalid and nothing else is updated.
        BrowserItem browserItem = BrowserItemManager.GetBrowserItemByID(id);
        int index = GetIndexByBrowserItemID(id);
        if(cardBridge == null)
        {
            // The bounds check matters because an ID past the current page count has an index but
            // no card slot.
            if(index >= 0 && index < instance.cardBridges.Length)
            {
                cardBridge = instance.cardBridges[index];
            }

            if(cardBridge != null && ViewManager.GetOrientation() == ViewManager.OrientationMode.Portrait)
            {
                cardBridge.SetActionState(CardBridge.ActionState.Invalid);
                return;
            }
        }

        if (browserItem == null || cardBridge == null)
        {
            return;
        }

        // The action state follows the primary item's progress with exact comparisons: 0 is
        // NotDownloaded, 1 is Downloaded or NotSupported if the collection has blocked the item,
        // and anything between is Downloading.
        DownloadableItem downloadableItem = browserItem.GetPrimaryDownloadableItem();
        if (downloadableItem != null)
        {
            float progress = downloadableItem.GetProgress();
            if (progress == 0)
            {
                cardBridge.SetActionState(CardBridge.ActionState.NotDownloaded);
            }
            else if (progress == 1)
            {
                if (CollectionManager.HasBlockedItem(id))
                {
                    cardBridge.SetActionState(CardBridge.ActionState.NotSupported);
                }
                else
                {
                    cardBridge.SetActionState(CardBridge.ActionState.Downloaded);
                }
            }
            else
            {
                cardBridge.SetActionState(CardBridge.ActionState.Downloading);
            }
        }
        else
        {
            // Items with no primary downloadable item cannot be acted on, so the card shows
            // NotAvailable.
            cardBridge.SetActionState(CardBridge.ActionState.NotAvailable);
        }
    }
    public static void UpdateCompatibleUI(CardBridge cardBridge, string id)
    {
        BrowserItem browserItem = null;
        browserItem = BrowserItemManager.GetBrowserItemByID(id);

        if (browserItem == null || cardBridge == null)
        {
            return;
        }

        // The new tag shows only for new items viewed in the My Collections subcategory of the
        // Collection view.
        bool isNew = browserItem.GetIsNew() && ViewManager.GetCurrentView() == ViewManager.ViewType.Collection && CollectionViewController.CurrentSubcategory == CollectionViewController.SubCategory.MyCollections;
        if (cardBridge.newTagObject)
        {
            cardBridge.newTagObject.SetActive(isNew);
        }
        
        // The platform badges are hidden in the update-only collection list, on cards that show
        // the new tag, and in portrait everywhere except the Info view.
        if(   ViewManager.GetCurrentView() == ViewManager.ViewType.Collection && CollectionViewController.CurrentSubcategory == CollectionViewController.SubCategory.UpdateOnly
           || isNew
           || ViewManager.GetOrientation() == ViewManager.OrientationMode.Portrait && ViewManager.GetCurrentView() != ViewManager.ViewType.Info)
        {
            cardBridge.compatibleContainter.SetActive(false);
            return;
        }

        Transform techLogoContainer = cardBridge.compatibleContainter.transform.Find("TechLogoContainer");
        // Without a TechLogoContainer child there is nothing to update, and the container's
        // visibility is left as it was.
        if (techLogoContainer == null) { return; }
        Transform leapTransform = techLogoContainer.Find("Leap");
        if (leapTransform)
        {
            leapTransform.gameObject.SetActive(browserItem.leap_required > 0);
        }

        // Starts from the total number of downloadable items and is decremented for each one that
        // is not an OSX, WIN or LINUX binary, leaving the count of platform builds.
        int numberOfApplications = browserItem.downloadableItems.Length;
        if (numberOfApplications > 0)
        {
            bool hasOSX = false;
            bool hasWin = false;
            bool hasLinux = false;
            for (int i = 0, length = numberOfApplications; i < length; i++)
            {
                if (browserItem.downloadableItems[i].platformType == "OSX Binary")
                {
                    hasOSX = true;
                }
                else if (browserItem.downloadableItems[i].platformType == "WIN Binary")
                {
                    hasWin = true;
                }
                else if (browserItem.downloadableItems[i].platformType == "LINUX Binary")
                {
                    hasLinux = true;
                }
                else
                {
                    // Example: items OSX Binary, 2D Preview and 3D Preview give 3 - 2 = 1, so only
                    // the OSX logo and the ONLY badge show.
                    numberOfApplications--;
                }
            }


            if (numberOfApplications > 0)
            {
                GameObject platformOnlyGameObject = techLogoContainer.Find("ONLY").gameObject;
                if (platformOnlyGameObject)
                {
                    // The ONLY badge marks an item with exactly one platform build.
                    platformOnlyGameObject.SetActive(numberOfApplications == 1);
                }
                GameObject platformOSXGameObject = techLogoContainer.Find("OSX").gameObject;
                GameObject platformWINGameObject = techLogoContainer.Find("Win").gameObject;
                GameObject platformLINUXGameObject = techLogoContainer.Find("Linux").gameObject;

                if (platformOSXGameObject)
                {
                    platformOSXGameObject.SetActive(hasOSX);
                }
                if (platformWINGameObject)
                {
                    platformWINGameObject.SetActive(hasWin);
                }
                if (platformLINUXGameObject)
                {
                    platformLINUXGameObject.SetActive(hasLinux);
                }
                
            }
        }

        // Hidden when the item lists no downloadable items or none of them is a platform binary.
        cardBridge.compatibleContainter.SetActive(numberOfApplications > 0);
    }
    public static void UpdateBookmarkUI(string browserItemID, CardBridge extraCardBridge = null)
    {
        if (string.IsNullOrEmpty(browserItemID))
        {
            return;
        }

        List<CardBridge> cardBridges = new List<CardBridge>();

        // An extra card, such as one outside the grid, is always updated; the grid card only in
        // landscape, because the portrait card is not kept in sync here.
        if (extraCardBridge != null)
        {
            cardBridges.Add(extraCardBridge);
        }

        int index = GetIndexByBrowserItemID(browserItemID);
        if (index >= 0 && index < instance.cardBridges.Length && instance.cardBridges[index] != null && ViewManager.GetOrientation() == ViewManager.OrientationMode.Landscape)
        {
            cardBridges.Add(instance.cardBridges[index]);
        }

        // Bookmark state comes from CollectionManager once and is applied to each collected card.
        bool isBookmarked = CollectionManager.HasBrowserItem(browserItemID);
        for (int i = 0; i < cardBridges.Count; i ++)
        {
            if(cardBridges[i] != null)
            {
                if (cardBridges[i].bookmarkInactiveRootObject != null)
                {
                    cardBridges[i].bookmarkInactiveRootObject.SetActive(!isBookmarked);
                }
                if(cardBridges[i].bookmarkActiveRootObject != null)
                {
                    cardBridges[i].bookmarkActiveRootObject.SetActive(isBookmarked);
                }

                bool isBookmarkable = true;

                BrowserItem browserItem = BrowserItemManager.GetBrowserItemByID(browserItemID);

                // A program with any download progress, partial or complete, cannot be
                // unbookmarked from the card, so its button is disabled and the hint asks for an
                // uninstall instead.
                if (cardBridges[i].bookmarkButton != null && browserItem.contentType == "program")
                {
                    DownloadableItem downloadableItem = browserItem.GetPrimaryDownloadableItem();

                    if ( downloadableItem != null && downloadableItem.GetProgress() > 0)
                    {
                        isBookmarkable = false;
                    }

                    cardBridges[i].bookmarkButton.interactable = isBookmarkable;
                }

                if (cardBridges[i].bookmarkHintText != null)
                {
                    // The hint flips between adding and removing according to the current bookmark
                    // state.
                    if (isBookmarkable)
                              cardBridges[i].bookmarkHintText.text = (isBookmarked ? "Remove from" : "Add to") + " My Collection";
                    else
                              cardBridges[i].bookmarkHintText.text = "Uninstall to remove";
                }

            }


        }
    }

    public static void AddDownloadingItem(DownloadableItem downloadableItem, CardBridge downloadingCardBridge)
    {
        // Wraps the single card in a list so both overloads share the list-based bookkeeping.
        AddDownloadingItem(downloadableItem, new List<CardBridge> { downloadingCardBridge });
    }
    public static void AddDownloadingItem(DownloadableItem downloadableItem, List<CardBridge> downloadingCardBridges)
    {
        if (instance)
        {
            instance.internalAddDownloadingItem(downloadableItem, downloadingCardBridges);
        }
    }
    /// <summary>
    /// The overlay view is like loading and info
    /// Depending on the orientation, they are put into different overlay canvases
    /// </summary>
    /// <param name="viewType"></param>
    public static void ShowOverlayView(ViewManager.ViewType viewType)
    {
        if (instance)
        {
            ViewManager.PushView(viewType, instance.mainCanvasBridge.overlayRoot);
        }
    }
    public static void SetSubCategory(HomeViewController.SubCategory subCategory)
    {
        if (instance)
        {
            instance.internalSetSubCategory(subCategory);
        }
    }
    public static void DownloadNext()
    {
        if (instance)
        {
            // Started as a coroutine so the check runs a frame later, after the current download
            // events have finished.
            instance.StartCoroutine(instance.DoDownloadNext());
        }
    }
    #endregion static functions

    #region  private functions
    // core internal functions for static functions to redirect to 
    private void internalSetBrowserItemIDs(string[] newBrowsterItemIDs)
    {
        // Before the list is replaced, OnTextureDownloaded is detached from the 2D preview item of
        // every current ID, so old items stop calling back into this manager.
        for(int i = 0; i < browserItemIDs.Length; i++)
        {
            BrowserItem browserItem = BrowserItemManager.GetBrowserItemByID(browserItemIDs[i]);
            if (browserItem != null)
            {
                DownloadableItem preview2DDownloadableItem = browserItem.GetDownloadableItemByPlatformType("2D Preview");
                if (preview2DDownloadableItem != null)
                {
                    preview2DDownloadableItem.OnDownloaded -= OnTextureDownloaded;
                }
            }
        }

        // A null list clears the IDs and immediately rebuilds with no root, which destroys all
        // existing cards; a non-null list waits for the next LayoutBrowserItems call.
        if (newBrowsterItemIDs == null)
        {
            browserItemIDs = new string[0];
            LayoutBrowserItems(null);
        }
        else
        {
            browserItemIDs = newBrowsterItemIDs;
        }
    }
    public void internalAddFixedHeader(Transform header)
    {
        // Passing false to SetParent keeps the header's local layout values instead of preserving
        // its world position under the new parent.
        if (mainCanvasBridge != null && mainCanvasBridge.portraitHeaderRoot != null)
        {
            header.SetParent(mainCanvasBridge.portraitHeaderRoot, false);
        }
    }
    public void internalUpdateMainCanvasUI()
    {
        // Portrait and landscape get different scaler settings, scroll listeners and header/footer
        // visibility; this runs from Awake and whenever the static wrapper is called.
        bool isPortrait = ViewManager.GetOrientation() == ViewManager.OrientationMode.Portrait;

        if (mainCanvasBridge != null)
        {
            if (isPortrait)
            {
                if (mainCanvasBridge.canvasScaler != null)
                {
                    // Portrait scales to the device screen size and matches height (1.0), so
                    // vertical units stay fixed across window widths.
                    mainCanvasBridge.canvasScaler.referenceResolution = new Vector2(DeviceManager.PRO_SCREEN_WIDTH, DeviceManager.PRO_SCREEN_HEIGHT);
                    mainCanvasBridge.canvasScaler.matchWidthOrHeight = 1.0f;
                }

                float portraitFooterHeight = 0;
                if (mainCanvasBridge.portraitFooterRoot != null)
                {
                    portraitFooterHeight = mainCanvasBridge.portraitFooterRoot.rect.height;
                }

                if (mainCanvasBridge.scrollRect != null)
                {
                    // Raises the scroll area's bottom edge by the footer height, so the grid is
                    // not drawn under the portrait footer.
                    mainCanvasBridge.scrollRect.GetComponent<RectTransform>().offsetMin = new Vector2(mainCanvasBridge.scrollRect.GetComponent<RectTransform>().offsetMin.x, portraitFooterHeight);
                    // Keeps the up/down buttons' interactable state in step with the scroll
                    // position while in portrait.
                    mainCanvasBridge.scrollRect.onValueChanged.AddListener(ScrollRectValueChanged);
                }
            }
            else
            {
                if (mainCanvasBridge.canvasScaler != null)
                {
                    // Landscape uses a 1440 by 810 reference and matches width (0.0), and resets
                    // the page size to 20 cards.
                    mainCanvasBridge.canvasScaler.referenceResolution = new Vector2(1440, 810);
                    mainCanvasBridge.canvasScaler.matchWidthOrHeight = 0.0f;
                    numAppsPerPage = 20;
                }

                if (mainCanvasBridge.scrollRect != null)
                {
                    // Removes every listener on the scroll rect, including any added by other
                    // code, so ScrollRectValueChanged stops updating the paging buttons.
                    mainCanvasBridge.scrollRect.onValueChanged.RemoveAllListeners();
                }
            }

            if (mainCanvasBridge.headerRoot != null)
            {
                mainCanvasBridge.headerRoot.gameObject.SetActive(!isPortrait);
            }
            
            if (mainCanvasBridge.portraitHeaderRoot != null)
            {
                mainCanvasBridge.portraitHeaderRoot.gameObject.SetActive(isPortrait);
            }

            if (mainCanvasBridge.portraitFooterRoot != null)
            {
                mainCanvasBridge.portraitFooterRoot.gameObject.SetActive(isPortrait);
            }

            if (mainCanvasBridge.upButton != null)
            {
                // Both paging buttons start hidden; the layout pass turns them on in portrait once
                // the content is taller than the viewport.
                mainCanvasBridge.upButton.gameObject.SetActive(false);
            }

            if (mainCanvasBridge.downButton != null)
            {
                mainCanvasBridge.downButton.gameObject.SetActive(false);
            }
        }
    }
    private void ScrollRectValueChanged(Vector2 value)
    {
        if (mainCanvasBridge != null && mainCanvasBridge.scrollRect != null)
        {
            if (mainCanvasBridge.downButton != null)
            {
                // In a ScrollRect, a vertical normalized position of 1 is the top and 0 the
                // bottom, so down stays usable above 0.01 and up below 0.99.
                mainCanvasBridge.downButton.interactable = mainCanvasBridge.scrollRect.normalizedPosition.y > 0.01f;
            }

            if (mainCanvasBridge.upButton != null)
            {
                mainCanvasBridge.upButton.interactable = mainCanvasBridge.scrollRect.normalizedPosition.y < 0.99f;
            }
        }
    }
    private void internalLayoutBrowserItems(Transform root)
    {
        bool showMoreButton = false;
        // Example: NumPages 1 and numAppsPerPage 20 give totalCount 20; with 45 IDs the list is
        // overloaded and only 20 cards are built.
        int totalCount = NumPages * numAppsPerPage;

        bool overloaded = browserItemIDs.Length > totalCount;

        if (ViewManager.GetOrientation() == ViewManager.OrientationMode.Portrait)
        {
            showMoreButton = false;
        }
        else
        {
            // The landscape More button appears only when more IDs exist than the current pages
            // hold; portrait relies on PageDown to add pages instead.
            showMoreButton = overloaded;
        }

        if (mainCanvasBridge != null)
        {
            if (mainCanvasBridge.moreButtonObject != null)
            {
                mainCanvasBridge.moreButtonObject.SetActive(showMoreButton);
            }

            if (mainCanvasBridge.scrollRect != null && mainCanvasBridge.scrollRect.content != null)
            {
                GridLayoutGroup gridLayoutGroup = mainCanvasBridge.scrollRect.content.GetComponentInChildren<GridLayoutGroup>();

                if (gridLayoutGroup != null)
                {
                    int numRows = 1;

                    if (overloaded)
                    {
                        // Rows come from the capped count when overloaded, else from the real
                        // count; example: 20 cards in a 4-column grid give CeilToInt(5.0) = 5
                        // rows, and 22 give 6.
                        numRows = Mathf.CeilToInt(((float)totalCount) / gridLayoutGroup.constraintCount);
                    }
                    else
                    {
                        numRows = Mathf.CeilToInt(((float)browserItemIDs.Length) / gridLayoutGroup.constraintCount);
                    }

                    // The fixed header height grows when a Home view is on the stack, and again
                    // for a Search view in portrait, so the grid sits below them.
                    float headHeight = 222;
                    if (ViewManager.ContainsView(ViewManager.ViewType.Home))
                    {
                        headHeight += 336;
                    }

                    if (ViewManager.GetOrientation() == ViewManager.OrientationMode.Portrait && ViewManager.ContainsView(ViewManager.ViewType.Search))
                    {
                        headHeight += 186;
                    }

                    // Example: Home present, 5 rows, padding.top 20, cell height 300 and spacing
                    // 40 give 558 + 20 + 1500 + 160 = 2238.
                    float contentHeight = headHeight + gridLayoutGroup.padding.top + numRows * gridLayoutGroup.cellSize.y + (numRows - 1) * gridLayoutGroup.spacing.y;

                    mainCanvasBridge.scrollRect.content.sizeDelta = new Vector2(mainCanvasBridge.scrollRect.content.sizeDelta.x, contentHeight);

                    // From here the flag means the content is taller than the viewport, and it now
                    // drives the portrait up/down buttons rather than the More button.
                    showMoreButton = contentHeight > mainCanvasBridge.scrollRect.GetComponent<RectTransform>().rect.height;
                }
            }

            if (ViewManager.GetOrientation() == ViewManager.OrientationMode.Portrait)
            {
                if (mainCanvasBridge.downButton != null)
                {
                    mainCanvasBridge.downButton.gameObject.SetActive(showMoreButton);
                }

                if (mainCanvasBridge.upButton != null)
                {
                    mainCanvasBridge.upButton.gameObject.SetActive(showMoreButton);
                }
            }
        }

        // Listeners are removed before each old card is destroyed so no button callback reaches
        // this manager during teardown.
        for (int i = 0; i < cardBridges.Length; i++)
        {
            if (cardBridges[i] != null)
            {
                cardBridges[i].RemoveAllListeners();
                Destroy(cardBridges[i].gameObject);
            }
        }

        // An empty list leaves an empty card array, and no download chain is started.
        if (browserItemIDs.Length == 0)
        {
            cardBridges = new CardBridge[0];
            return;
        }

        // In download-all mode every rebuild tries to start the next pending download.
        if (DownloadManager.DownloadAll)
        {
            DownloadNext();
        }

        // The array gets totalCount slots even when fewer IDs exist, so later index lookups must
        // check for null.
        cardBridges = new CardBridge[totalCount];

        if (cardPrefab != null)
        {
            // Only IDs within both the page capacity and the list get cards; unknown IDs leave a
            // null slot.
            int minimalCount = Mathf.Min(totalCount, browserItemIDs.Length);
            for (int i = 0; i < minimalCount; i++)
            {
                BrowserItem browserItem = BrowserItemManager.GetBrowserItemByID(browserItemIDs[i]);

                if (browserItem != null)
                {
 
                    DownloadableItem preview2DDownloadableItem = browserItem.GetPrimaryDownloadableItem();

                    // The portrait prefab is used only when it is assigned; otherwise both
                    // orientations share cardPrefab.
                    GameObject cardGameObject = Instantiate(ViewManager.GetOrientation() == ViewManager.OrientationMode.Portrait && portraitCardPrefab != null ? portraitCardPrefab : cardPrefab, root);
                    
                    cardBridges[i] = cardGameObject.GetComponent<CardBridge>();
                    CardBridge cardBridge = cardBridges[i];
                    
                    if (cardBridge != null)
                    {
                        DownloadableItem preview3DDownloadableItem = browserItem.GetDownloadableItemByPlatformType("3D Preview");
                        if (preview3DDownloadableItem != null)
                        {
                            string preview3Dpath = preview3DDownloadableItem.GetPath(false);
                            // The 3D preview path is read once here, so hovering plays the path
                            // that existed when the card was built.
                            cardBridge.onHoverStateChanged.AddListener((bool state) => { this.OnHoverStateChanged(state, preview3Dpath); });
                        }

                        if (cardBridge.titleText != null)
                        {
                            cardBridge.titleText.text = browserItem.displayName;
                        }

                        if (cardBridge.taglineText)
                        {
                            cardBridge.taglineText.text = browserItem.tagline;
                        }

                        if (cardBridge.descriptionText)
                        {
                            cardBridge.descriptionText.text = browserItem.description;
                        }
                        
                        if (cardBridge.compatibleContainter != null)
                        {
                            UpdateCompatibleUI(cardBridge, browserItemIDs[i]);
                        }

                        if (cardBridge.cardButton)
                        {
                            // Each closure below copies its values into locals declared inside the
                            // loop body, because a lambda using browserItemIDs[i] would read the
                            // shared loop variable when clicked, not the index it was built for.
                            string id = browserItem.id;
                            cardBridge.cardButton.onClick.AddListener(() => { OnInfoAreaTouch(id); });
                            cardBridge.cardButton.onClick.AddListener(() => { cardBridge.OnHoverExit(); });
                        }

                        if (cardBridge.linkButton != null)
                        {
                            // The link button copies to the clipboard a fixed web address built
                            // from the item ID.
                            string url = "http://madewith.content-hub.example/app/" + browserItem.id + "/";
                            cardBridge.linkButton.onClick.AddListener(() => { ShareManager.ShareClipboard(url); });
                        }

                        // Share buttons are wired only in landscape and only for items whose
                        // shareable link ShareManager accepts; otherwise the card's more button is
                        // hidden.
                        if (ShareManager.IsValidURL(browserItem.shareableLink) && ViewManager.GetOrientation() == ViewManager.OrientationMode.Landscape)
                        {
                            if (cardBridge.shareButtons.Length > 0)
                            {
                                string shareableLink = browserItem.shareableLink;
                                string comment = browserItem.displayName;
                                string shareID = browserItem.id;
                                for (int j = 0; j < cardBridge.shareButtons.Length; j++)
                                {

                                    // A button's position in shareButtons is cast to the social
                                    // media type, so the array order must match the enum order.
                                    ShareManager.SocialMediaType socialMediaType = (ShareManager.SocialMediaType)j;

                                    if (cardBridge.shareButtons[j] != null)
                                    {
                                        cardBridge.shareButtons[j].onClick.AddListener(() => { ShareManager.Share(socialMediaType, shareableLink, comment); });
                                        cardBridge.shareButtons[j].onClick.AddListener(() => { AudioManager.PlaySoundEffect(AudioManager.SoundEffectType.Click); });
                                        // ShareID is set just for the duration of the log call, so
                                        // it is non-null only while the shared event is logged.
                                        cardBridge.shareButtons[j].onClick.AddListener(() => { ShareID = shareID; AnalyticsManager.LogEvent(AnalyticsManager.AnalyticEvent.ContentShared); ShareID = null; });
                                    }
                                }
                            }
                        }
                        else if (cardBridge.moreButtonObject)
                        {
                            cardBridge.moreButtonObject.SetActive(false);
                        }

                        if (cardBridge.bookmarkButton != null)
                        {
                            // The bookmark button first toggles the bookmark and then refreshes
                            // this card's bookmark visuals, in that order.
                            string id = browserItemIDs[i];
                            cardBridge.bookmarkButton.onClick.AddListener(() => { OnBookmark(id); });
                            cardBridge.bookmarkButton.onClick.AddListener(() => { UpdateBookmarkUI(id); });
                            UpdateBookmarkUI(id);
                        }

                        // Non-program items get play/preview behaviour; programs get download,
                        // launch and update behaviour.
                        if (browserItem.contentType != "program")
                        {
                            string id = browserItem.id;
                            if (cardBridge.actionButton != null)
                            {
                                if (preview2DDownloadableItem != null)
                                {
                                    // Static actions are wired only when the item has a primary
                                    // downloadable item, and each click both toggles playback and
                                    // opens the info view.
                                    cardBridge.actionButton.onClick.AddListener(() => { OnStaticAction(id); });
                                    cardBridge.actionButton.onClick.AddListener(() => { OnInfoAreaTouch(id); });
                                }
                            }

                            UpdateBookmarkUI(id);
                            UpdateStaticUI(id, cardBridge);
                        }
                        else
                        {
                            string id = browserItem.id;
                            if (cardBridge.updateButton != null)
                            {
                                // The update button is shown only while the collection is filtered
                                // to updates; clicking it opens the info view and then starts the
                                // update with this card.
                                bool showUpdate = CollectionViewController.CurrentSubcategory == CollectionViewController.SubCategory.UpdateOnly;
                                cardBridge.updateButton.gameObject.SetActive(showUpdate);
                                cardBridge.updateButton.onClick.AddListener(() => { OnInfoAreaTouch(id); });
                                cardBridge.updateButton.onClick.AddListener(() => { OnUpdateAreaTouch( id, cardBridge); });
                            }

                            UpdateBookmarkUI(id);
                            // Called before the action button is wired, because the state it sets
                            // decides whether the button is interactable below.
                            UpdateInteractiveUI(id);

                            if (preview2DDownloadableItem != null)
                            {
                                // Click order matters: the action runs first, then the action
                                // state and bookmark visuals are refreshed from its result.
                                if (cardBridge.actionButton != null && cardBridge.actionButton.interactable)
                                {
                                    cardBridge.actionButton.onClick.AddListener(() => { OnInteractiveAction(id); });
                                    cardBridge.actionButton.onClick.AddListener(() => { UpdateInteractiveUI(id); });
                                    cardBridge.actionButton.onClick.AddListener(() => { UpdateBookmarkUI(id); });
                                }

                                float progress = preview2DDownloadableItem.GetProgress();
                                // A partly downloaded item rejoins progress tracking; the handler
                                // is removed before it is added so a rebuild never leaves two
                                // subscriptions.
                                if (progress > 0 && progress < 1)
                                {
                                    AddDownloadingItem(preview2DDownloadableItem, cardBridge);
                                    cardBridge.StartActionProgressUpdate(preview2DDownloadableItem);
                                    preview2DDownloadableItem.OnDownloaded -= OnApplicationDownloaded;
                                    preview2DDownloadableItem.OnDownloaded += OnApplicationDownloaded;
                                }
                            }
                        }

                        // The preview texture comes from the item of platform type "2D Preview",
                        // separate from the primary item used for actions above.
                        preview2DDownloadableItem = browserItem.GetDownloadableItemByPlatformType("2D Preview");
                        if (preview2DDownloadableItem != null)
                        {
                            cardBridge.SetPreview2D(LGRendererManager.GetImage(preview2DDownloadableItem));
                        }
                    }
                }
            }
        }
    }
    private BrowserItem internalGetBrowserItemByIndex(int index)
    {
        // Out-of-range indexes, including negatives, return null rather than throwing.
        if (index >= 0 && index < browserItemIDs.Length)
        {
            return BrowserItemManager.GetBrowserItemByID(browserItemIDs[index]);
        }

        return null;
    }
    private int internalGetIndexByBrowserItemID(string id)
    {
        // A linear scan that returns the first match; null or empty entries never match, so
        // searching for null or "" returns -1.
        for (int i = 0; i < browserItemIDs.Length; i++)
        {
            string tempID = browserItemIDs[i];
            if (!string.IsNullOrEmpty(tempID) && tempID == id)
            {
                return i;
            }
        }

        return -1;
    }
    private void internalKillProcessById(string id, bool updateRender)
    {
        // A missing or null entry makes this a no-op and leaves the renderer untouched.
        if (runningProcesses.ContainsKey(id) && runningProcesses[id] != null)
        {
            if (!runningProcesses[id].HasExited)
            {
                // A responsive process is first asked to close its main window; it is killed only
                // when that request fails, or at once when it is not responding.
                if (runningProcesses[id].Responding)
                {
                    if (!runningProcesses[id].CloseMainWindow())
                    {
                        runningProcesses[id].Kill();
                    }
                }
                else
                {
                    runningProcesses[id].Kill();
                }
            }

            // The entry is removed even when the process had already exited, so a stale record
            // does not keep the renderer hidden.
            runningProcesses.Remove(id);

            if (updateRender)
            {
                EvaluateShouldRender();
            }
        }
    }
    private bool internalProcessIsRunning(string id)
    {
        if (runningProcesses.ContainsKey(id) && runningProcesses[id] != null && !runningProcesses[id].HasExited)
        {
            return true;
        }

        return false;
    }

    private void internalFocusOnProcess(String id)
    {
        if (runningProcesses.ContainsKey(id) && runningProcesses[id] != null && !runningProcesses[id].HasExited)
        {
            // Reopens the process by ID and refreshes it to get a current ProcessName; this handle
            // is disposed at the end, while the stored one stays.
            Process lRunningProcess = Process.GetProcessById(runningProcesses[id].Id);
            lRunningProcess.Refresh();
            // Candidate window titles are tried in a fixed order, process name, display name and
            // then window_name, with each " Configuration" title asked for before the plain one.
            FocusUtility.ShowWindowByName(lRunningProcess.ProcessName + " Configuration");
            FocusUtility.ShowWindowByName(lRunningProcess.ProcessName);
            BrowserItem lBrowserItem = BrowserItemManager.GetBrowserItemByID(id);

            if (lBrowserItem != null)
            {
                FocusUtility.ShowWindowByName(lBrowserItem.displayName + " Configuration");
                FocusUtility.ShowWindowByName(lBrowserItem.displayName);

                if (!String.IsNullOrEmpty(lBrowserItem.window_name))
                {
                    FocusUtility.ShowWindowByName(lBrowserItem.window_name + " Configuration");
                    FocusUtility.ShowWindowByName(lBrowserItem.window_name);
                }
            }
            lRunningProcess.Dispose();
        }
    }
    private bool internalIsProcessConfigurationWindowVisible(String id)
    {
        if (runningProcesses.ContainsKey(id) && runningProcesses[id] != null && !runningProcesses[id].HasExited)
        {
            string processName = null;
            // Reading ProcessName can throw when the process ends between the checks above and
            // this read, which is treated as no visible window.
            try
            {
                processName = runningProcesses[id].ProcessName;
            }
            catch
            { 
                processName = null;
            }

            if (processName != null)
            {
                return FocusUtility.IsWindowVisible(processName + " Configuration");
            }
        }

        return false;
    }

    // bring page up a little bit
    private void internalPageUp()
    {
        if (mainCanvasBridge != null && mainCanvasBridge.scrollRect != null && mainCanvasBridge.scrollRect.content != null && !isScrolling)
        {
            // The step is the viewport height minus any portrait header, less 30 units so part of
            // the previous page stays visible.
            float scrollRectHeight = mainCanvasBridge.scrollRect.GetComponent<RectTransform>().rect.height;

            if (mainCanvasBridge.portraitHeaderRoot != null)
            {
                scrollRectHeight -= mainCanvasBridge.portraitHeaderRoot.rect.height;
            }

            float target = mainCanvasBridge.scrollRect.content.anchoredPosition.y - (scrollRectHeight - 30);

            // Example: at y 100 with an 800-unit viewport and no header, the target is 100 - 770 =
            // -670, which is snapped to the top at 0; anything at or below 5 snaps too.
            if(5 >= target)
            {
                target = 0;
            }

            StartCoroutine(MoveCoroutine(target));
        }
    }
    // bring page down a little bit
    private void internalPageDown()
    {
        if (mainCanvasBridge != null && mainCanvasBridge.scrollRect != null && mainCanvasBridge.scrollRect.content != null && !isScrolling)
        {
            float scrollRectHeight = mainCanvasBridge.scrollRect.GetComponent<RectTransform>().rect.height;
            // The largest scroll offset, content height minus viewport height, taken before the
            // header is subtracted from the step.
            float contentStaticHeight = mainCanvasBridge.scrollRect.content.rect.height - scrollRectHeight;

            if (mainCanvasBridge.portraitHeaderRoot)
            {
                scrollRectHeight -= mainCanvasBridge.portraitHeaderRoot.rect.height;
            }

            float target = mainCanvasBridge.scrollRect.content.anchoredPosition.y + (scrollRectHeight - 30);
            // Within 5 units of the end, more pages are added if more IDs remain, and the target
            // is left past the current end; otherwise the target is clamped to the end.
            if(contentStaticHeight - 5 <= target)
            {
                int totalCount = NumPages * numAppsPerPage;

                bool overloaded = browserItemIDs.Length > totalCount;

                if (overloaded)
                {
                    // Raises the page count and refreshes the views, which rebuilds the grid with
                    // more cards so the pending move has room.
                    IncrementPageCount();
                }
                else
                {
                    target = contentStaticHeight;
                }
            }

            StartCoroutine(MoveCoroutine(target));
        }
    }
    private IEnumerator MoveCoroutine(float posY)
    {
        if(mainCanvasBridge == null || mainCanvasBridge.scrollRect == null)
        {
            yield break;
        }

        float progress = 0;
        // The start position is captured once, so the move runs from where the content was to posY
        // regardless of input during the animation.
        Vector2 moveTarget = mainCanvasBridge.scrollRect.content.anchoredPosition;
        Vector2 tempTarget = Vector2.up * posY;
        // duration is 300ms
        float moveDuration = 300 * 0.001f;

        // Set before the first frame and cleared after the last, so paging requests made meanwhile
        // are dropped.
        isScrolling = true;

        while (progress < moveDuration)
        {
            progress += Time.deltaTime;
            // Vector3.Lerp clamps t to 1, so the last frame lands exactly on the target even when
            // progress passes 0.3 seconds.
            mainCanvasBridge.scrollRect.content.anchoredPosition = Vector3.Lerp(moveTarget, tempTarget, progress / moveDuration);
            yield return null;
        }

        isScrolling = false;
    }
    private void OnHoverStateChanged(bool state, string path)
    {
        // Hovering in plays the card's 3D preview at priority 2 with a sound; hovering out clears
        // priority 2 and shows the screen saver.
        if (state)
        {
            ShowPreview(path, 2);
            AudioManager.PlaySoundEffect(AudioManager.SoundEffectType.Hover);
        }
        else
        {
            OnClear();
            LGRendererManager.ShowScreenSaver();
        }
    }
    private void internalAddDownloadingItem(DownloadableItem downloadableItem, List<CardBridge> downloadingCardBridges)
    {
        // A second request for a path already tracked adds its cards to the existing list instead
        // of replacing the item.
        if (downloadingItems.ContainsKey(downloadableItem.GetDownloadPath()))
        {
            downloadingItems[downloadableItem.GetDownloadPath()].second.AddRange(downloadingCardBridges);
        }
        else
        {
            downloadingItems.Add(downloadableItem.GetDownloadPath(), new Tuple<DownloadableItem, List<CardBridge>>(downloadableItem, downloadingCardBridges));
        }
    }
    private void internalSetSubCategory(HomeViewController.SubCategory subCategory)
    {
        // Example: with the Interactive filter only "program" cards stay active, and
        // NonInteractive keeps "video" and "image"; Everything, or an unknown item, stays visible.
        for (int i = 0; i < cardBridges.Length; i++)
        {
            bool visible = true;
            BrowserItem browserItem = null;
            if (i < browserItemIDs.Length)
            {
                browserItem = BrowserItemManager.GetBrowserItemByID(browserItemIDs[i]);
            }

            if (browserItem != null && subCategory != HomeViewController.SubCategory.Everything)
            {
                visible = subCategory == HomeViewController.SubCategory.Interactive && browserItem.contentType == "program"
                       || subCategory == HomeViewController.SubCategory.NonInteractive && (browserItem.contentType == "video" || browserItem.contentType == "image");
            }

            if (cardBridges[i] != null)
            {
                cardBridges[i].gameObject.SetActive(visible);
            }
        }
    }
    IEnumerator DoDownloadNext()
    {
        // Waits one frame so a download that has just finished is no longer counted as in
        // progress.
        yield return null;
        // Starts at most one download per call, the first listed item whose primary item has no
        // progress; its completion calls DownloadNext again, continuing the chain.
        if (DownloadManager.NumDownloadingApps == 0)
        {
            for (int i = 0; i < browserItemIDs.Length; i++)
            {
                BrowserItem browserItem = BrowserItemManager.GetBrowserItemByID(browserItemIDs[i]);
                if (browserItem != null)
                {
                    DownloadableItem preview2DDownloadableItem = browserItem.GetPrimaryDownloadableItem();
                    if (preview2DDownloadableItem != null)
                    {

                        if (preview2DDownloadableItem.GetProgress() == 0)
                        {
                            OnInteractiveAction(browserItem.id);
                            break;
                        }
                    }
                }
            }
        }
    }
    public void OnTextureDownloaded(string path)
    {
        // Every card waiting on this path gets the new preview image, then the handler is detached
        // and the entry removed so it fires once.
        if (downloadingItems.ContainsKey(path))
        {
            downloadingItems[path].first.OnDownloaded -= OnTextureDownloaded;
            List<CardBridge> list = downloadingItems[path].second;
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i] != null)
                {
                    list[i].SetPreview2D(LGRendererManager.GetImage(downloadingItems[path].first));
                }
            }

            downloadingItems.Remove(path);
        }
    }
    private void OnApplicationDownloaded(string path)
    {
        // A path that is not tracked skips straight to the download-all step and the completion
        // sound.
        if (downloadingItems.ContainsKey(path))
        {
            DownloadableItem downloadableItem = downloadingItems[path].first;
            downloadableItem.OnDownloaded -= OnApplicationDownloaded;
            
            // The downloadable item stores its owning browser item's ID, which is used to look the
            // item up.
            BrowserItem browserItem = BrowserItemManager.GetBrowserItemByID(downloadableItem.browserItem);

            string formatedDisplayName = "<i>" + browserItem.displayName + "</i>";
            string id = browserItem.id;

            // The version is too low when a minimum is set and compareVersion ranks the item's
            // version below it.
            bool isVersionTooLow = !string.IsNullOrEmpty(browserItem.min_support) && VersionManager.compareVersion(browserItem.version, browserItem.min_support) < 0;

            // An item that meets its minimum version is removed from the blocked list so its card
            // can leave NotSupported.
            if (!isVersionTooLow && CollectionManager.HasBlockedItem(id))
            {
                CollectionManager.RemoveBlockedItem(id);
            }

            // True when the item did not reach full progress; the branches below treat that case
            // as a failed download.
            bool succeeded = downloadableItem.GetProgress() < 1;

            for (int i = 0; i < downloadingItems[path].second.Count; i ++)
            {
                if(downloadingItems[path].second[i] != null) 
                {
                    // Each waiting card shows NotSupported for a low version, NotDownloaded for an
                    // incomplete download, and Downloaded otherwise.
                    CardBridge.ActionState actionState = isVersionTooLow ? CardBridge.ActionState.NotSupported : (succeeded ? CardBridge.ActionState.NotDownloaded : CardBridge.ActionState.Downloaded);
                    downloadingItems[path].second[i].SetActionState(actionState);
                    UpdateCompatibleUI(downloadingItems[path].second[i], id);
                }
            }

            // The entry is removed before any message is shown, so a later download of the same
            // path starts fresh.
            downloadingItems.Remove(path);
            Debug.Log("down load fails? " + succeeded);
            if (succeeded)
            {
                AudioManager.PlaySoundEffect(AudioManager.SoundEffectType.DownloadCancel);
                MessageManager.ShowMessage(MessageManager.MessageStyle.Negative, "Fails to download " + formatedDisplayName, null, true, MessageManager.MessageType.Simple, MessageManager.IconType.WarningIcon);
                // An incomplete download returns here, so it neither continues the download-all
                // chain nor plays the completion sound.
                return;
            }
            else
            {
                // A completed download is decompressed, marked new and moved to the top of the
                // collection; the message's action opens the info view.
                downloadableItem.Decompress();
                browserItem.SetIsNew(true);
                CollectionManager.TopCollectionItem(id);
                MessageManager.ShowMessage(MessageManager.MessageStyle.Positive, formatedDisplayName + " is ready!", null, false, MessageManager.MessageType.Side, MessageManager.IconType.UpdateArrow, null, () => { this.OnInfoAreaTouch(id); });
                Debug.Log(formatedDisplayName + " is ready");
                
            }
        }

        if (DownloadManager.DownloadAll)
        {
            DownloadNext();
        }

        AudioManager.PlaySoundEffect(AudioManager.SoundEffectType.DownloadComplete);
    }
    private void EvaluateShouldRender()
    {
        // Any tracked entry, even one whose process has since exited, hides the renderer; the
        // int.MaxValue priority is passed with both commands.
        if (runningProcesses.Keys.Count > 0)
        {
            LGRendererManager.EnactCommand(LGRendererManager.CommandType.Hide, int.MaxValue, string.Empty);
        }
        else
        {
            LGRendererManager.EnactCommand(LGRendererManager.CommandType.Show, int.MaxValue, string.Empty);
        }
    }
    public void OnBookmark(string browserItemID, bool isBookMarkOnly = false)
    {
        
        // The display name is wrapped in italic rich-text tags for the side messages.
        string formatedDisplayName = "<i>" + BrowserItemManager.GetBrowserItemByID(browserItemID).displayName + "</i>";
        if (CollectionManager.HasBrowserItem(browserItemID))
        {

            // With isBookMarkOnly set an existing bookmark is kept, which lets a download bookmark
            // its item without ever removing it.
            if (!isBookMarkOnly)
            {
                Debug.Log("unbookmark:" + browserItemID);
                CollectionManager.RemoveBrowserItem(browserItemID);
                MessageManager.ShowMessage(MessageManager.MessageStyle.Neutral, formatedDisplayName + " has been removed from your collections", null, false, MessageManager.MessageType.Side);
                AudioManager.PlaySoundEffect(AudioManager.SoundEffectType.Unbookmark);
            }
        }
        else
        {

            CollectionManager.AddBrowserItems(browserItemID, true);
            Debug.Log("bookmark:" + browserItemID);

            // The added-message action opens the Collection view at subcategory index 0.
            MessageManager.ShowMessage(MessageManager.MessageStyle.Positive, formatedDisplayName + " has been added to your collections!", null, false, MessageManager.MessageType.Side, MessageManager.IconType.None, null, () => { this.OnLibraryAreaTouch(0); });

            AudioManager.PlaySoundEffect(AudioManager.SoundEffectType.Bookmark);
        }
    }
    public void OnStaticAction(string id)
    {
        BrowserItem browserItem = null;
        CardBridge cardBridge = null;
        browserItem = BrowserItemManager.GetBrowserItemByID(id);

        int index = GetIndexByBrowserItemID(id);
        // The card is looked up by index only to refresh its state at the end; it may be null
        // without affecting playback.
        if(index >= 0 && index < cardBridges.Length)
        {
            cardBridge = cardBridges[index];
        }

        if (browserItem != null)
        {
            // Acts as a toggle: a playing item stops and the screen saver returns; anything else
            // starts its primary item.
            if (browserItem.GetIsPlaying())
            {
                browserItem.SetIsPlaying(false);
                Clear(0);
                LGRendererManager.ShowScreenSaver();
            }
            else
            {
                if (browserItem.contentType == "video")
                {
                    browserItem.SetIsPlaying(true);
                }
                DownloadableItem preview2DDownloadableItem = browserItem.GetPrimaryDownloadableItem();
                if (preview2DDownloadableItem != null)
                {
                    // Videos play their plain path at priority 1, while other types go through
                    // ShowPreview with GetPath(true) at the same priority.
                    if (browserItem.contentType == "video")
                    {
                        LGRendererManager.EnactCommand(LGRendererManager.CommandType.Play, 1, preview2DDownloadableItem.GetPath(false));
                    }
                    else
                    {
                        ShowPreview(preview2DDownloadableItem.GetPath(true), 1);
                    }
                }
                else
                {
                    Clear(0);
                    LGRendererManager.ShowScreenSaver();
                }

            }
        }

        UpdateStaticUI(id, cardBridge);
    }
    public void OnInteractiveAction(string id, CardBridge extraCardBridge = null)
    {
        BrowserItem browserItem = BrowserItemManager.GetBrowserItemByID(id);
        // This local list shadows the cardBridges field, which is reached through this; it holds
        // the extra card first, then the grid card if one exists.
        List<CardBridge> cardBridges = new List<CardBridge>();
        if (extraCardBridge != null)
        {
            cardBridges.Add(extraCardBridge);
        }
        int index = GetIndexByBrowserItemID(id);
        if (index >= 0 && index < this.cardBridges.Length && this.cardBridges[index] != null)
        {
            cardBridges.Add(this.cardBridges[index]);
        }

        if (browserItem != null)
        {
            DownloadableItem preview2DDownloadableItem = browserItem.GetPrimaryDownloadableItem();
            if (preview2DDownloadableItem != null)
            {

                float progress = preview2DDownloadableItem.GetProgress();
                string formatedDisplayName = "<i>" + browserItem.displayName + "</i>";
                // The three cases follow the primary item's progress: 0 starts a download, 1
                // launches the program, and anything between cancels the download.
                if (progress == 0)
                {
                    // The item is bookmarked before downloading and never unbookmarked here.
                    OnBookmark(id, true);

                    AddDownloadingItem(preview2DDownloadableItem, cardBridges);
                    // The completion handler is attached before Download is called, so a download
                    // that ends at once is still handled.
                    preview2DDownloadableItem.OnDownloaded += OnApplicationDownloaded;

                    bool started = preview2DDownloadableItem.Download();
                    if (started)
                    {
                        // The downloading message is skipped for items already on the update list.
                        if (!CollectionManager.HasUpdateItem(id))
                        {
                            MessageManager.ShowMessage(MessageManager.MessageStyle.Positive, formatedDisplayName + " is downloading", null, false, MessageManager.MessageType.Side);
                        }

                        for (int i = 0; i < cardBridges.Count; i ++)
                        {
                            if(cardBridges[i].progressBarImage != null) 
                            {
                                cardBridges[i].progressBarImage.fillAmount = 0;
                            }
                            cardBridges[i].SetActionState(CardBridge.ActionState.Downloading);
                            cardBridges[i].StartActionProgressUpdate(preview2DDownloadableItem);
                        }
                        
                    }
                    else
                    {
                        MessageManager.ShowMessage(MessageManager.MessageStyle.Negative, formatedDisplayName + " download failed!", null, false, MessageManager.MessageType.Side);
                    }

                    AudioManager.PlaySoundEffect(AudioManager.SoundEffectType.DownloadCancel);

                }
                else if (progress == 1)
                {
                    // Launching clears the new flag and refreshes the badges, which are hidden
                    // while the new tag shows.
                    browserItem.SetIsNew(false);
                    for (int i = 0; i < cardBridges.Count; i ++) 
                    {
                        UpdateCompatibleUI(cardBridges[i], id);
                    }
                    // The info view opens before the program starts.
                    OnInfoAreaTouch(id);
                    LaunchApp(preview2DDownloadableItem.GetPath(false), id);
                    MessageManager.ShowMessage(MessageManager.MessageStyle.Positive, formatedDisplayName + " is launching", null, false, MessageManager.MessageType.Side);
                }
                else
                {
                    // The handler is detached and the tracking entry removed, so the cancelled
                    // download never reaches OnApplicationDownloaded.
                    preview2DDownloadableItem.CancelDownload();
                    preview2DDownloadableItem.OnDownloaded -= OnApplicationDownloaded;
                    Debug.Log(browserItem.displayName + "'s downloaded is cancelled ");
                    if (downloadingItems.ContainsKey(preview2DDownloadableItem.GetDownloadPath()))
                    {
                        downloadingItems.Remove(preview2DDownloadableItem.GetDownloadPath());
                    }

                    for (int i = 0; i < cardBridges.Count; i++) 
                    {
                        cardBridges[i].SetActionState(CardBridge.ActionState.NotDownloaded);
                    }
           
                    MessageManager.ShowMessage(MessageManager.MessageStyle.Neutral, formatedDisplayName + "'s download has been cancelled", null, false, MessageManager.MessageType.Side);

                    AudioManager.PlaySoundEffect(AudioManager.SoundEffectType.Click);
                }
            }
        }
    }

    public static void OnUpdateAreaTouch(string id, CardBridge cardBridge)
    {
        if (instance)
        {
            instance.InternalUpdateBrowserItem(id, cardBridge);
        }
    }

    private void InternalUpdateBrowserItem(string id, CardBridge cardBridge)
    {
        // Updating needs the network, so without a connection only a message is shown.
        if (!DeviceManager.GetIsInternetConnected())
        {
            MessageManager.ShowMessage(MessageManager.MessageStyle.Negative, "Need internet connection");
            return;
        }

        StartCoroutine(DoUpdateBrowserItem(id, cardBridge));
    }

    private IEnumerator DoUpdateBrowserItem(string id, CardBridge cardBridge)
    {
        // Deletes the item's local files, fetches fresh item data from the server, downloads the
        // new previews, and downloads the primary item again if a binary was removed.
        BrowserItem browserItem = BrowserItemManager.GetBrowserItemByID(id);
        if (browserItem == null)
        {
            yield break;
        }

        // delete existing items, clear preview
        ShowOverlayView(ViewManager.ViewType.Loading);
        // Yields a frame so the loading overlay is shown before the deletions start.
        yield return null;

        bool shouldDownloadPrimary = false;

        for (int i = 0; i < browserItem.downloadableItems.Length; i++)
        {
            float progress = browserItem.downloadableItems[i].GetProgress();
            // Only items with some progress are touched; an unfinished download is cancelled
            // before its files are deleted.
            if (progress > 0)
            {
                if (progress < 1)
                {
                    browserItem.downloadableItems[i].CancelDownload();
                }
                browserItem.downloadableItems[i].Delete();
                if (browserItem.downloadableItems[i].platformType == "2D Preview")
                {
                    LGRendererManager.ClearPreview(browserItem.downloadableItems[i]);
                }

                // Removing any platform binary means the primary item must be downloaded again
                // after the refresh.
                if (browserItem.downloadableItems[i].platformType.Contains("Binary"))
                {
                    shouldDownloadPrimary = true;
                }
                yield return null;
            }
         
        }

        // stop any current running
        Clear(0);
        LGRendererManager.ShowScreenSaver();
        // Marks the ID so the incoming server data replaces the stored item.
        BrowserItemManager.MarkIDForOverwrite(browserItem.id);
        // mark as browserItem has not updated
        cardBridge.IsBrowserItemUpdated = false;
        // request from server
        DownloadManager.OnRequestedDataResolved += cardBridge.BrowserItemUpdated;
        DownloadManager.RequestData("http://library.content-hub.example/browserItem/" + browserItem.id);
        // The card's BrowserItemUpdated handler sets the flag when the requested data resolves;
        // the coroutine waits frame by frame until then.
        while (!cardBridge.IsBrowserItemUpdated)
        {
            yield return null;
        }

        // Fetched again because the server data can replace the item and its downloadable items.
        browserItem = BrowserItemManager.GetBrowserItemByID(id);

        for (int i = 0; i < browserItem.downloadableItems.Length; i++)
        {
            if (browserItem.downloadableItems[i].platformType == "2D Preview"|| browserItem.downloadableItems[i].platformType == "3D Preview")
            {
                browserItem.downloadableItems[i].Download();
            }
        }

        // OnInteractiveAction sees progress 0 after the deletion, so it starts the download and
        // feeds this card's progress display.
        if (shouldDownloadPrimary)
        {
            OnInteractiveAction(id, cardBridge);
        }

        DownloadableItem preview3DDownloadableItem = browserItem.GetDownloadableItemByPlatformType("3D Preview");
        if (preview3DDownloadableItem != null)
        {
            string path = preview3DDownloadableItem.GetPath(false);

            // Repeatedly loads the 3D preview file into an 8 by 8 placeholder; once both
            // dimensions differ from 8 the file counts as readable and is loaded on the renderer.
            Texture2D testTexture = new Texture2D(8, 8);
            bool unreadable = true;
            int triesLeft = 10;
            // Starting at 10 and running while the count is at least 0 allows up to 11 attempts,
            // one per frame; read errors are swallowed so the loop just retries.
            while (unreadable && triesLeft >= 0)
            {
                triesLeft--;
                try
                {
                    testTexture.LoadImage(System.IO.File.ReadAllBytes(path));
                    if (testTexture.width != 8 && testTexture.height != 8)
                    {
                        unreadable = false;
                        LGRendererManager.EnactCommand(LGRendererManager.CommandType.Load, 4, preview3DDownloadableItem.GetPath(false));
                    }
                }
                catch
                {
                }
                yield return null;
            }
            Destroy(testTexture);
        }

        if (CollectionManager.HasUpdateItem(id))
        {
            Debug.Log(browserItem.displayName + " removed from the update list.");
            CollectionManager.RemoveUpdateItem(id);
        }

        string formatedDisplayName = "<i>" + BrowserItemManager.GetBrowserItemByID(id).displayName + "</i>";
        MessageManager.ShowMessage(MessageManager.MessageStyle.Positive, formatedDisplayName + " is updating", null, false, MessageManager.MessageType.Side);

        // Rebuilds the views with the new data and then closes the loading overlay if it is still
        // on top.
        ViewManager.Refresh(true);
        if (ViewManager.GetCurrentView() == ViewManager.ViewType.Loading)
        {
            ViewManager.PopView();
        }
    }
    public void LaunchApp(string path, string browserItemID)
    {
        // A missing file skips the launch entirely but still plays the launch sound.
        if (System.IO.File.Exists(path))
        {
            string fileName = null;
            BrowserItem browserItem = BrowserItemManager.GetBrowserItemByID(browserItemID);
            if (browserItem != null)
            {
                DownloadableItem primaryDownloadableItem = browserItem.GetPrimaryDownloadableItem();
                // Only the item's own primary executable may be launched; another path shows a
                // failure message and returns.
                if (primaryDownloadableItem != null && primaryDownloadableItem.GetPath(false) == path)
                {
                    fileName = browserItemID;
                }
                else
                {
                    MessageManager.ShowMessage(MessageManager.MessageStyle.Negative, "Launch failed");
                    AudioManager.PlaySoundEffect(AudioManager.SoundEffectType.Cancel);
                    return;
                }
            }

            ProcessStartInfo startInfo = new ProcessStartInfo(path);

            // Items built with Unity receive their own arguments, or by default a flag that shows
            // Unity's screen selector at start-up.
            if (browserItem.GetToolTypes().Contains("Unity"))
            {
                if (!String.IsNullOrEmpty(browserItem.arguments))
                {
                    startInfo.Arguments = browserItem.arguments;
                }
                else
                {
                    startInfo.Arguments = "--args ";
                    startInfo.Arguments += "-show-screen-selector ";
                }
            }

            Process newProcess = System.Diagnostics.Process.Start(startInfo);
            
            if (!string.IsNullOrEmpty(fileName))
            {
                // Any earlier process for the same ID is ended and replaced by the new one, with
                // one render evaluation after the new entry is stored.
                KillProcessById(fileName, false);
                runningProcesses.Add(fileName, newProcess);
                EvaluateShouldRender();
            }
      
            
            if (OnFocusChanged != null)
            {
                OnFocusChanged();
            }
        }
        AudioManager.PlaySoundEffect(AudioManager.SoundEffectType.Launch);
    }

    public void OnClear()
    {
        // Clears at priority 2, the level used for hover previews.
        Clear(2);
    }
    /// <summary>
    /// For Home view
    /// </summary>
    public void OnHomeAreaTouch()
    {
        AudioManager.PlaySoundEffect(AudioManager.SoundEffectType.Click);
        ViewManager.ChangeToView(ViewManager.ViewType.Home);
        ResetScroll();
    }
    /// <summary>
    /// Collection View
    /// </summary>
    public void OnLibraryAreaTouch(int index)
    {
        // The scroll position resets to the top even when the subcategory is unchanged and nothing
        // else happens.
        if (mainCanvasBridge != null && mainCanvasBridge.scrollRect != null)
        {
            mainCanvasBridge.scrollRect.verticalNormalizedPosition = 1f;
        }
        
        CollectionViewController.SubCategory newSubCategory = (CollectionViewController.SubCategory)index;
        // Selecting the current subcategory again changes no view and plays no sound.
        if(CollectionViewController.CurrentSubcategory == newSubCategory)
        {
            return;
        }

        AudioManager.PlaySoundEffect(AudioManager.SoundEffectType.Click);
        ViewManager.ChangeToView(ViewManager.ViewType.Collection);
        CollectionViewController.CurrentSubcategory = newSubCategory;
        ViewManager.Refresh(false);
    }
    public void OnMoreOptionsAreaTouch()
    {
        AudioManager.PlaySoundEffect(AudioManager.SoundEffectType.Click);
        ViewManager.ChangeToView(ViewManager.ViewType.Settings);
        if (mainCanvasBridge != null && mainCanvasBridge.scrollRect != null)
        {
            mainCanvasBridge.scrollRect.verticalNormalizedPosition = 1f;
        }
    }
    public void OnAboutAreaTouch()
    {
        AudioManager.PlaySoundEffect(AudioManager.SoundEffectType.Click);
        ViewManager.ChangeToView(ViewManager.ViewType.About);
        if (mainCanvasBridge != null && mainCanvasBridge.scrollRect != null)
        {
            mainCanvasBridge.scrollRect.verticalNormalizedPosition = 1f;
        }
    }

    public void OnSearchAreaTouch()
    {
        AudioManager.PlaySoundEffect(AudioManager.SoundEffectType.Click);
        ViewManager.ChangeToView(ViewManager.ViewType.Search);
        if (mainCanvasBridge != null && mainCanvasBridge.scrollRect != null)
        {
            mainCanvasBridge.scrollRect.verticalNormalizedPosition = 1f;
        }
    }
    
    private void internalResetScroll()
    {
        if (mainCanvasBridge != null && mainCanvasBridge.scrollRect != null)
        {
            mainCanvasBridge.scrollRect.verticalNormalizedPosition = 1f;
        }
    }
    /// <summary>
    /// Handles the server reply started by OnInfoAreaTouch for an ID that is not known locally;
    /// replies for other URLs are ignored and the handler stays attached.
    /// </summary>
    void GetTheIDBack(string url)
    {
        // if getting an appropriate url back as expected
        if (url.Contains("http://library.content-hub.example/browserItem/"))
        {
            // Detaches itself at once so each request triggers this handling only once; the ID is
            // the text after the request prefix.
            DownloadManager.OnRequestedDataResolved -= GetTheIDBack;
            // get the ID
            string id = url.Substring("http://library.content-hub.example/browserItem/".Length);
            
            Debug.Log("get the id back:" + id);

            BrowserItem browserItem = BrowserItemManager.GetBrowserItemByID(id);
            if (browserItem != null)
            {
                Debug.Log("get the id back:" + id);
                OnInfoAreaTouch(id);
            }
            else
            {
                Debug.Log("Browseritem can't be found by ID:"+id);
                // otherwise failed
                MessageManager.ShowMessage(MessageManager.MessageStyle.Negative, "This app is no longer available");
            }
        }
    }
    /// <summary>
    /// Info View
    /// </summary>
    /// <param name="id"></param>
    public void OnInfoAreaTouch(string id)
    {
        // Opens the Info view for an item; unknown IDs are first requested from the server and
        // reopened by GetTheIDBack.
        Debug.Log("loading app:" + id);
        if (string.IsNullOrEmpty(id))
        {
            return;
        }
        CardBridge cardBridge = null;
        BrowserItem browserItem = BrowserItemManager.GetBrowserItemByID(id);

        // The request is asynchronous, so this call returns at once and GetTheIDBack opens the
        // view when the data arrives.
        if(browserItem == null)
        {
            // register callback
            DownloadManager.OnRequestedDataResolved += GetTheIDBack;
            DownloadManager.RequestData("http://library.content-hub.example/browserItem/" + id);
            Debug.Log("Try requesting server since app can't be found locally by ID:" + id);
            return;
        }

        int index = GetIndexByBrowserItemID(id);
        // An item outside the current ID list can still be shown; it just has no grid card whose
        // share panel needs closing.
        if(index == -1)
        {
            Debug.Log("this app is no longer existing: " + id);
        }
        else if (index >= 0 && index < cardBridges.Length)
        {
            cardBridge = cardBridges[index];
        }

        // Reopening the current item is a no-op, and switching away is refused while the current
        // item's program runs; otherwise the old info view is popped first.
        if (ViewManager.GetCurrentView() == ViewManager.ViewType.Info)
        {
            if (InfoViewController.BrowserItemID == id)
            {
                return;
            }

            if (ProcessIsRunning(InfoViewController.BrowserItemID))
            {
                MessageManager.ShowMessage(MessageManager.MessageStyle.Neutral, "An app is running and refused to be closed", null, false, MessageManager.MessageType.Side);
                return;
            }
            ViewManager.PopView();
        }

        InfoViewController.BrowserItemID = id;
        
        if (cardBridge != null && cardBridge.shareContainerRootObject != null)
        {
            cardBridge.shareContainerRootObject.SetActive(false);
        }

        // The Info view is pushed onto the overlay root, above the grid.
        ViewManager.PushView(ViewManager.ViewType.Info, mainCanvasBridge.overlayRoot);
        AudioManager.PlaySoundEffect(AudioManager.SoundEffectType.Click);
    }
    private void InternalWaitToLoadInfoView(string id)
    {
        // Only the first call starts the wait; later calls made while it runs just replace
        // savedId, so the newest request wins.
        if (string.IsNullOrEmpty(savedId))
        {
            savedId = id;
            StartCoroutine(WaitForHomeViewLoaded(10));
        }
        else
        {
            savedId = id;
        }
    }
    IEnumerator WaitForHomeViewLoaded(int triesLeft)
    {
        yield return new WaitForSeconds(0.1f);

        Debug.Log("wait for home view instantiation:" + triesLeft);

        // Checks every 0.1 seconds while no view exists yet; triesLeft 10 allows ten checks,
        // roughly one second, before giving up.
        if (ViewManager.GetCurrentView() == ViewManager.ViewType.Invalid)
        {
            triesLeft--;

            if (triesLeft > 0)
            {
                // The retry runs as a new coroutine and this one returns without clearing savedId,
                // so waiting continues and new calls do not start another chain.
                StartCoroutine(WaitForHomeViewLoaded(triesLeft));
                yield break;
            }
        }
        else
        {
            if (!String.IsNullOrEmpty(savedId))
            {

                OnInfoAreaTouch(savedId);
            }
        }

        // Cleared both after opening and after giving up, so a request that timed out is dropped
        // and the next call starts a new wait.
        savedId = null;
    }

    #endregion private functions
}
