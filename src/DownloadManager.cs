/*
 * Fetches data and files over HTTP through coroutines on its one instance. A data request is read
 * by the kind of its URL: items go to BrowserItemManager, the latest app version to
 * VersionManager, and id lists to the home banner or the layout. The raw text of each readable
 * answer is kept in a JSON file, so a later offline or server-failed request can replay it. File
 * downloads stream into a random .part file in the cache, are moved into place when done, and are
 * checked against a SHA-256 hex header. Progress lives on the caller's DownloadData. Verified ids
 * persist in PlayerPrefs, and zip archives unpack with a lookup of the platform's executable.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Networking;

public class DownloadManager : Singleton<DownloadManager>
{
    // ********************************************************************************
    // 
    // ********************************************************************************
    public delegate void RequestedDataResolved(string url);
    /// <summary>
    /// Raised with the requested URL after every data request finishes, whether it succeeded,
    /// replayed a kept answer or failed outright.
    /// </summary>
    public static event RequestedDataResolved OnRequestedDataResolved;

    // Set before start: drop the kept answers / the verified list
    public static bool ResetDataRequests = false;
    /// <summary>
    /// Both flags act once: GetKeptAnswers and LoadVerified each clear theirs on their next call
    /// after deleting the stored data.
    /// </summary>
    public static bool ResetVerified = false;

    public static bool DebugDisplay = false;
    public static bool DownloadAll = false;

    public static int NumDownloadingApps
    {
        get
        {
            if (instance)
            {
                // Counts running downloads flagged as binaries; cancelled and finished ones are
                // already out of the table.
                return instance.fileDownloads.Values.Count(download => download.isBinary);
            }

            return 0;
        }
    }

    const string integrityHeader = "X-File-Integrity";
    const string verifiedKey = "VerifiedIDs";
    const string keptAnswersFileName = "dataRequests.json";

    KeptAnswers keptAnswers;
    /// <summary>
    /// Running downloads keyed by URL. This key is what turns a second download of the same URL
    /// into a no-op.
    /// </summary>
    Dictionary<string, FileDownload> fileDownloads = new Dictionary<string, FileDownload>();

    class FileDownload
    {
        public UnityWebRequest request;
        public DownloadData data;
        public string tempPath;
        public bool isBinary;
        /// <summary>
        /// Set by CancelDownload, so the running coroutine stops polling and only deletes its
        /// partial file.
        /// </summary>
        public bool cancelled;
    }
    // ********************************************************************************
    // Folders
    // ********************************************************************************
    public static string GetDataDirectoryPath()
    {
        string path = Application.persistentDataPath;
        // CreateDirectory returns quietly when the folder exists, so these getters can be called
        // every time.
        Directory.CreateDirectory(path);
        return path;
    }

    public static string GetCacheDirectoryPath()
    {
        string path = Path.Combine(GetDataDirectoryPath(), "Cache");
        Directory.CreateDirectory(path);
        return path;
    }
    // ********************************************************************************
    // Data requests
    // ********************************************************************************
    public static void RequestData(string url)
    {
        if (instance)
        {
            instance.StartCoroutine(instance.DoRequestData(url, true));
        }
    }

    // A list page is followed by its next page (if any), so the views know more ids than they show ("more")
    private IEnumerator DoRequestData(string url, bool fetchNextPage)
    {
        string nextPageURL = null;
        using (UnityWebRequest www = UnityWebRequest.Get(url))
        {
            yield return www.SendWebRequest();
            if (!www.isNetworkError && !www.isHttpError)
            {
                string text = www.downloadHandler.text;
                // Only answers that parse and are filed get kept, so an unreadable body never
                // replaces a good kept answer.
                if (FileRequestedData(url, text, out nextPageURL))
                {
                    KeepAnswer(url, text);
                }
            }
            else
            {
                Debug.Log("Request of " + url + " failed: " + www.error);

                // No answer (offline) or a server fault: use the last good answer. A 404 means gone.
                string keptAnswer = GetKeptAnswer(url);
                // When offline, or on a 503, the kept text is replayed. A 404 or other 4xx files
                // nothing, so the stored items stay as they were.
                if ((www.isNetworkError || www.responseCode >= 500) && keptAnswer != null)
                {
                    FileRequestedData(url, keptAnswer, out nextPageURL);
                }
            }
        }

        if (OnRequestedDataResolved != null)
        {
            OnRequestedDataResolved(url);
        }

        // The follow-up passes false, so one request loads at most its own page and the next, not
        // the whole chain.
        if (fetchNextPage && nextPageURL != null)
        {
            StartCoroutine(DoRequestData(nextPageURL, false));
        }
    }

    // Files an answer by the kind of its URL; false if it can't be read
    private bool FileRequestedData(string url, string text, out string nextPageURL)
    {
        nextPageURL = null;
        try
        {
            // Checked in this order, so a URL containing "/browserItem/" counts as an item answer
            // even if it also has a list marker.
            if (url.Contains("/browserItem/"))
            {
                BrowserItem browserItem = JsonUtility.FromJson<BrowserItem>(text);
                // JsonUtility returns an object even for JSON lacking fields. An empty id marks
                // the text as not an item, and returning false keeps it out of the kept answers.
                if (string.IsNullOrEmpty(browserItem.id))
                {
                    return false;
                }
                BrowserItemManager.AddBrowserItems(new BrowserItem[] { browserItem }, false);
            }
            else if (url.Contains("/version/"))
            {
                VersionAnswer versionAnswer = JsonUtility.FromJson<VersionAnswer>(text);
                VersionManager.LatestVersion = versionAnswer.version;
                VersionManager.LatestDownloadItem = VersionManager.GetPrimaryDownableItem(versionAnswer.downloadableItems);
            }
            else
            {
                bool isBanner = url.Contains("/featured/") || url.Contains("/pro-optimized/");
                bool isList = url.Contains("/recent/") || url.Contains("/active-items/") || url.Contains("/search/");
                // Any other URL isn't understood: nothing is filed and the answer isn't kept.
                if (!isBanner && !isList)
                {
                    return false;
                }

                BrowserItemList browserItemList = JsonUtility.FromJson<BrowserItemList>(text);
                BrowserItem[] results = browserItemList.results;
                BrowserItemManager.AddBrowserItems(results, false);

                // Null entries and entries without ids are dropped, just as AddBrowserItems skips
                // them.
                string[] ids = results.Where(item => item != null && !string.IsNullOrEmpty(item.id)).Select(item => item.id).ToArray();
                if (isBanner)
                {
                    HomeViewController.BannerIDs = ids;
                }
                else if (ViewManager.ContainsView(url.Contains("/search/") ? ViewManager.ViewType.Search : ViewManager.ViewType.Home))
                {
                    // a late answer of a view that is gone does not replace the shown view's list
                    LayoutManager.SetBrowserItemIDs(GetPagedIDs(url, ids));
                    // Only URLs with a page number and a non-empty next link get a follow-up. For
                    // example, ...?page=2 leads to ...?page=3.
                    if (!string.IsNullOrEmpty(browserItemList.next) && Regex.IsMatch(url, @"[?&]page=\d+"))
                    {
                        nextPageURL = GetPageURL(url, GetPage(url) + 1);
                    }
                }
            }

            return true;
        }
        catch (Exception e)
        {
            Debug.Log("Can't read the answer of " + url + ": " + e.Message);
            return false;
        }
    }

    private static int GetPage(string url)
    {
        Match match = Regex.Match(url, @"[?&]page=(\d+)");
        // A URL without a page parameter counts as page 1.
        return match.Success ? int.Parse(match.Groups[1].Value) : 1;
    }

    private static string GetPageURL(string url, int page)
    {
        Match match = Regex.Match(url, @"([?&]page=)\d+");
        // Rewrites only the digits of the first page= match: "/recent/?page=3&x=1" with page 4
        // becomes "/recent/?page=4&x=1".
        return url.Substring(0, match.Index) + match.Groups[1].Value + page + url.Substring(match.Index + match.Length);
    }

    // Page N adds its ids to those of pages 1..N-1 (their kept answers)
    private string[] GetPagedIDs(string url, string[] ids)
    {
        List<string> pagedIDs = new List<string>();
        // Rebuilds earlier pages from their kept answers so the list grows page by page. For page
        // 3 it reads the kept answers of page=1 and page=2, then appends page 3's ids. A page
        // never kept leaves its ids out.
        for (int page = 1; page < GetPage(url); page++)
        {
            string keptAnswer = GetKeptAnswer(GetPageURL(url, page));
            if (keptAnswer != null)
            {
                // Reads the kept text through the ids-only shape, since nothing else is needed
                // here.
                BrowserItemIDList browserItemIDList = JsonUtility.FromJson<BrowserItemIDList>(keptAnswer);
                pagedIDs.AddRange(browserItemIDList.results.Where(item => item != null && !string.IsNullOrEmpty(item.id) && !pagedIDs.Contains(item.id)).Select(item => item.id));
            }
        }
        // Repeats are dropped while the first-seen order is kept.
        pagedIDs.AddRange(ids.Where(id => !pagedIDs.Contains(id)));

        return pagedIDs.ToArray();
    }
    // ********************************************************************************
    // Kept answers (last good answer of each data URL, for offline use)
    // ********************************************************************************
    private KeptAnswers GetKeptAnswers()
    {
        string path = Path.Combine(GetDataDirectoryPath(), keptAnswersFileName);
        // The reset deletes both the file and the cached object, so the load below starts empty.
        if (ResetDataRequests)
        {
            ResetDataRequests = false;
            keptAnswers = null;
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }

        if (keptAnswers == null)
        {
            // A missing or unreadable file throws and is ignored, which ends in a fresh empty set.
            try
            {
                keptAnswers = JsonUtility.FromJson<KeptAnswers>(File.ReadAllText(path));
            }
            catch
            {
            }

            // The two lists pair by index. When their counts differ the pairing is lost, so
            // everything is dropped.
            if (keptAnswers == null || keptAnswers.urls.Count != keptAnswers.answers.Count)
            {
                keptAnswers = new KeptAnswers();
            }
        }

        return keptAnswers;
    }

    private string GetKeptAnswer(string url)
    {
        KeptAnswers answers = GetKeptAnswers();
        // Matches by exact URL text, so the same query with parameters in another order is a
        // different entry.
        int index = answers.urls.IndexOf(url);
        return index >= 0 ? answers.answers[index] : null;
    }

    private void KeepAnswer(string url, string text)
    {
        KeptAnswers answers = GetKeptAnswers();
        int index = answers.urls.IndexOf(url);
        if (index >= 0)
        {
            // Replacing in place keeps the index pairing of urls and answers.
            answers.answers[index] = text;
        }
        else
        {
            answers.urls.Add(url);
            answers.answers.Add(text);
        }

        try
        {
            // The whole set is rewritten on each kept answer. If the write fails, the cached copy
            // still serves the rest of the session.
            File.WriteAllText(Path.Combine(GetDataDirectoryPath(), keptAnswersFileName), JsonUtility.ToJson(answers));
        }
        catch (Exception e)
        {
            Debug.Log("Can't keep the answer of " + url + ": " + e.Message);
        }
    }
    // ********************************************************************************
    // Files
    // ********************************************************************************
    // useCache: false fetches the file from the server (nothing asks for a cached copy)
    public static void DownloadFile(string url, DownloadData data, DownloadableItem.Downloaded onDownloaded, bool isBinary, bool useCache)
    {
        if (!instance || string.IsNullOrEmpty(url))
        {
            return;
        }

        // A second request for a URL already downloading is ignored, and its onDownloaded never
        // fires.
        if (IsDownloading(url))
        {
            Debug.Log("Already downloading " + url);
            return;
        }

        FileDownload download = new FileDownload();
        download.data = data;
        download.isBinary = isBinary;
        // A random .part name lets several downloads share the cache folder without clashing.
        download.tempPath = Path.Combine(GetCacheDirectoryPath(), Path.GetRandomFileName() + ".part");
        // Registered before the coroutine starts, so IsDownloading is true right away.
        instance.fileDownloads[url] = download;

        // Downloading from now on
        data.progress = 0.01f;
        instance.StartCoroutine(instance.DoDownloadFile(url, download, onDownloaded));
    }

    private IEnumerator DoDownloadFile(string url, FileDownload download, DownloadableItem.Downloaded onDownloaded)
    {
        DownloadData data = download.data;
        UnityWebRequest www = UnityWebRequest.Get(url);
        DownloadHandlerFile downloadHandlerFile = new DownloadHandlerFile(download.tempPath);
        // The partial file is removed automatically when the request is aborted, as CancelDownload
        // does.
        downloadHandlerFile.removeFileOnAbort = true;
        www.downloadHandler = downloadHandlerFile;
        download.request = www;

        AsyncOperation operation = www.SendWebRequest();
        while (!operation.isDone && !download.cancelled)
        {
            // Clamped to 0.01..0.99 while running because 0 and 1 mean not started and finished
            // elsewhere; a reported 0 still shows as 0.01.
            data.progress = Mathf.Clamp(www.downloadProgress, 0.01f, 0.99f);
            yield return null;
        }

        bool succeeded = !download.cancelled && !www.isNetworkError && !www.isHttpError;
        // The header is read before Dispose frees the response.
        string integrity = succeeded ? www.GetResponseHeader(integrityHeader) : null;
        string error = www.error;
        www.Dispose();

        // CancelDownload has already reset the data
        if (download.cancelled)
        {
            // The cancelled path never calls onDownloaded and leaves the table alone, since
            // CancelDownload already removed the entry.
            DeleteFile(download.tempPath);
            yield break;
        }
        // Removed before the callback, so onDownloaded may start a new download of the same URL.
        fileDownloads.Remove(url);

        if (succeeded)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(data.path));
                // The overwrite flag replaces an older file at the destination.
                File.Move(download.tempPath, data.path, true);
                // True when the hash matches the header or when there is no header to compare.
                data.verified = IsIntact(data.path, integrity);
                data.progress = 1.0f;
            }
            catch (Exception e)
            {
                // A failed move or check falls through to the failure path below, which deletes
                // the part file and resets progress to 0.
                error = e.Message;
                succeeded = false;
            }
        }

        if (!succeeded)
        {
            Debug.Log("Download of " + url + " failed: " + error);
            DeleteFile(download.tempPath);
            data.progress = 0.0f;
            // Nothing to verify: the item must not retry at once
            data.verified = true;
        }

        if (onDownloaded != null)
        {
            // Called on success and failure alike with the destination path; progress tells the
            // two apart, 1 for success and 0 for failure.
            onDownloaded(data.path);
        }
    }

    public static bool IsDownloading(string url)
    {
        return instance && url != null && instance.fileDownloads.ContainsKey(url);
    }

    public static bool CancelDownload(string url)
    {
        FileDownload download;
        // Returns false for an unknown URL and leaves any DownloadData untouched.
        if (!instance || url == null || !instance.fileDownloads.TryGetValue(url, out download))
        {
            return false;
        }

        instance.fileDownloads.Remove(url);
        download.cancelled = true;
        download.data.progress = 0.0f;
        // Abort ends the request, and the polling loop sees cancelled on its next frame.
        download.request.Abort();

        return true;
    }

    private static void DeleteFile(string path)
    {
        // Errors are ignored, so a locked or vanished file never stops the caller.
        try
        {
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }
        catch (Exception)
        {
        }
    }
    // ********************************************************************************
    // Verification against the server's integrity header (hex sha256)
    // ********************************************************************************
    public static void VerificationCheck(string url, DownloadData data, DownloadableItem.Downloaded onDownloaded)
    {
        if (instance)
        {
            instance.StartCoroutine(instance.DoVerificationCheck(url, data, onDownloaded));
        }
    }

    private IEnumerator DoVerificationCheck(string url, DownloadData data, DownloadableItem.Downloaded onDownloaded)
    {
        // A HEAD request fetches only headers, so the hash is read without downloading the file
        // again.
        using (UnityWebRequest www = UnityWebRequest.Head(url))
        {
            yield return www.SendWebRequest();
            // On failure, data.verified is unchanged and onDownloaded isn't called, so the caller
            // hears nothing back.
            if (www.isNetworkError || www.isHttpError)
            {
                // Can't check now: keep the file
                Debug.Log("Verification of " + url + " failed: " + www.error);
                yield break;
            }

            data.verified = IsIntact(data.path, www.GetResponseHeader(integrityHeader));
        }

        if (onDownloaded != null)
        {
            onDownloaded(data.path);
        }
    }

    private static bool IsIntact(string path, string integrity)
    {
        // Nothing to compare (no header, or an archive already unpacked)
        if (string.IsNullOrEmpty(integrity) || !File.Exists(path))
        {
            return true;
        }

        using (FileStream stream = File.OpenRead(path))
        {
            // The hash is computed over a stream, not a buffer holding the whole file. The
            // comparison trims the header and ignores case, so a header " 9F2A…" matches a
            // computed "9f2a…".
            return Convert.ToHexString(SHA256.HashData(stream)).Equals(integrity.Trim(), StringComparison.OrdinalIgnoreCase);
        }
    }

    /// <summary>
    /// Reads the list from PlayerPrefs on every call with no caching, so each Get, Add or Remove
    /// sees the latest stored list.
    /// </summary>
    private static ListWrapper LoadVerified()
    {
        if (ResetVerified)
        {
            ResetVerified = false;
            PlayerPrefs.DeleteKey(verifiedKey);
        }

        ListWrapper verified = null;
        try
        {
            // Bad stored JSON throws, and the catch leaves null, which the check below turns into
            // a new list.
            verified = JsonUtility.FromJson<ListWrapper>(PlayerPrefs.GetString(verifiedKey, "{\"l\":[]}"));
        }
        catch
        {
        }

        if (verified == null)
        {
            verified = new ListWrapper();
        }

        return verified;
    }

    public static bool GetVerified(string id)
    {
        return LoadVerified().Contains(id);
    }

    public static void AddVerified(string id)
    {
        ListWrapper verified = LoadVerified();
        // Written back only when the list changes, so repeated adds cost no write.
        if (!verified.Contains(id))
        {
            verified.Add(id);
            PlayerPrefs.SetString(verifiedKey, JsonUtility.ToJson(verified));
        }
    }

    public static void RemoveVerified(string id)
    {
        ListWrapper verified = LoadVerified();
        if (verified.Contains(id))
        {
            verified.Remove(id);
            PlayerPrefs.SetString(verifiedKey, JsonUtility.ToJson(verified));
        }
    }
    // ********************************************************************************
    // Archives and applications
    // ********************************************************************************
    public static void DecompressArchive(string archivePath, CompressionData data, DownloadableItem.Decompressed onDecompressed)
    {
        try
        {
            // Existing files are overwritten. A failure is only logged and the steps below still
            // run, so onDecompressed fires even when nothing was unpacked.
            ZipFile.ExtractToDirectory(archivePath, data.directoryPath, true);
        }
        catch (Exception e)
        {
            Debug.Log("Can't decompress " + archivePath + ": " + e.Message);
        }

        data.SetApplicationPath();

        if (onDecompressed != null)
        {
            onDecompressed(data.applicationPath);
        }
    }

    // This platform's executable in the directory: Windows *.exe, macOS *.app, Linux *.x86_64
    public static string GetApplicationPathInDirectory(string directoryPath)
    {
        // Returns null when there is no folder to search.
        if (string.IsNullOrEmpty(directoryPath) || !Directory.Exists(directoryPath))
        {
            return null;
        }

        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            // Sorting makes the pick stable between runs, and Unity's crash handler is skipped.
            // With Game.exe and UnityCrashHandler64.exe, this returns Game.exe.
            return Directory.GetFiles(directoryPath, "*.exe", SearchOption.AllDirectories).OrderBy(path => path)
                .FirstOrDefault(path => !Path.GetFileName(path).StartsWith("UnityCrashHandler"));
        }

        if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
        {
            // App bundles are folders on macOS, hence the directory search.
            return Directory.GetDirectories(directoryPath, "*.app", SearchOption.AllDirectories).OrderBy(path => path).FirstOrDefault();
        }

        // Every other OS looks for .x86_64 files and returns null if there are none.
        return Directory.GetFiles(directoryPath, "*.x86_64", SearchOption.AllDirectories).OrderBy(path => path).FirstOrDefault();
    }
}
// ********************************************************************************
// Answers of the server
// ********************************************************************************
[Serializable]
public class BrowserItemList
{
    /// <summary>
    /// Non-empty when the server has another page; only its presence is checked, not its value.
    /// </summary>
    public string next;
    public BrowserItem[] results = new BrowserItem[0];
}

[Serializable]
public class BrowserItemIDList
{
    /// <summary>
    /// The same results shape as BrowserItemList, read for ids only.
    /// </summary>
    public BrowserItemID[] results = new BrowserItemID[0];
}

[Serializable]
public class BrowserItemID
{
    public string id;
}

[Serializable]
public class VersionAnswer
{
    public string version;
    public DownloadableItem[] downloadableItems = new DownloadableItem[0];
}

// The last good answer of each data URL (dataRequests.json in the data folder)
[Serializable]
public class KeptAnswers
{
    /// <summary>
    /// Parallel lists: answers[i] is the kept text for urls[i].
    /// </summary>
    public List<string> urls = new List<string>();
    public List<string> answers = new List<string>();
}
