/*
 * Holds three ordered lists of browser item IDs, for the user's collection, pending updates and
 * blocked apps, and answers membership, count and ordering questions through static methods that
 * forward to the singleton instance. On Awake each list is read from its own JSON file in the data
 * directory, and its items are registered with BrowserItemManager. After that, only their IDs are
 * kept. On OnDestroy the IDs are turned back into items and the three files are written.
 * Collection changes are pushed to AccountsManager when logged in, and most changes refresh the
 * view only while the collection view is showing.
 */
using UnityEngine;
using System.IO;
using System.Collections.Generic;

public class CollectionManager : Singleton<CollectionManager>
{
	// ********************************************************************************
	// 
	// ********************************************************************************
	string libraryPath;
	string updatesPath;
	string blockedsPath;

	/// <summary>
	/// Serialized forms of the three lists, used only at load and save; the ID lists below hold the
	/// live state.
	/// </summary>
	Library library;
	Library updates;
	Library blockedApps;

	/// <summary>
	/// Live ID lists in kept order; index 0 of the collection is the top position used by
	/// TopCollectionItem and RemoveBlockedItem.
	/// </summary>
	List<string> collectionItemIds = new List<string>();
	List<string> updateItemIDs = new List<string>();
	List<string> blockedItemIDs = new List<string>();
	// ********************************************************************************
	// 
	// ********************************************************************************
	void Awake()
	{
		libraryPath = Path.Combine(DownloadManager.GetDataDirectoryPath(), "collection.txt");
		updatesPath = Path.Combine(DownloadManager.GetDataDirectoryPath(), "updates.txt");
		blockedsPath = Path.Combine(DownloadManager.GetDataDirectoryPath(), "blockedApps.txt");

		// Any failure reading or parsing a file, such as a missing file, falls back to an empty
		// Library instead of stopping startup.
		try
		{
			library = JsonUtility.FromJson<Library>(File.ReadAllText(libraryPath));
		}
		catch
		{
			library = new Library();
		}
		try
		{
			updates = JsonUtility.FromJson<Library>(File.ReadAllText(updatesPath));
		}
		catch
		{
			updates = new Library();
		}
		try
		{
			blockedApps = JsonUtility.FromJson<Library>(File.ReadAllText(blockedsPath));
		}
		catch
		{
			blockedApps = new Library();
		}

		// Items are registered with BrowserItemManager before their IDs are taken, so lookups by
		// ID later, as in OnDestroy, can find them.
		BrowserItemManager.AddBrowserItems(library.browserItems, true);
		BrowserItemManager.AddBrowserItems(updates.browserItems, true);
		BrowserItemManager.AddBrowserItems(blockedApps.browserItems, true);

		// GetBrowserItemIDs drops null entries and entries with empty IDs, so these lists start
		// out holding only non-empty IDs.
		collectionItemIds = library.GetBrowserItemIDs();
		updateItemIDs = updates.GetBrowserItemIDs();
		blockedItemIDs = blockedApps.GetBrowserItemIDs();
	}
	void OnDestroy()
	{
		// Each ID is mapped back to its item through BrowserItemManager before writing, so the
		// files hold full items in the current list order, not bare IDs.
		library.SetBrowserItemsByIDs(collectionItemIds);
		updates.SetBrowserItemsByIDs(updateItemIDs);
		blockedApps.SetBrowserItemsByIDs(blockedItemIDs);

		File.WriteAllText(libraryPath, JsonUtility.ToJson(library));
		File.WriteAllText(updatesPath, JsonUtility.ToJson(updates));
		File.WriteAllText(blockedsPath, JsonUtility.ToJson(blockedApps));
	}
	// ********************************************************************************
	// 
	// ********************************************************************************
	public static int GetCollectionLength(CollectionViewController.SubCategory subCaetory)
	{
		if (Singleton<CollectionManager>.instance)
		{
			return Singleton<CollectionManager>.instance.internalGetCollectionLength(subCaetory);
		}

		// -1 signals that no instance exists, distinct from 0 for an empty list.
		return -1;
	}

