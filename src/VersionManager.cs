using UnityEngine;
using System.IO;
using System.Diagnostics;


public class VersionManager : Singleton<VersionManager>
{
    public string appVersionString;//app version

    /// <summary>
    /// Holds the version of the previous run so Awake can detect an upgrade.
    /// </summary>
    const string appVersionStringKey = "appVersion";//const key represents the app version

    /// <summary>
    /// 0 means check for updates. The checkbox stores 1 when ticked, which turns checking off on
    /// later launches.
    /// </summary>
    const string doNotCheckUpdateKey = "checkForUpdate";

    //the latestVersion is set once,after initializing by versionManager,so we finally know the version number
    private string latestVersion = string.Empty;
    private DownloadableItem downloadableItem;


    public bool cleanRemindSetting = false;

    //latest version number getter and setter
    public static string LatestVersion
    {
        get
        {
            if (Singleton<VersionManager>.instance != null)
            {
                return Singleton<VersionManager>.instance.latestVersion;
            }
            return null;
        }
        set
        {
            if (Singleton<VersionManager>.instance != null)
            {
                Singleton<VersionManager>.instance.latestVersion = value;
            }
        }
    }

    //published DownloadableItem getter and setter 
    public static DownloadableItem LatestDownloadItem
    {
        get
        {
            if (Singleton<VersionManager>.instance != null)
            {
                return Singleton<VersionManager>.instance.downloadableItem;
            }
            return null;
        }
        set
        {
            if (Singleton<VersionManager>.instance != null)
            {
                Singleton<VersionManager>.instance.downloadableItem = value;
            }
        }
    }

    //The app version gotten from the checking json is stored in the appVersionString, so the app version is accessed through the appVersionString
    //System.Version is a generic class
    //grab app verion from Appversionstring
    void Awake()
    {

        //init current app version
        System.Version appVersion = new System.Version (appVersionString.Replace ('b','.'));
        //init installer version

        if (PlayerPrefs.HasKey (appVersionStringKey)) {
            System.Version lastVersion = new System.Version (PlayerPrefs.GetString (appVersionStringKey).Replace ('b','.'));

            // Migration flags are set only on an upgrade, and several can apply at once when the
            // previous run predates more than one threshold.
            if (appVersion > lastVersion) {
                //version 0.5.0, add new param to request dataset
                if (lastVersion < (new System.Version ("0.5.0"))) {
                    DownloadManager.ResetDataRequests = true;
                }

                //version 0.3.7, reset the verified dataset in case of new file integrity values
                if (lastVersion < (new System.Version ("0.3.7"))) {
                    DownloadManager.ResetVerified = true;
                }



            }
        }
        //update value in UnityPlayerPrefs
        PlayerPrefs.SetString (appVersionStringKey, appVersionString);

        // downloadDir is static and set here, so it must exist before Start, the callbacks and the
        // installer scans use it.
        downloadDir = DownloadManager.GetCacheDirectoryPath() + "/LibraryInstaller";
        //create folder to save the downloaded installer
        if (!Directory.Exists (downloadDir)) {
            
            Directory.CreateDirectory (downloadDir);
        }

        if (cleanRemindSetting)
        {
            PlayerPrefs.DeleteKey(doNotCheckUpdateKey);
        }

        // Defaults to 0 so update checks are on.
        if (!PlayerPrefs.HasKey(doNotCheckUpdateKey))
        {
            PlayerPrefs.SetInt(doNotCheckUpdateKey, 0);
        }

        UnityEngine.Debug.Log ("Current Library Version: " + appVersionString);
        UnityEngine.Debug.Log ("Current Operating System: " + SystemInfo.operatingSystem);

    }

    void Start()
    {
        if(PlayerPrefs.GetInt(doNotCheckUpdateKey) == 0)
        {
            //connect to the server, get the file
            UnityEngine.Debug.Log("request version updates");
            DownloadManager.RequestData("http://updates.example/version/");
            //subscribe the event
            DownloadManager.OnRequestedDataResolved += VersionResolved;
        }
        UnityEngine.Debug.Log("don't request version updates");
    }

    //a static instance can call to reload the version checking automatically
    public static void Request()
    {
        
        if (Singleton<VersionManager>.instance)
        {


            DownloadManager.RequestData("http://updates.example/version/");
            //subscribe the event
            DownloadManager.OnRequestedDataResolved += Singleton<VersionManager>.instance.VersionResolved;
        }
    }

    //update version by OS to choose right item path
    public static DownloadableItem GetPrimaryDownableItem(DownloadableItem[] downloadableItems)
    {
        // An empty array yields null. The first item with exactly ".exe" wins, and the match is
        // case-sensitive.
        if (downloadableItems.Length < 1)
        {
            return null;
        }

        string extension = ".exe";

        foreach (DownloadableItem item in downloadableItems)
        {
            if (Path.GetExtension(item.itemFile).Equals(extension))
            {
                return item;
            }
        }
        return null;
    }


