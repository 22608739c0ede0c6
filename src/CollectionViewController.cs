/*
 * Shows the user's collection grid with two tabs, all items and update-only, whose choice lives in
 * a static field. Awake sets the navigation bar and page count, requests the collection when
 * logged in, subscribes to download results and then refreshes. Refresh recolors the tab bars,
 * rebuilds and lays out the browser items, and toggles the empty-list hints. Tab touches, the
 * refresh button and resolved browser-item downloads all funnel into Refresh.
 */
using System;
using UnityEngine;

public class CollectionViewController : ViewController
{
    public enum SubCategory
    {
        None = -1,
        MyCollections,
        UpdateOnly
    }

    /// <summary>
    /// Static, so the selected tab is shared by every instance until OnDisable resets it to None.
    /// </summary>
    public static SubCategory CurrentSubcategory = SubCategory.None;

    public Transform gridRoot;
    public GameObject emptyCollectionHintAreaRoot;
    public GameObject emptyUpdateHintAreaRoot;
    public NavigationBarItem allBar;
    public NavigationBarItem updateBar;

    void Awake()
    {
        LayoutManager.SetActiveNavigationBarItem(ViewManager.ViewType.Collection);
        LayoutManager.SetNumPages(1);

        if (AccountsManager.IsLoggedIn())
        {
            AccountsManager.GetCollection();
        }
        // Paired with the unsubscribe in OnDestroy; without it the static event would keep
        // invoking Refresh on a destroyed view.
        DownloadManager.OnRequestedDataResolved += RequestedDataResolved;
        Refresh();
    }

    private void OnDisable()
    {
        CurrentSubcategory = SubCategory.None;
    }

    private void OnDestroy()
    {
        DownloadManager.OnRequestedDataResolved -= RequestedDataResolved;
    }

    public override void Refresh()
    {
        // With None, isUpdateOnly is false, so the all bar is highlighted.
        bool isUpdateOnly = CurrentSubcategory == SubCategory.UpdateOnly;

        updateBar.SetColor(isUpdateOnly);
        allBar.SetColor(!isUpdateOnly);

        // The display component is optional and is skipped when absent.
        if (GetComponent<CollectionAndUpdateDisplay>())
        {
            GetComponent<CollectionAndUpdateDisplay>().Refresh();
        }

        if (isUpdateOnly)
        {
            // Opening the update tab dismisses the pending update message.
            MessageManager.DestroyUpdateMessage();
        }

        CollectionManager.SetCollectionBrowserItems(CurrentSubcategory);
        LayoutManager.LayoutBrowserItems(gridRoot);

        // A hint shows only when its own tab is selected and that list is empty, so with None
        // neither shows.
        if (emptyCollectionHintAreaRoot != null)
        {
            bool show = CurrentSubcategory == SubCategory.MyCollections
                && CollectionManager.IsEmpty(SubCategory.MyCollections);

            emptyCollectionHintAreaRoot.SetActive(show);
        }

        if (emptyUpdateHintAreaRoot != null)
        {
            bool show = CurrentSubcategory == SubCategory.UpdateOnly
                && CollectionManager.IsEmpty(SubCategory.UpdateOnly);

            emptyUpdateHintAreaRoot.SetActive(show);
        }
    }

    public void OnBackAreaTouch()
    {
        ViewManager.ChangeToView(ViewManager.ViewType.Home);
        AudioManager.PlaySoundEffect(AudioManager.SoundEffectType.Cancel);
    }

    public void OnRefreshAreaTouch()
    {
        PlayClick();
        // Resets paging to the first page before re-fetching.
        LayoutManager.SetNumPages(1);

        if (AccountsManager.IsLoggedIn())
        {
            AccountsManager.GetCollection();
        }
        Refresh();
    }

    private void RequestedDataResolved(string url)
    {
        // Only browser-item downloads trigger a refresh; other resolved URLs are ignored.
        if (url.Contains("http://library.example/browserItem/"))
        {
            Refresh();
        }
    }

    public void OnBrowseAppsAreaTouch()
    {
        ViewManager.ChangeToView(ViewManager.ViewType.Home);
        AudioManager.PlaySoundEffect(AudioManager.SoundEffectType.Click);
    }

    public void OnButtonAreaTouch(int index)
    {
        // Index 0 maps to MyCollections and 1 to UpdateOnly; reselecting the current tab returns
        // early with no sound or refresh.
        SubCategory subCategory = (SubCategory)index;
        if (CurrentSubcategory == subCategory)
        {
            return;
        }
        AudioManager.PlaySoundEffect(AudioManager.SoundEffectType.Click);
        CurrentSubcategory = subCategory;
        Refresh();
    }
}
