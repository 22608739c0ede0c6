/*
 * Holds the one table of catalog items keyed by id. Server answers fill it through the static
 * AddBrowserItems, and GetBrowserItemByID reads it back. An incoming item with a known id normally
 * leaves the stored object in place. In that case the code only checks whether the downloaded
 * program binary changed, and if it did, records and announces the update once. An id is replaced
 * instead when the caller asks to overwrite or when MarkIDForOverwrite listed it beforehand, and
 * the replacement uses up that listing. A new or replacing item has its binaries initialized under
 * Apps/<id> in the data directory before it is stored.
 */
using System.IO;
using System.Collections.Generic;
using UnityEngine;

public class BrowserItemManager : Singleton<BrowserItemManager>
{
    // ********************************************************************************
    // 
    // ********************************************************************************
    Dictionary<string, BrowserItem> browserItems = new Dictionary<string, BrowserItem>();
    /// <summary>
    /// Ids whose next incoming item replaces the stored one; each id is removed here once that
    /// replacement happens.
    /// </summary>
    List<string> overwriteIDs = new List<string>();
    // ********************************************************************************
    // 
    // ********************************************************************************
    public static void AddBrowserItems(BrowserItem[] newBrowserItems, bool overwrite)
    {
        // With no instance this does nothing, so answers arriving then are dropped.
        if (Singleton<BrowserItemManager>.instance)
        {
            Singleton<BrowserItemManager>.instance.internalAddBrowserItems(newBrowserItems, overwrite);
        }
    }

    private void internalAddBrowserItems(BrowserItem[] newBrowserItems, bool overwrite)
    {
        for (int i = 0; i < newBrowserItems.Length; i++)
        {
            BrowserItem browserItem = newBrowserItems[i];
            // Items without an id can't be keyed and are skipped silently.
            if (browserItem == null || string.IsNullOrEmpty(browserItem.id))
            {
                continue;
            }

            BrowserItem oldBrowserItem;
            // A known id is kept unless this call overwrites or the id was marked; for example, an
            // unmarked known id with overwrite false only goes through CheckForUpdate.
            if (browserItems.TryGetValue(browserItem.id, out oldBrowserItem) && !overwrite && !overwriteIDs.Contains(browserItem.id))
            {
                // Keep the known item (its download state), note an update of its downloaded binary
                CheckForUpdate(oldBrowserItem, browserItem);
                continue;
            }

            // Clears a pending mark; removing an id that was never marked does nothing.
            overwriteIDs.Remove(browserItem.id);
            InitializeBinaries(browserItem);
            // The indexer inserts or replaces, so the new object takes over and the old one, with
            // any download state it held, is no longer reachable through the table.
            browserItems[browserItem.id] = browserItem;
        }
    }

    private void InitializeBinaries(BrowserItem browserItem)
    {
        string browserItemDirectory = Path.Combine(DownloadManager.GetDataDirectoryPath(), "Apps", browserItem.id);
        for (int i = 0; i < browserItem.downloadableItems.Length; i++)
        {
            DownloadableItem downloadableItem = browserItem.downloadableItems[i];
            // Only entries whose platform type contains "Binary" (WIN, OSX, LINUX) get a location;
            // previews are left alone.
            if (downloadableItem != null && !string.IsNullOrEmpty(downloadableItem.platformType) && downloadableItem.platformType.Contains("Binary"))
            {
                downloadableItem.Initialize(browserItemDirectory);
            }
        }
    }

    private void CheckForUpdate(BrowserItem oldBrowserItem, BrowserItem newBrowserItem)
    {
        if (oldBrowserItem.contentType != "program")
        {
            return;
        }

        DownloadableItem oldBinary = oldBrowserItem.GetPrimaryDownloadableItem();
        DownloadableItem newBinary = newBrowserItem.GetPrimaryDownloadableItem();
        // An update needs both binaries, a finished download of the old one (progress exactly 1)
        // and a different itemFile. A half-downloaded or missing binary reports nothing.
        if (oldBinary == null || newBinary == null || oldBinary.GetProgress() != 1.0f || oldBinary.itemFile == newBinary.itemFile)
        {
            return;
        }

        // The update list stops a repeat message when the same newer answer arrives again.
        if (!CollectionManager.HasUpdateItem(oldBrowserItem.id))
        {
            Debug.Log(oldBrowserItem.displayName + " has an update: " + newBinary.itemFile);
            CollectionManager.AddUpdateItems(oldBrowserItem.id);
            MessageManager.ShowMessage(MessageManager.MessageStyle.Update, "Updates are available",
                "<i>" + oldBrowserItem.displayName + "</i> has a new version", true, MessageManager.MessageType.Side,
                MessageManager.IconType.UpdateArrow, "SEE UPDATES", MessageBridge.GoToUpdateView);
        }
    }
    // ********************************************************************************
    // 
    // ********************************************************************************
    public static BrowserItem GetBrowserItemByID(string id)
    {
        // Returns null when there is no instance, when the id is null or empty, or when the id is
        // unknown.
        if (Singleton<BrowserItemManager>.instance && !string.IsNullOrEmpty(id))
        {
            BrowserItem browserItem;
            if (Singleton<BrowserItemManager>.instance.browserItems.TryGetValue(id, out browserItem))
            {
                return browserItem;
            }
        }

        return null;
    }
    // ********************************************************************************
    // 
    // ********************************************************************************
    // The next answer for this id replaces the known item
    public static void MarkIDForOverwrite(string id)
    {
        if (Singleton<BrowserItemManager>.instance && !string.IsNullOrEmpty(id))
        {
            // Each id is marked once; a repeat call adds no duplicate.
            if (!Singleton<BrowserItemManager>.instance.overwriteIDs.Contains(id))
            {
                Singleton<BrowserItemManager>.instance.overwriteIDs.Add(id);
            }
        }
    }
}