    /// <summary>
    /// Every resolved request reaches this handler, so it filters by URL and then unsubscribes.
    /// latestVersion and downloadableItem are expected to be set through the static setters before
    /// this fires.
    /// </summary>
    void VersionResolved(string url)
    {
        //resolve urls to find the correct item
        if (url != "http://updates.example/version/")
        {
            return;
        }
        //unsubscribe
        DownloadManager.OnRequestedDataResolved -= VersionResolved;

        if (string.IsNullOrEmpty(latestVersion) || downloadableItem == null)
        {
            UnityEngine.Debug.Log("can't find latest version from server");
            return;
        }
        else
        {
            UnityEngine.Debug.Log("Latest Library version on the server is " + latestVersion);
            CheckIfNewerVersionDownloaded();
        }
    }

    void CheckOtherInstallers()
    {
        string[] installerPaths = Directory.GetFiles(downloadDir);

        //check exsited local installers to see the latest version
        if (installerPaths.Length < 1)
        {
            return;
        }

        string latestCacheInstallerVersion = string.Empty;
        string latestCacheInstallerPath = string.Empty;
        foreach (string path in installerPaths)
        {
            //get the parsed version string - 0.6.8 from Library-Client-0.6.8
            string tmpV = ParseVersionFromPath(path);

            // Installers not newer than the running app are skipped.
            if (compareVersion(appVersionString,tmpV) >= 0)
            {
                continue;
            }
            //fresh load or newer than the previous one, keep the version with its path
            if (string.IsNullOrEmpty(latestCacheInstallerVersion) || compareVersion(tmpV, latestCacheInstallerVersion) > 0)
            {
                latestCacheInstallerVersion = tmpV;
                latestCacheInstallerPath = path;
            }
        }

        //didn't find anything
        if (string.IsNullOrEmpty(latestCacheInstallerVersion))
        {
            return;
        }

        if (string.IsNullOrEmpty(latestCacheInstallerPath))
        {
            return;
        }

        // Uses the Update style, so MessageManager drops this if an update box is already open.
        MessageManager.ShowMessage(MessageManager.MessageStyle.Update, "A newer version Library is ready to be installed!",
            "Would you like to install it now?", true, MessageManager.MessageType.Auto, MessageManager.IconType.None,
            "Install Library" + latestCacheInstallerVersion, delegate () 
            {
                RunLibraryInstaller(latestCacheInstallerPath);
            },
            "Browser the installer", delegate () 
            {
                ProcessStartInfo info = new ProcessStartInfo(downloadDir);
                Process.Start(info);
            });
    }

    void CheckIfNewerVersionDownloaded()
    {


        //if latest cache installed, the cached version is identified, no need re-download
        //update message need handle checkbox action
        if (!DownloadManager.DebugDisplay && compareVersion(appVersionString, latestVersion) >= 0)
        {
            // DebugDisplay forces the download/install branch even when the running version is
            // current.
            UnityEngine.Debug.Log("Current version is the latest version.");
            //check if we have exsisted installers
            string[] installerPaths = Directory.GetFiles(downloadDir);

            //check exsited local installers to see the latest version
            if (installerPaths.Length > 0)
            {
                foreach (string path in installerPaths)
                {
                    //get the parsed version string - 0.6.8 from Library-Client-0.6.8
                    string tmpV = ParseVersionFromPath(path);

                    if (compareVersion(appVersionString, tmpV) >= 0)
                    {
                        continue;
                    }
                }
            }
            else
            {
                return;
            }
        }
        else
        {
            //file path for the downloaded library
            string latestInstallerPath = Path.Combine(downloadDir, Path.GetFileName(downloadableItem.itemFile));
            UnityEngine.Debug.Log("Latest installer download path:" + latestInstallerPath);

            //if file is exisited(3 channels checking), which means we have correct library, then we popup the install message
            if (File.Exists(latestInstallerPath))
            {


                MessageManager.ShowMessage(MessageManager.MessageStyle.Neutral, "A newer version Library is ready to be installed!",
                    "Would you like to install it now?", true, MessageManager.MessageType.Auto, MessageManager.IconType.None,
                    "Install Library" + latestVersion, delegate ()
                    {
                        RunLibraryInstaller(latestInstallerPath);
                    },
                    "Browser the installer", delegate ()
                    {
                        ProcessStartInfo info = new ProcessStartInfo(downloadDir);
                        Process.Start(info);
                    });
            }
            //otherwise download a new library from server
            else
            {
                MessageManager.ShowMessage(MessageManager.MessageStyle.Positive, "A new Library updates is available!",
                    "Would you like to download it now?", true, MessageManager.MessageType.Auto, MessageManager.IconType.None,
                    "Download Library" + latestVersion, DownloadInstaller,
                    "Not Now", CheckOtherInstallers, null, "Don't show this message next time",
                    doNotCheckUpdateKey);
            }
        }
    }