	private int internalGetCollectionLength(CollectionViewController.SubCategory subCategory)
	{
		switch(subCategory)
		{
		case CollectionViewController.SubCategory.UpdateOnly:
			return updateItemIDs.Count;
		case CollectionViewController.SubCategory.MyCollections:
			return collectionItemIds.Count;
		}

		// Any other subcategory counts as 0.
		return 0;
	}
	// ********************************************************************************
	// 
	// ********************************************************************************
	public static void SetCollectionBrowserItems(CollectionViewController.SubCategory subCategory)
	{
		if (Singleton<CollectionManager>.instance)
		{
			Singleton<CollectionManager>.instance.internalSetCollectionBrowserItems(subCategory);
		}
	}

	private void internalSetCollectionBrowserItems(CollectionViewController.SubCategory subCaetory)
	{
		// Passes a new array copied from the list; other subcategories leave the layout untouched.
		if (subCaetory == CollectionViewController.SubCategory.UpdateOnly)
		{
			LayoutManager.SetBrowserItemIDs(updateItemIDs.ToArray());
		}
		else if (subCaetory == CollectionViewController.SubCategory.MyCollections)
		{
			LayoutManager.SetBrowserItemIDs(collectionItemIds.ToArray());
		}
	}
	// ********************************************************************************
	// 
	// ********************************************************************************
	public static void SyncCollection()
	{
		if (Singleton<CollectionManager>.instance)
		{
			Singleton<CollectionManager>.instance.internalSyncCollection();
		}
	}

	private void internalSyncCollection()
	{
		// Only the collection IDs are sent; the update and blocked lists stay local, and nothing
		// is sent while logged out.
		if (AccountsManager.IsLoggedIn())
		{
			AccountsManager.UpdateCollection(collectionItemIds.ToArray());
		}
	}

	public static bool IsEmpty(CollectionViewController.SubCategory subCaetory)
	{
		if (Singleton<CollectionManager>.instance)
		{
			if (subCaetory == CollectionViewController.SubCategory.MyCollections)
			{
				return Singleton<CollectionManager>.instance.collectionItemIds.Count == 0;
			}
			else if (subCaetory == CollectionViewController.SubCategory.UpdateOnly)
			{
				return Singleton<CollectionManager>.instance.updateItemIDs.Count == 0;
			}
		}

		// No instance, or a subcategory other than the two handled, reports empty.
		return true;
	}
	// ********************************************************************************
	// 
	// ********************************************************************************
	public static bool HasBrowserItem(string browserItemID)
	{
		if (Singleton<CollectionManager>.instance)
		{
			return Singleton<CollectionManager>.instance.internalHasBrowserItem(browserItemID);
		}

		return false;
	}
	private bool internalHasBrowserItem(string browserItemID)
	{
		return (collectionItemIds.Contains(browserItemID));
	}
	// ********************************************************************************
	// 
	// ********************************************************************************
	public static void AddBrowserItems(string newBrowserItemID, bool syncCollection = true)
	{
		if (Singleton<CollectionManager>.instance)
		{
			// A single ID is wrapped in an array; a null ID then becomes a null element that the
			// loop skips.
			Singleton<CollectionManager>.instance.internalAddBrowserItems(new string[] { newBrowserItemID }, syncCollection);
		}
	}

	public static void AddBrowserItems(string[] newBrowserItemIDs, bool syncCollection = true)
	{
		if (Singleton<CollectionManager>.instance)
		{
			Singleton<CollectionManager>.instance.internalAddBrowserItems(newBrowserItemIDs, syncCollection);
		}
	}

