/*
 * A serializable catalog entry whose fields are filled by name from JSON answers. It picks one of
 * its downloadable files by platform type and keeps two flags. The primary file depends on
 * contentType: a program resolves to the binary for the running OS, and anything else resolves to
 * the "3D Preview" entry. The new flag persists in PlayerPrefs under a key built from the id, so
 * it outlives the object. The playing flag lives only in memory.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;

[Serializable]
public class BrowserItem
{
    // ==========================================================

    public string id;
    public string displayName;
    public string description;
    public string featuredDescription;
    public string tagline;
    // "program", "video" or "image"
    public string contentType;
    public int leap_required;
    /// <summary>
    /// The loops below assume this is never null, and the initializer gives a new item an empty
    /// array.
    /// </summary>
    public DownloadableItem[] downloadableItems = new DownloadableItem[0];
    public string shareableLink;
    public string version;
    public string min_support;
    public string arguments;
    public string window_name;
    public string[] tool_types = new string[0];

    private bool isPlaying = false;

    private const string isNewKeyPrefix = "IsNew_";

    // ===========================================================

    public DownloadableItem GetDownloadableItemByPlatformType(string platformType)
    {
        for (int i = 0; i < downloadableItems.Length; i++)
        {
            // The first match wins and null slots are skipped. Null comes back when nothing
            // matches, for example a video without a "3D Preview" entry.
            if (downloadableItems[i] != null && downloadableItems[i].platformType == platformType)
            {
                return downloadableItems[i];
            }
        }

        return null;
    }

    // A program: the binary of this platform; a video or an image: its 3D preview
    public DownloadableItem GetPrimaryDownloadableItem()
    {
        if (contentType == "program")
        {
            return GetDownloadableItemByPlatformType(GetPlatformBinaryType());
        }

        return GetDownloadableItemByPlatformType("3D Preview");
    }

    /// <summary>
    /// Only Windows and macOS are checked by name, so every other OS falls to the Linux binary.
    /// </summary>
    private static string GetPlatformBinaryType()
    {
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            return "WIN Binary";
        }
        else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
        {
            return "OSX Binary";
        }

        return "LINUX Binary";
    }

    public List<string> GetToolTypes()
    {
        // This is a copy, so callers may change the list without touching tool_types.
        return new List<string>(tool_types);
    }

    // ===========================================================

    public bool GetIsNew()
    {
        // An unset key reads as 0, so an item never marked counts as not new. For id "42" the key
        // is IsNew_42.
        return PlayerPrefs.GetInt(isNewKeyPrefix + id, 0) == 1;
    }

    public void SetIsNew(bool isNew)
    {
        PlayerPrefs.SetInt(isNewKeyPrefix + id, isNew ? 1 : 0);
    }

    public bool GetIsPlaying()
    {
        return isPlaying;
    }

    public void SetIsPlaying(bool playing)
    {
        isPlaying = playing;
    }
}