    void RunLibraryInstaller(string path)
    {
        UnityEngine.Debug.Log("Run installer at " + path);

        ProcessStartInfo processInfo = new ProcessStartInfo(path);
        // Major version 6 and above has UAC, and "runas" asks for elevation to run the installer.
        if (System.Environment.OSVersion.Version.Major >= 6)
        {
            //force admin privileges
            processInfo.Verb = "runas";
        }

        Process.Start(processInfo);
        AudioManager.PlaySoundEffect(AudioManager.SoundEffectType.Launch);
    }

    void DownloadInstaller()
    {
        downloadableItem.Initialize(downloadDir);
        downloadableItem.OnDownloaded += InstallerDownloaded;
        downloadableItem.Download();
    }

    void InstallerDownloaded(string path)
    {

        //the path send is cachedfile temporarirlly
        //and the cachde file has been successfully moved to dest path
        //so we need to grab real path by combining it and its name
        string flName = Path.Combine(downloadDir, Path.GetFileName(downloadableItem.itemFile));

        // OnDownloaded may report a temporary cache path. Only the final path in downloadDir
        // triggers the prompt and the unsubscribe.
        if (path.Equals(flName)) {
            downloadableItem.OnDownloaded -= InstallerDownloaded;
            UnityEngine.Debug.Log("download finished");
            MessageManager.ShowMessage(MessageManager.MessageStyle.Neutral, "A newer version Library is ready to be installed!",
                "Would you like to install it now?", true, MessageManager.MessageType.Auto, MessageManager.IconType.None,
                "Install Library" + latestVersion, delegate ()
                {
                    RunLibraryInstaller(path);
                },
                "Not Now");
        }
    }

    //return version string for external classes
    public static string GetVersionString()
    {
        if (Singleton<VersionManager>.instance)
        {
            return Singleton<VersionManager>.instance.appVersionString;
        }

        // Fallback when no instance exists.
        return "0.0.0";
    }

    //compare the two strings
    public static int compareVersion(string version1, string version2)
    {

        System.Version v1 = ParseVersion(version1);
        System.Version v2 = ParseVersion(version2);


        return v1.CompareTo(v2);
    }

    //parse the exsited file path and get its version substring
    static string ParseVersionFromPath(string filePath)
    {
        string result = Path.GetFileNameWithoutExtension(filePath);
        // Trims from the left until the first dot sits at index 1, keeping one character before
        // it: "Library-Client-0.6.8" becomes "0.6.8". Only a single-digit major survives, and a
        // name with no dot comes back whole.
        for (int i = result.IndexOf('.'); i != -1 && i != 1 && i + 1 < result.Length; result = result.Substring(i - 1), i = result.IndexOf('.'))
        {

        }

        return result;
    }

    //convert string to system.version
    static System.Version ParseVersion(string input)
    {
        // System.Version needs at least two components, so "1" becomes "1.0".
        if (input.IndexOf('.') == -1)
        {
            input += ".0";
        }

        // Drops the 'b' and everything after it, so "0.6.8b2" compares as 0.6.8 here and equals
        // its base release. Awake instead keeps the build as a fourth component.
        if (input.IndexOf('b') > -1)
        {
            input = input.Remove(input.IndexOf('b'));
        }

        // ArgumentNullException and ArgumentOutOfRangeException derive from ArgumentException, so
        // their catches must stay before it or the code does not compile.
        try
        {
            return new System.Version(input);
        }

        catch (System.ArgumentNullException)
        {
            UnityEngine.Debug.Log("Error: String to be parsed is null.");
        }

        catch (System.ArgumentOutOfRangeException)
        {
            UnityEngine.Debug.Log("Error: Negative value in '" + input + "'.");
        }

        catch (System.ArgumentException)
        {
            UnityEngine.Debug.Log("Error: Bad number of components in '" + input + "'.");
        }

        catch (System.FormatException)
        {
            UnityEngine.Debug.Log("Error: Non-integer value in '" + input + "'.");
        }

        catch (System.OverflowException)
        {
            UnityEngine.Debug.Log("Error: Number out of range in '" + input + "'.");
        }

        // Any parse failure yields 0.0, which sorts below any real version number.
        return new System.Version();
    }

    //Library Installer directory
    static string downloadDir = string.Empty;
}
