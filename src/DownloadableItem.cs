using System;
using System.Linq;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

[Serializable]
public class DownloadableItem : ISerializationCallbackReceiver
{
    // ==========================================================

    public string id;
    // Browser item this is linked to
    public string browserItem;
    // The item
    public string itemFile;
    // Platform this is for
    public string platformType;
    // New version being made
    public string version;
    // Most recent update
    public string lastUpdated;
    // When this item was uploaded
    public string createdAt;

    private DownloadData downloadData;
    private CompressionData compressionData;
    private Downloaded internalOnDownloaded;

    // ===========================================================

    public delegate void Downloaded(string path);
    public event Downloaded OnDownloaded;

    public delegate void Decompressed(string path);
    public event Decompressed OnDecompressed;

    // ===========================================================

    public void OnBeforeSerialize()
    {
    }

    // Used for items selected from the library
    public void OnAfterDeserialize()
    {
        if (!string.IsNullOrEmpty(platformType) && !platformType.Contains("Binary"))
        {
            Initialize(Path.Combine(DownloadManager.GetCacheDirectoryPath(), browserItem));
        }
    }

    // ===========================================================

    void Awake()
    {
    }

    // The home directory for this browser item
    public void Initialize(string browserItemDirectory)
    {
        // Set data objects
        downloadData = new DownloadData();
        downloadData.path = Path.Combine(browserItemDirectory, Path.GetFileName(itemFile));

        if (platformType.Contains("Binary"))
        {
            compressionData = new CompressionData();

            compressionData.directoryPath = Path.Combine(browserItemDirectory, Path.GetFileNameWithoutExtension(itemFile));

            // If the application is already in its final resting place
            if (Directory.Exists(compressionData.directoryPath) == true)
            {
                compressionData.SetApplicationPath();
            }
            // If the application archive is already downloaded but not decompressed
            else if (File.Exists(GetDownloadPath()) == true)
            {
                downloadData.progress = 1.0f;
                Decompress();
            }
        }

        // Check if the item is already on disk
        string localPath = GetPath(false);
        downloadData.progress = (File.Exists(localPath) || Directory.Exists(localPath)) ? 1.0f : 0.0f;

        // Get the verified status if needed
        downloadData.verified = DownloadManager.GetVerified(id);

        internalOnDownloaded = new Downloaded(internalDownloaded);

        if (!string.IsNullOrEmpty(itemFile) && DownloadManager.IsDownloading(itemFile) == false)
        {
            if (downloadData.progress == 0.0f)
            {
                // Only previews are downloaded automatically
                if (platformType == "2D Preview" || platformType == "3D Preview")
                {
                    Download();
                }
            }
            else if (downloadData.progress == 1.0f && downloadData.verified == false)
            {
                DownloadManager.VerificationCheck(itemFile, downloadData, internalOnDownloaded);
            }
        }
    }

    public bool Download()
    {
        // No network means no download
        if (DeviceManager.GetIsInternetConnected() == false)
        {
#if UNITY_EDITOR
            Debug.LogFormat("No network, item id {0} will not be downloaded", id);
#endif
            return false;
        }

        bool isBinary = platformType.Contains("Binary");
        if (itemFile != null)
        {
            string downloadDirectory = Path.GetDirectoryName(downloadData.path);
            if (Directory.Exists(downloadDirectory) == false)
            {
                Directory.CreateDirectory(downloadDirectory);
            }

            DownloadManager.DownloadFile(itemFile, downloadData, internalOnDownloaded, isBinary, false);
            return true;
        }
        else
        {
            return false;
        }
    }

    public void CancelDownload()
    {
        bool cancelled = DownloadManager.CancelDownload(itemFile);

        if (cancelled == true)
        {
            Delete();
        }
        else
        {
            Debug.Log("Download manager failed to cancel download of " + BrowserItemManager.GetBrowserItemByID(browserItem).displayName);
        }
    }

    public void Delete()
    {
        if (downloadData != null)
        {
            // Deletion of a file
            string path = GetDownloadPath();

            string shortcutPath = InfoViewController.GetShortCutPath(BrowserItemManager.GetBrowserItemByID(browserItem));

            if (File.Exists(shortcutPath))
            {
                File.Delete(shortcutPath);
            }

            if (File.Exists(path) == true )
            {
                // Remove verification
                DownloadManager.RemoveVerified(id);
                try
                {
                    File.Delete(path);
                }
                catch (System.Exception)
                {
                }
            }

            // Deletion of a compressed binary
            if (compressionData != null)
            {
                if (Directory.Exists(compressionData.directoryPath) == true)
                {
                    try
                    {
                        Directory.Delete(compressionData.directoryPath, true);
                    }
                    catch (Exception e)
                    {
                        Debug.Log("can't delete uncompressed directory: " + e.Message);
                    }
                }
            }

            // if the download directory is empty, delete it
            string downloadDirectory = Directory.GetParent(path).FullName;
            if (Directory.Exists(downloadDirectory) == true)
            {
                if (Directory.GetFileSystemEntries(downloadDirectory).Length == 0)
                {
                    Directory.Delete(downloadDirectory);
                }
            }

            downloadData.progress = 0.0f;
        }
    }

    public void internalDownloaded(string path)
    {
        if (downloadData != null)
        {
            // If the binary was verified then add to verified list
            if (downloadData.verified == true)
            {
                DownloadManager.AddVerified(id);
            }
            else
            {
                Delete();
                Download();
                return;
            }
        }

        // If the file is an archive then decompress it
        if (File.Exists(path) && Path.GetExtension(itemFile) == ".zip")
        {
            Decompress();
        }

        if (OnDownloaded != null)
        {
            OnDownloaded(path);
        }
    }

    // This is the path to the download no matter what
    public string GetDownloadPath()
    {
        if (downloadData != null)
        {
            return downloadData.path;
        }
        else
        {
            return null;
        }
    }

    // This is the path to what will be loaded
    public string GetPath(bool addPrefix = false)
    {
        string prefix = string.Empty;

        if (addPrefix == true)
        {
            prefix = "file:///";
        }

        if (compressionData != null)
        {
            return prefix + compressionData.applicationPath;
        }
        else
        {
            return prefix + GetDownloadPath();
        }
    }

    public float GetProgress()
    {
        if (downloadData != null)
        {
            return downloadData.progress;
        }
        else
        {
            return 0.0f;
        }
    }

    public void Decompress()
    {
        // Only decompress if can or need to
        if (compressionData == null)
        {
            return;
        }

        string downloadPath = null;
        if (downloadData != null)
        {
            downloadPath = downloadData.path;
        }
        if (File.Exists(downloadPath) == false || 
            Directory.Exists(compressionData.directoryPath) == true || 
            GetProgress() < 1.0f)
        {
            return;
        }
        DownloadManager.DecompressArchive(downloadPath, compressionData, OnDecompressed);

        if (compressionData.applicationPath == null)
        {
            Delete();
        }

        // Remove the archive if it exists
        if (File.Exists(downloadData.path) == true)
        {
            File.Delete(downloadData.path);
        }

        Debug.Log("Decompress " + itemFile);
    }

    public override string ToString()
    {
        return JsonUtility.ToJson(this, true);
    }
}

// This is a comprehensive list of controls that are supported per AppManifest
[System.Serializable]
public class ControlsItem
{
    public string SQUARE_LG_BTN;
    public string LEFT_LG_BTN;
    public string RIGHT_LG_BTN;
    public string CIRCLE_LG_BTN;
    public string HOME_LG_BTN;
    public string LEAP;
    public string KEYBOARD;
    public string VOICE;
    public string PHONE;
}