	private void internalAddBrowserItems(string[] newBrowserItemIDs, bool syncCollection = true)
	{
		if (newBrowserItemIDs == null)
		{
			return;
		}

		if (newBrowserItemIDs.Length == 0)
		{
			return;
		}

		for (int i = 0; i < newBrowserItemIDs.Length; i++)
		{
			// Null, empty and already present IDs are skipped, so the list stays free of
			// duplicates, and new IDs go to the end. For example, adding ["a", "", "a"] to an
			// empty list gives ["a"].
			if (!string.IsNullOrEmpty(newBrowserItemIDs[i]) && !collectionItemIds.Contains(newBrowserItemIDs[i]))
			{
				collectionItemIds.Add(newBrowserItemIDs[i]);
				
				// An ID whose item is not known yet triggers a data request for it; the ID stays
				// in the list either way.
				if (BrowserItemManager.GetBrowserItemByID(newBrowserItemIDs[i]) == null)
				{
					DownloadManager.RequestData("http://library.example/browserItem/" + newBrowserItemIDs[i]);
				}
			}
		}

		// Sync and refresh run for any non-empty input, even when every ID was skipped.
		if (syncCollection)
		{
			SyncCollection();
		}

		if (ViewManager.GetCurrentView() == ViewManager.ViewType.Collection)
		{
			ViewManager.Refresh(false);
		}
	}
	// ********************************************************************************
	// 
	// ********************************************************************************
	public static void RemoveBrowserItem(string browserItemID)
	{
		if (Singleton<CollectionManager>.instance)
		{
			Singleton<CollectionManager>.instance.internalRemoveBrowserItem(browserItemID);
		}
	}
	private void internalRemoveBrowserItem(string browserItemID)
	{
		if (string.IsNullOrEmpty(browserItemID))
		{
			return;
		}

		if (collectionItemIds.Contains(browserItemID))
		{
			// Sync and refresh happen only when an ID was actually removed.
			collectionItemIds.Remove(browserItemID);

			SyncCollection();

			if (ViewManager.GetCurrentView() == ViewManager.ViewType.Collection)
			{
				ViewManager.Refresh(false);
			}
		}
	}
	// ********************************************************************************
	// 
	// ********************************************************************************
	public static bool HasUpdateItem(string browserItemID)
	{
		if (Singleton<CollectionManager>.instance)
		{
			return Singleton<CollectionManager>.instance.internalHasUpdateItem(browserItemID);
		}

		return false;
	}

	private bool internalHasUpdateItem(string browserItemID)
	{
		return (updateItemIDs.Contains(browserItemID));
	}
	// ********************************************************************************
	// 
	// ********************************************************************************
	public static void AddUpdateItems(string newBrowserItemID)
	{
		if (Singleton<CollectionManager>.instance)
		{
			Singleton<CollectionManager>.instance.internalAddUpdateItems(new string[] { newBrowserItemID });
		}
	}

	public static void AddUpdateItems(string[] newBrowserItemIDs, bool syncCollection = true, bool updatOnly = false)
	{
		if (Singleton<CollectionManager>.instance)
		{
			Singleton<CollectionManager>.instance.internalAddUpdateItems(newBrowserItemIDs);
		}
	}

	private void internalAddUpdateItems(string[] newBrowserItemIDs)
	{
		if (newBrowserItemIDs == null)
		{
			return;
		}

		if (newBrowserItemIDs.Length == 0)
		{
			return;
		}

		for (int i = 0; i < newBrowserItemIDs.Length; i++)
		{
			// Same filtering as the collection: no empty IDs, no duplicates, new IDs appended at
			// the end. Changes to updates never call SyncCollection.
			if (!string.IsNullOrEmpty(newBrowserItemIDs[i]) && !updateItemIDs.Contains(newBrowserItemIDs[i]))
			{
				updateItemIDs.Add(newBrowserItemIDs[i]);
			}
		}

		if (ViewManager.GetCurrentView() == ViewManager.ViewType.Collection)
		{
			ViewManager.Refresh(false);
		}
	}
	// ********************************************************************************
	// 
	// ********************************************************************************
	public static void RemoveUpdateItem(string browserItemID)
	{
		if (Singleton<CollectionManager>.instance)
		{
			Singleton<CollectionManager>.instance.internalRemoveUpdateItem(browserItemID);
		}
	}
	private void internalRemoveUpdateItem(string browserItemID)
	{
		if (string.IsNullOrEmpty(browserItemID))
		{
			return;
		}

		if (updateItemIDs.Contains(browserItemID))
		{
			// Removing an update neither syncs nor touches the collection list.
			updateItemIDs.Remove(browserItemID);

			if (ViewManager.GetCurrentView() == ViewManager.ViewType.Collection)
			{
				ViewManager.Refresh(false);
			}
		}
	}
	// ********************************************************************************
	// 
	// ********************************************************************************
	public static void TopCollectionItem(string browserItemID)
	{
		if (Singleton<CollectionManager>.instance)
		{
			Singleton<CollectionManager>.instance.internalTopCollectionItem(browserItemID);
		}
	}
	private void internalTopCollectionItem(string browserItemID)
	{
		// Moves an existing ID to index 0, for example [a, b, c] with c gives [c, a, b]. An ID not
		// in the list changes nothing, but the view still refreshes.
		if (collectionItemIds.Contains(browserItemID))
		{
			collectionItemIds.Remove(browserItemID);
			collectionItemIds.Insert(0, browserItemID);
		}

		if (ViewManager.GetCurrentView() == ViewManager.ViewType.Collection)
		{
			ViewManager.Refresh(false);
		}
	}
	// ********************************************************************************
	// 
	// ********************************************************************************
	public static bool HasBlockedItem(string browserItemID)
	{
		if (Singleton<CollectionManager>.instance)
		{
			return Singleton<CollectionManager>.instance.internalHasBlockedItem(browserItemID);
		}

		return false;
	}

