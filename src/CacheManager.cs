/*
 * Tracks files and directories on disk as cache entries, keeps a running byte total of them and
 * evicts the entry with the oldest last access time. Callers use the static methods, which forward
 * to the singleton instance and do nothing when none exists. Entries measure their size once when
 * built, sort by last access time and compare equal by full path. That lets removal find a stored
 * entry through a freshly built one, and lets Min pick the least recently accessed entry.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;

using System.Linq;

using Object = UnityEngine.Object;

// ********************************************************************************
// 
// ********************************************************************************
public class CacheManager : Singleton<CacheManager>
{
	/// <summary>
	/// Running byte total: each add raises it by the new entry's size and each removal lowers it.
	/// </summary>
	long currentSize;
	long maxSize = 250000000L;
	
	List<CacheItem> cache = new List<CacheItem>();
	// ********************************************************************************
	//
	// ********************************************************************************
	public static void AddCacheItem(FileSystemInfo fileSystemInfo)
	{
		if (Singleton<CacheManager>.instance)
		{
			Singleton<CacheManager>.instance.internalAddCacheItem(fileSystemInfo);
		}
	}
	private void internalAddCacheItem(FileSystemInfo fileSystemInfo)
	{
		// Paths that are neither a file nor a directory are ignored, so the size measurement never
		// runs on a missing path. Adding the same path twice lists it twice and counts its size
		// twice.
		if (!File.Exists(fileSystemInfo.FullName) && !Directory.Exists(fileSystemInfo.FullName))
		{
			return;
		}

		CacheItem cacheItem = new CacheItem(fileSystemInfo);
		cache.Add(cacheItem);

		currentSize += cacheItem.size;
	}
	// ********************************************************************************
	//
	// ********************************************************************************
	public static void RemoveCacheItem(FileSystemInfo fileSystemInfo)
	{
		if (Singleton<CacheManager>.instance)
		{
			Singleton<CacheManager>.instance.internalRemoveCacheItem(fileSystemInfo);
		}
	}
	private void internalRemoveCacheItem(FileSystemInfo fileSystemInfo)
	{
		if (!File.Exists(fileSystemInfo.FullName) && !Directory.Exists(fileSystemInfo.FullName))
		{
			// already gone from the disk: it leaves the cache all the same
			CacheItem missingItem = cache.Find(item => item.fileSystemInfo.FullName == fileSystemInfo.FullName);
			if (missingItem != null)
			{
				cache.Remove(missingItem);
				// Uses the size recorded at add time, since the path can no longer be measured.
				currentSize -= missingItem.size;
			}
			return;
		}

		// Contains and Remove match on full path only, so this fresh entry finds the stored one;
		// its size, measured now from the disk, is the one subtracted below.
		CacheItem cacheItem = new CacheItem(fileSystemInfo);

		if (cache.Contains(cacheItem))
		{
			cache.Remove(cacheItem);
			cacheItem.Delete();

			currentSize -= cacheItem.size;
		}
	}
	// ********************************************************************************
	//
	// ********************************************************************************
	public static void DeleteTopCacheItem()
	{
		if (Singleton<CacheManager>.instance)
		{
			Singleton<CacheManager>.instance.internalDeleteTopCacheItem();
		}
	}

	private void internalDeleteTopCacheItem()
	{
		// Min orders through CompareTo, giving the entry with the earliest last access time; on an
		// empty list it returns null and nothing is removed.
		CacheItem topCacheItem = cache.Min();
		if (topCacheItem != null)
		{
			// The static path deletes the entry from disk if it still exists, or just drops it
			// from the list if it is already gone.
			RemoveCacheItem(topCacheItem.fileSystemInfo);
		}
	}
}
// ********************************************************************************
// 
// ********************************************************************************
[Serializable]
public class CacheItem : IComparable
{
	public FileSystemInfo fileSystemInfo { get; private set; }
	public long size { get; private set; }
	// ********************************************************************************
	//
	// ********************************************************************************
	public CacheItem(FileSystemInfo fileSystemInfo)
	{
		this.fileSystemInfo = fileSystemInfo;
		// A FileSystemInfo that is neither a FileInfo nor a DirectoryInfo keeps size 0.
		size = 0;

		FileInfo fileInfo = fileSystemInfo as FileInfo;
		if (fileInfo != null)
		{
			size = fileInfo.Length;
		}

		DirectoryInfo directoryInfo = fileSystemInfo as DirectoryInfo;
		if (directoryInfo != null)
		{
			// Counts files in every subfolder; for example, files of 100 and 250 bytes give a size
			// of 350.
			string[] files = Directory.GetFiles(directoryInfo.FullName, "*.*", SearchOption.AllDirectories);
			for(int i = 0; i < files.Length; i++)
			{
				fileInfo = new FileInfo(files[i]);
				size += fileInfo.Length;
			}
		}
	}
	public void Delete()
	{
		FileInfo fileInfo = fileSystemInfo as FileInfo;
		if(fileInfo != null)
		{
			File.Delete(fileInfo.FullName);
		}

		DirectoryInfo directoryInfo = fileSystemInfo as DirectoryInfo;
		if(directoryInfo != null)
		{
			Directory.Delete(directoryInfo.FullName, true);
		}
	}
	// ********************************************************************************
	//
	// ********************************************************************************
	#region IComparable Methods
	public int CompareTo(object obj)
	{
		if (obj == null)
		{
			return 1;
		}

		CacheItem cacheItem = obj as CacheItem;
		if (cacheItem != null)
		{
			// Earlier access sorts first, so the least recently accessed entry is the minimum.
			return fileSystemInfo.LastAccessTime.CompareTo(cacheItem.fileSystemInfo.LastAccessTime);
		}
		else
		{
			throw new ArgumentException("Object is not a CacheItem");
		}
	}
	// ********************************************************************************
	//
	// ********************************************************************************
	#endregion
	#region IEquatable Methods
	public override bool Equals(object obj)
	{
		if (obj == null)
		{
			return false;
		}

		CacheItem cacheItem = obj as CacheItem;
		if (cacheItem != null)
		{
			// Identity is the full path alone; size and access time play no part.
			return (fileSystemInfo.FullName == cacheItem.fileSystemInfo.FullName);
		}
		else
		{
			throw new ArgumentException("Object is not a CacheItem");
		}
	}
	// ********************************************************************************
	// 
	// ********************************************************************************
	#endregion
	#region ToString Methods
	public override string ToString()
	{
		return fileSystemInfo.FullName + " (" + size + " bytes)";
	}
	// ********************************************************************************
	//
	// ********************************************************************************
	#endregion
	#region IEnumerator Methods
	#endregion
}
