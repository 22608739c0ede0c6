/*
 * Fills an Info view for the item whose id is in the static BrowserItemID when the view wakes. It
 * wires the view's action, bookmark, copy-link and share buttons to LayoutManager and
 * ShareManager, and on Start brings the card's buttons up to date. The first opening of an item
 * stores its Time.time in LayoutManager.ContentViewBeginTimes, and on destroy the view logs how
 * long the item was viewed. The static shown field lets a view rebuilt for the other orientation
 * carry on the same timing instead of logging.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class InfoViewController : ViewController
{
    /// <summary>
    /// Must be set before the view is instantiated; Awake copies it into id, so later changes do
    /// not affect a view that already exists.
    /// </summary>
    public static string BrowserItemID;
    static InfoViewController shown;   // the latest one: a resize builds the next one before this one goes

    public Text titleText;
    public Text taglineText;
    public Text descriptionText;
    public CardBridge cardBridge;
    public Button copyLinkButton;
    public Button[] shareButtons = new Button[0];

    private string id;

    public static string GetShortCutPath(BrowserItem browserItem)
    {
        if (browserItem == null)
        {
            return string.Empty;
        }

        // A null item gives an empty string; otherwise the desktop folder plus the display name
        // and .lnk, e.g. an item named "Foo" gives Desktop/Foo.lnk.
        return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), browserItem.displayName + ".lnk");
    }

    void Awake()
    {
        id = BrowserItemID;
        shown = this;
        BrowserItem browserItem = BrowserItemManager.GetBrowserItemByID(id);
        if (browserItem == null)
        {
            return;
        }

        if (!LayoutManager.ContentViewBeginTimes.ContainsKey(id))   // kept through a rebuild
        {
            LayoutManager.ContentViewBeginTimes[id] = Time.time;
        }

        if (titleText != null)
        {
            titleText.text = browserItem.displayName;
        }
        if (taglineText != null)
        {
            taglineText.text = browserItem.tagline;
        }
        if (descriptionText != null)
        {
            descriptionText.text = browserItem.description;
        }

        if (cardBridge != null)
        {
            // Read once here, so the click handler's branch is fixed by the item's content type at
            // wake time.
            bool isProgram = browserItem.contentType == "program";
            cardBridge.actionButton.onClick.AddListener(() =>
            {
                if (isProgram)
                {
                    LayoutManager.instance.OnInteractiveAction(id, cardBridge);
                }
                else
                {
                    LayoutManager.instance.OnStaticAction(id);
                    LayoutManager.UpdateStaticUI(id, cardBridge);
                }
            });
            cardBridge.bookmarkButton.onClick.AddListener(() => { LayoutManager.instance.OnBookmark(id); LayoutManager.UpdateBookmarkUI(id, cardBridge); });
        }

        string shareableLink = browserItem.shareableLink;
        string comment = browserItem.displayName;
        if (copyLinkButton != null)
        {
            copyLinkButton.onClick.AddListener(() => { ShareManager.ShareClipboard(shareableLink); });
        }

        for (int i = 0; i < shareButtons.Length; i++)
        {
            // Button i shares as the i-th SocialMediaType, so shareButtons must follow the enum
            // order: Facebook, Twitter, Reddit.
            ShareManager.SocialMediaType socialMediaType = (ShareManager.SocialMediaType)i;
            if (shareButtons[i] != null)
            {
                shareButtons[i].onClick.AddListener(() => { ShareManager.Share(socialMediaType, shareableLink, comment); });
                // ShareID holds this item's id only for the duration of the ContentShared log call
                // and is null again afterwards.
                shareButtons[i].onClick.AddListener(() => { LayoutManager.ShareID = id; AnalyticsManager.LogEvent(AnalyticsManager.AnalyticEvent.ContentShared); LayoutManager.ShareID = null; });
            }
        }
    }

    // once the view is on the stack, as the card's state depends on the current view
    void Start()
    {
        BrowserItem browserItem = BrowserItemManager.GetBrowserItemByID(id);
        if (browserItem == null || cardBridge == null)
        {
            return;
        }

        if (browserItem.contentType == "program")
        {
            LayoutManager.UpdateInteractiveUI(id, cardBridge);

            DownloadableItem downloadableItem = browserItem.GetPrimaryDownloadableItem();
            // With no downloadable item the progress counts as 0, which reads as not downloading.
            float progress = downloadableItem != null ? downloadableItem.GetProgress() : 0;
            if (progress > 0 && progress < 1)   // downloading: heard at its end, its bar filled, as the grid's card
            {
                LayoutManager.AddDownloadingItem(downloadableItem, cardBridge);
                cardBridge.StartActionProgressUpdate(downloadableItem);
            }
        }
        else
        {
            LayoutManager.UpdateStaticUI(id, cardBridge);
        }
        LayoutManager.UpdateBookmarkUI(id, cardBridge);
        LayoutManager.UpdateCompatibleUI(cardBridge, id);
    }

    void OnDestroy()
    {
        // When a newer Info view for the same id has already woken, it carries on the timing, so
        // nothing is logged here and the begin time stays in place.
        if (shown != this && shown.id == id)   // rebuilt for the other orientation, not closed
        {
            return;
        }

        float beginTime;
        if (string.IsNullOrEmpty(id) || !LayoutManager.ContentViewBeginTimes.TryGetValue(id, out beginTime))
        {
            return;
        }

        // ActiveID and ActiveDuration are set only around the ContentViewed log; e.g. an item
        // opened at 10 s and closed at 25 s logs a duration of 15.
        LayoutManager.ActiveID = id;
        LayoutManager.ActiveDuration = Time.time - beginTime;
        AnalyticsManager.LogEvent(AnalyticsManager.AnalyticEvent.ContentViewed);
        LayoutManager.ActiveID = null;
        // Removing the entry lets the next opening of this item start a fresh timing.
        LayoutManager.ContentViewBeginTimes.Remove(id);

        if (LayoutManager.KillAppOnInfoClose)
        {
            LayoutManager.KillProcessById(id);
        }
    }
}