	private bool internalHasBlockedItem(string browserItemID)
	{
		return (blockedItemIDs.Contains(browserItemID));
	}
	// ********************************************************************************
	// 
	// ********************************************************************************
	public static void AddBlockedItems(string newBrowserItemID)
	{
		if (Singleton<CollectionManager>.instance)
		{
			Singleton<CollectionManager>.instance.internalAddBlockedItems(new string[] { newBrowserItemID });
		}
	}

	public static void AddBlockedItems(string[] newBrowserItemIDs, bool syncCollection = true, bool updatOnly = false)
	{
		if (Singleton<CollectionManager>.instance)
		{
			Singleton<CollectionManager>.instance.internalAddBlockedItems(newBrowserItemIDs);
		}
	}

	private void internalAddBlockedItems(string[] newBrowserItemIDs)
	{
		if (newBrowserItemIDs == null)
		{
			return;
		}

		if (newBrowserItemIDs.Length == 0)
		{
			return;
		}

		for (int i = 0; i < newBrowserItemIDs.Length; i++)
		{
			if (!string.IsNullOrEmpty(newBrowserItemIDs[i]) && !blockedItemIDs.Contains(newBrowserItemIDs[i]))
			{
				blockedItemIDs.Add(newBrowserItemIDs[i]);
			}
		}

		// Unlike the collection and update lists, blocking refreshes the view whatever view is
		// current.
		ViewManager.Refresh(false);
	}
	// ********************************************************************************
	// 
	// ********************************************************************************
	public static void RemoveBlockedItem(string browserItemID)
	{
		if (Singleton<CollectionManager>.instance)
		{
			Singleton<CollectionManager>.instance.internalRemoveBlockedItem(browserItemID);
		}
	}
	private void internalRemoveBlockedItem(string browserItemID)
	{
		if(string.IsNullOrEmpty(browserItemID))
		{
			return;
		}

		// Unblocking also puts the ID at the front of the collection. Remove does nothing when the
		// ID is absent, so the ID is inserted either way and an existing one is moved. For
		// example, blocked [x] and collection [a] give blocked [] and collection [x, a].
		// SyncCollection is not called here.
		if (blockedItemIDs.Contains(browserItemID))
		{
			blockedItemIDs.Remove(browserItemID);

			collectionItemIds.Remove(browserItemID);
			collectionItemIds.Insert(0, browserItemID);

			ViewManager.Refresh(false);
		}
	}
	// ********************************************************************************
	// 
	// ********************************************************************************
}
// ********************************************************************************
// 
// ********************************************************************************
[System.Serializable]
public class Library
{
	/// <summary>
	/// Starts as an empty array, so a new Library, as built when a file fails to load, yields an
	/// empty ID list.
	/// </summary>
	public BrowserItem[] browserItems = new BrowserItem[0];
	// ********************************************************************************
	// 
	// ********************************************************************************
	public void SetBrowserItemsByIDs(List<string> browserItemIDs)
	{
		// Replaces the array wholesale with one entry per ID in list order. Each entry is whatever
		// BrowserItemManager returns for that ID, which can be null for an unknown ID. On the next
		// load, GetBrowserItemIDs skips entries without an ID.
		browserItems = new BrowserItem[browserItemIDs.Count];
		for(int i = 0; i < browserItemIDs.Count; i++)
		{
			browserItems[i] = BrowserItemManager.GetBrowserItemByID(browserItemIDs[i]);
		}
	}

	public List<string> GetBrowserItemIDs()
	{
		List<string> browserItemIDs = new List<string>();
		for (int i = 0; i < browserItems.Length; i++)
		{
			if (browserItems[i] != null && (!string.IsNullOrEmpty(browserItems[i].id)))
			{
				browserItemIDs.Add(browserItems[i].id);
			}
		}

		return browserItemIDs;
	}
	// ********************************************************************************
	// 
	// ********************************************************************************
}
