/*
 * Drives the home screen: a grid of recent items filtered by a sub-category tab, and a
 * featured-banner carousel that advances by itself every five seconds. Awake hooks into
 * DownloadManager and requests both the banner feed and the recent-items feed.
 * RequestedDataResolved tells the two responses apart by URL: recent data relayouts the grid, and
 * banner data rebuilds the cached names, descriptions, 3D preview paths and textures that
 * UpdateBannerIndex reads. Banner state is static, so it outlives a single instance of this view,
 * while the autoplay timer and the fade are per-instance coroutines that hovering and manual
 * refresh stop and restart.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class HomeViewController : ViewController, IHoverable
{
    /// <summary>
    /// The values serve as button indexes: OnNavigationAreaTouch casts the touched index straight
    /// to this enum, so the buttons must be ordered Everything (0), Interactive (1), NonInteractive
    /// (2).
    /// </summary>
    public enum SubCategory
    {
        None = -1,
        Everything,
        Interactive,
        NonInteractive
    }

    public static SubCategory CurrentSubCategory { get; private set; }
    public Transform gridRoot;
    public GameObject emptyHintAreaRoot;
    public Button[] navigationButtons;
    public GameObject bannerRootObject;

    public RectTransform carouselRoot;
    public RawImage currentRawImage;
    public RawImage lastRawImage;

    public Text bannerTitleText;
    public Text bannerDescriptionText;
    /// <summary>
    /// White at zero alpha; the end colour of the outgoing-banner fade and the colour used to hide
    /// lastRawImage.
    /// </summary>
    private Color whiteClear = new Color(1f, 1f, 1f, 0f);
    /// <summary>
    /// One instance is yielded on every pass of DoWaitAndAdvance, so the carousel waits five
    /// seconds between advances.
    /// </summary>
    private WaitForSeconds waitTime = new WaitForSeconds(5f);
    private float bannerImageWidth = 1440f;

    public GameObject hoverContainer;
    /// <summary>
    /// Handles to the running coroutines are kept so StopCoroutine can stop that exact run before a
    /// new one starts; otherwise timers or fades would pile up.
    /// </summary>
    private IEnumerator fadeCoroutine;
    private IEnumerator waitCoroutine;

    /// <summary>
    /// The five banner arrays below are parallel and indexed by BannerIndex; RequestedDataResolved
    /// resizes the other four to BannerIDs.Length.
    /// </summary>
    public static string[] BannerIDs = new string[0];
    private static int BannerIndex = -1;
    private static string[] bannerDisplayNames = new string[0];
    private static string[] bannerDescriptions = new string[0];
    private static string[] bannerPreview3DPaths = new string[0];
    private static LGTexture2D[] bannerBannerTextures = new LGTexture2D[0];
    public GameObject fixedHeader;

    /// <summary>
    /// Subscribes before issuing the requests, so that every resolution, even one raised inside
    /// RequestData, reaches RequestedDataResolved; the static BannerIndex is reset to 0 so each new
    /// home view starts at the first banner.
    /// </summary>
    void Awake()
    {
        LayoutManager.SetActiveNavigationBarItem(ViewManager.ViewType.Home);
        LayoutManager.SetNumPages(1);

        CurrentSubCategory = SubCategory.Everything;

        SetNavigationButtonsUI(0);

        if (bannerRootObject != null)
        {
            bannerRootObject.SetActive(false);
        }
        BannerIndex = 0;

        DownloadManager.OnRequestedDataResolved += RequestedDataResolved;
        DownloadManager.RequestData(GetBannerURL());
        Request();

        if (hoverContainer != null)
        {
            hoverContainer.SetActive(false);
        }
        waitCoroutine = DoWaitAndAdvance();
        StartCoroutine(waitCoroutine);

        if (ViewManager.GetOrientation() == ViewManager.OrientationMode.Portrait && fixedHeader != null)
        {
            LayoutManager.AddFixedHeader(fixedHeader.transform);
        }
    }

    /// <summary>
    /// Unsubscribes from the download event and from every cached banner texture, since those
    /// outlive this view in static fields and would otherwise call back into a destroyed object.
    /// </summary>
    private void OnDestroy()
    {
        if (fixedHeader != null)
        {
            Destroy(fixedHeader);
        }

        DownloadManager.OnRequestedDataResolved -= RequestedDataResolved;

        for (int i = 0; i < bannerBannerTextures.Length; i++)
        {
            if (bannerBannerTextures[i] != null)
            {
                bannerBannerTextures[i].OnTextureUpdated -= OnBannerTextureUpdated;
            }
        }
    }

    public override void Refresh()
    {
        LayoutManager.LayoutBrowserItems(gridRoot);

        if (emptyHintAreaRoot != null)
        {
            // The hint shows when there is no grid root or it has no children after layout.
            emptyHintAreaRoot.SetActive(gridRoot == null || gridRoot.childCount == 0);
        }
    }

    /// <summary>
    /// Restarts the autoplay timer so a full five seconds passes after a manual refresh; the
    /// message is shown at once, without waiting on the results of the requests.
    /// </summary>
    public void OnRefreshAreaTouch()
    {
        PlayClick();
        DownloadManager.RequestData(GetBannerURL());
        Request();
        if (waitCoroutine != null)
        {
            StopCoroutine(waitCoroutine);
        }
        waitCoroutine = DoWaitAndAdvance();
        StartCoroutine(waitCoroutine);
        Refresh();
        MessageManager.ShowMessage(MessageManager.MessageStyle.Positive, "Everything is up-to-date now");
    }

    public override void Request()
    {
        // The page number comes from LayoutManager.NumPages, which Awake sets to 1; the base URL
        // stays a prefix, so the Contains check in RequestedDataResolved still matches.
        DownloadManager.RequestData(GetRecentURL() + "&page=" + LayoutManager.NumPages);
    }

    /// <summary>
    /// Hovering shows the 3D preview for the current banner and halts autoplay so the banner can't
    /// change under the pointer.
    /// </summary>
    void IHoverable.OnHoverEnter()
    {
        if (hoverContainer != null)
        {
            hoverContainer.SetActive(true);
        }
        UpdateBanner3DPreview(true);

        if (waitCoroutine != null)
        {
            StopCoroutine(waitCoroutine);
            waitCoroutine = null;
        }
    }

    void IHoverable.OnHoverExit()
    {
        if (hoverContainer != null)
        {
            hoverContainer.SetActive(false);
        }
        UpdateBanner3DPreview(false);

        if (waitCoroutine != null)
        {
            StopCoroutine(waitCoroutine);
            waitCoroutine = null;
        }
        // Autoplay resumes with a fresh five-second wait rather than picking up the old countdown.
        waitCoroutine = DoWaitAndAdvance();
        StartCoroutine(waitCoroutine);
    }


    private void RequestedDataResolved(string url)
    {
        // Matched by substring, and the recent URL is tested first, so a URL carrying both base
        // strings is handled as recent data.
        if (url.Contains(GetRecentURL()))
        {
            Refresh();
            LayoutManager.SetSubCategory(CurrentSubCategory);
        }
        else if (url.Contains(GetBannerURL()))
        {
            int count = BannerIDs.Length;
            if (bannerDisplayNames.Length != count)
            {
                bannerDisplayNames = new string[count];
            }
            if (bannerDescriptions.Length != count)
            {
                bannerDescriptions = new string[count];
            }
            if (bannerPreview3DPaths.Length != count)
            {
                bannerPreview3DPaths = new string[count];
            }
            if (bannerBannerTextures.Length != count)
            {
                bannerBannerTextures = new LGTexture2D[count];
            }

            BrowserItem browserItem = null;
            DownloadableItem downloadableItem = null;
            for (int i = 0; i < count; i++)
            {
                // A slot is refreshed when its name, description or preview path changed, or when
                // it has no texture yet; only then is the banner image fetched again.
                bool needsRefresh = false;
                browserItem = BrowserItemManager.GetBrowserItemByID(BannerIDs[i]);
                if (browserItem != null)
                {
                    if (bannerDisplayNames[i] != browserItem.displayName)
                    {
                        bannerDisplayNames[i] = browserItem.displayName;
                        needsRefresh = true;
                    }
                    if (bannerDescriptions[i] != browserItem.featuredDescription)
                    {
                        bannerDescriptions[i] = browserItem.featuredDescription;
                        needsRefresh = true;
                    }

                    downloadableItem = browserItem.GetDownloadableItemByPlatformType("3D Preview");
                    if (downloadableItem != null)
                    {
                        string path = downloadableItem.GetPath();
                        if (bannerPreview3DPaths[i] != path)
                        {
                            bannerPreview3DPaths[i] = path;
                            needsRefresh = true;
                        }
                    }

                    if (bannerBannerTextures[i] == null)
                    {
                        needsRefresh = true;
                    }

                    if (needsRefresh)
                    {
                        downloadableItem = browserItem.GetDownloadableItemByPlatformType("Banner Image");
                        if (downloadableItem != null)
                        {
                            if (bannerBannerTextures[i] != null)
                            {
                                // The handler is detached from the old texture before replacing
                                // it, so updates of a texture no longer shown can't still move the
                                // carousel.
                                bannerBannerTextures[i].OnTextureUpdated -= OnBannerTextureUpdated;
                            }
                            bannerBannerTextures[i] = LGRendererManager.GetImage(downloadableItem);
                            if (bannerBannerTextures[i] != null)
                            {
                                bannerBannerTextures[i].OnTextureUpdated += OnBannerTextureUpdated;
                            }
                        }
                    }
                }
            }
            // Reapplies the current index so the text and images reflect the new data; with no
            // banners this hides the carousel.
            UpdateBannerIndex(BannerIndex);
        }
    }

    public static string GetBannerID()
    {
        if (BannerIndex >= 0 && BannerIndex < BannerIDs.Length)
        {
            return BannerIDs[BannerIndex];
        }
        // Null when no banner is selected or the index is out of range; ShowInfoView passes it on
        // unchanged.
        return null;
    }
    public void OnNavigationAreaTouch(int index)
    {
        SetNavigationButtonsUI(index);
        // The index doubles as the enum value, so it must lie in 0 to 2 to name a real
        // sub-category.
        CurrentSubCategory = (SubCategory)index;
        LayoutManager.SetSubCategory(CurrentSubCategory);
        AnalyticsManager.LogEvent(AnalyticsManager.AnalyticEvent.ScreenNavigated);
    }

    private void SetNavigationButtonsUI(int focusIndex)
    {
        for (int i = 0; i < navigationButtons.Length; i++)
        {
            if (navigationButtons[i] != null && navigationButtons[i].targetGraphic != null)
            {
                navigationButtons[i].targetGraphic.color = i == focusIndex ? LayoutManager.HighlightColor : Color.white;
            }
        }
    }

    public void GoToNextImage()
    {
        UpdateBannerIndex(BannerIndex + 1);
    }

    public void GoToPreviousImage()
    {
        UpdateBannerIndex(BannerIndex - 1);
    }

    public void ShowInfoView()
    {
        string id = GetBannerID();
        InfoViewController.BrowserItemID = id;
        AnalyticsManager.LogEvent(AnalyticsManager.AnalyticEvent.CarouselContentLaunched);
        LayoutManager.ShowOverlayView(ViewManager.ViewType.Info);
    }

    private string GetRecentURL()
    {
        if(DownloadManager.DebugDisplay)
            return "http://library.example/recent/?format=json";
        else
            return "http://library.example/active-items/?format=json";
    }

    private string GetBannerURL()
    {
        if (DeviceManager.GetIsProWorkstation()) return "http://library.example/pro-optimized/?format=json";

        return "http://library.example/featured/?format=json";
    }

    /// <summary>
    /// Gives a crossfade: the outgoing banner's texture is copied to lastRawImage and faded out
    /// over currentRawImage, which gets the new banner. The index wraps either way, so next and
    /// previous can loop forever.
    /// </summary>
    private void UpdateBannerIndex(int index)
    {
        int count = BannerIDs.Length;
        if (count == 0)
        {
            if (bannerRootObject != null)
            {
                bannerRootObject.SetActive(false);
            }
            UpdateBanner3DPreview(false);
            return;
        }

        AspectRatioFitter aspectRatioFitter = null;
        if (lastRawImage != null)
        {
            aspectRatioFitter = lastRawImage.GetComponent<AspectRatioFitter>();
            // BannerIndex here still names the outgoing banner, since it is only reassigned
            // further down.
            if (BannerIndex >= 0 && BannerIndex < bannerBannerTextures.Length && bannerBannerTextures[BannerIndex] != null)
            {
                if (aspectRatioFitter != null)
                {
                    aspectRatioFitter.aspectRatio = (float)bannerBannerTextures[BannerIndex].texture.width /
                                                    (float)bannerBannerTextures[BannerIndex].texture.height;
                }

                lastRawImage.texture = bannerBannerTextures[BannerIndex].texture;
                if (fadeCoroutine != null)
                {
                    StopCoroutine(fadeCoroutine);
                }
                fadeCoroutine = DoLastImageFade();
                StartCoroutine(fadeCoroutine);
            }
            else
            {
                // With no outgoing texture there is nothing to fade, so the overlay is made fully
                // transparent.
                lastRawImage.color = whiteClear;
            }
        }

        // Wraps negatives as well as overflow: with count 3, index -1 gives (-1 + 3) % 3 = 2 and
        // index 3 gives 0.
        BannerIndex = ((index % count) + count) % count;

        // Empty or null text leaves the previous banner's text in place rather than blanking the
        // label.
        if (bannerTitleText != null && !string.IsNullOrEmpty(bannerDisplayNames[BannerIndex]))
        {
            bannerTitleText.text = bannerDisplayNames[BannerIndex];
        }
        if (bannerDescriptionText != null && !string.IsNullOrEmpty(bannerDescriptions[BannerIndex]))
        {
            bannerDescriptionText.text = bannerDescriptions[BannerIndex];
        }
        if (currentRawImage != null && bannerBannerTextures[BannerIndex] != null)
        {
            aspectRatioFitter = currentRawImage.GetComponent<AspectRatioFitter>();
            if (aspectRatioFitter != null)
            {
                aspectRatioFitter.aspectRatio = (float)bannerBannerTextures[BannerIndex].texture.width /
                                                (float)bannerBannerTextures[BannerIndex].texture.height;
            }
            currentRawImage.texture = bannerBannerTextures[BannerIndex].texture;
        }

        // The 3D preview follows the new banner only while the hover container is showing, that
        // is, between hover enter and exit.
        if (hoverContainer != null && hoverContainer.activeInHierarchy)
        {
            UpdateBanner3DPreview(true);
        }
        if (bannerRootObject != null)
        {
            bannerRootObject.SetActive(true);
        }
    }

    /// <summary>
    /// Called when a banner texture finishes updating; reapplying the current index puts the loaded
    /// texture on screen and runs a fade of the same banner.
    /// </summary>
    private void OnBannerTextureUpdated()
    {
        UpdateBannerIndex(BannerIndex);
    }

    private void UpdateBanner3DPreview(bool show = true)
    {
        // Slot 2 is passed the same way to ShowPreview and to Clear; hiding the preview also
        // brings back the screensaver.
        if (show && BannerIndex >= 0 && BannerIndex < bannerPreview3DPaths.Length)
        {
            LayoutManager.ShowPreview(bannerPreview3DPaths[BannerIndex], 2);
        }
        else
        {
            LayoutManager.Clear(2);
            LGRendererManager.ShowScreenSaver();
        }
    }

    private IEnumerator DoLastImageFade()
    {
        if (lastRawImage == null)
        {
            yield break;
        }

        // Starting at minus one frame's delta makes the first pass compute time 0, so the first
        // frame shows the image fully opaque.
        float currentTime = -Time.deltaTime;
        float duration = 0.3f;
        Color fromColor = Color.white;
        Color toColor = whiteClear;
        lastRawImage.color = fromColor;
        // Fades over 0.3 seconds with the eased curve; the final assignment makes sure it ends
        // fully transparent even if the last frame stopped short.
        do
        {
            currentTime += Time.deltaTime;
            float lerp = Mathf.Clamp01(currentTime / duration);
            lastRawImage.color = Color.Lerp(fromColor, toColor, BezierEaseInEaseOut(lerp));
            yield return null;
        }
        while (currentTime < duration);
        lastRawImage.color = toColor;
    }

    private IEnumerator DoWaitAndAdvance()
    {
        // Never finishes by itself; it ends only through StopCoroutine or when the object is
        // destroyed.
        while(true)
        {
            yield return waitTime;
            GoToNextImage();
        }
    }

    /// <summary>
    /// Smoothstep curve 3v² − 2v³: 0 maps to 0, 0.25 to 0.15625, 0.5 to 0.5, and 1 to 1, so the
    /// fade starts and ends slowly.
    /// </summary>
    private float BezierEaseInEaseOut(float value)
    {
        return (value * value * 3f) - (value * value * value * 2f);
    }

    public void OnMadeWithAreaTouch()
    {
        PlayClick();
        Application.OpenURL("https://showcase.example/?filter=quilts");
    }
}
