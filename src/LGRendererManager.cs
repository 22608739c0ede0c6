using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>
/// Holds what plays per priority, the calibration state and a preview image per path. Static calls
/// do nothing while no instance exists.
/// </summary>
public class LGRendererManager : Singleton<LGRendererManager>
{
    public enum CommandType
    {
        Play,
        Stop,
        Load,
        Hide,
        Show
    }

    [Serializable]
    public class CalibrationResponse
    {
        public int error;
        public Device[] devices;
    }

    [Serializable]
    public class Device
    {
        public string state;
        public string hardwareVersion;
        public Calibration calibration;
    }

    [Serializable]
    public class Calibration
    {
        public CalibrationValue screenW;
        public CalibrationValue screenH;
    }

    [Serializable]
    public class CalibrationValue
    {
        public int value;
    }

    /// <summary>
    /// True once a read has finished, even when the driver gave nothing. A null response then means
    /// no answer, not "not yet read".
    /// </summary>
    public static bool HasCalibrationResponse { get; private set; }

    private static CalibrationResponse calibrationResponse;
    /// <summary>
    /// Kept until ClearPreview. A reload loads into the same texture object, so anyone holding it
    /// sees the new file.
    /// </summary>
    private static Dictionary<string, LGTexture2D> images = new Dictionary<string, LGTexture2D>();
    /// <summary>
    /// Weakly keyed, so watching an item does not keep it alive, and each item object gets only one
    /// OnDownloaded handler.
    /// </summary>
    private static ConditionalWeakTable<DownloadableItem, object> watchedItems = new ConditionalWeakTable<DownloadableItem, object>();
    // the path playing at each priority
    private SortedDictionary<int, string> playing = new SortedDictionary<int, string>();

    void Awake()
    {
        HoloPlay.Display.SetHidden(false);
        internalShow();
    }

    public static void EnactCommand(CommandType type, int priority = 0, string path = "")
    {
        if (instance)
        {
            instance.internalEnactCommand(type, priority, path);
        }
    }

    // the screen saver shows whenever nothing plays
    public static void ShowScreenSaver()
    {
        if (instance)
        {
            instance.internalShow();
        }
    }

    public static void PassDeeplink(string id)
    {
        LayoutManager.WaitToLoadInfoView(id);
    }

    public static void ReloadCalibration()
    {
        HasCalibrationResponse = false;
        calibrationResponse = null;
        if (instance)
        {
            instance.StartCoroutine(instance.DoReloadCalibration());
        }
    }

    public static CalibrationResponse GetCalibrationResponse()
    {
        return calibrationResponse;
    }

    public static LGTexture2D GetImage(DownloadableItem item)
    {
        string path = item.GetPath(false);
        if (string.IsNullOrEmpty(path))
        {
            return null;
        }

        LGTexture2D image;
        if (!images.TryGetValue(path, out image))
        {
            image = new LGTexture2D();
            images[path] = image;
            image.Load(path);
        }

        // an item that comes back from the server is a new object: each one reloads the image when it downloads
        if (watchedItems.TryAdd(item, null))
        {
            // Reload does nothing once ClearPreview has dropped the path.
            item.OnDownloaded += (downloadedPath) => { Reload(path); };
        }

        // in flight, maybe for another copy of the item, whose end this one does not hear: load it once it is there
        if (!File.Exists(path) && DownloadManager.IsDownloading(item.itemFile))
        {
            if (instance)
            {
                instance.StartCoroutine(instance.DoLoadWhenDownloaded(item.itemFile, path));
            }
        }
        // only previews download by themselves (a banner image does not): fetch what is missing
        else if (!File.Exists(path) && !item.Download())
        {
            // not online yet (reachability unverified): fetch it once the internet is there
            DeviceManager.InternetConnectionStatusChanged retry = null;
            retry = (connected) =>
            {
                if (!connected) return;
                // Unsubscribes on the first connected event, so this handler downloads at most
                // once.
                DeviceManager.OnInternetConnectionStatusChanged -= retry;
                if (!File.Exists(path) && !DownloadManager.IsDownloading(item.itemFile)) item.Download();
            };
            DeviceManager.OnInternetConnectionStatusChanged += retry;
        }

        return image;
    }

    public static void ClearPreview(DownloadableItem item)
    {
        images.Remove(item.GetPath(false));
    }

    // Stop clears its priority and the ones above it (a video played at 1 is stopped with priority 0)
    private void internalEnactCommand(CommandType type, int priority, string path)
    {
        switch (type)
        {
            case CommandType.Play:
                playing[priority] = path;
                break;
            case CommandType.Stop:
                // Keys are copied first because removing from a SortedDictionary while enumerating
                // it throws.
                foreach (int key in new List<int>(playing.Keys))
                {
                    if (key >= priority)
                    {
                        playing.Remove(key);
                    }
                }
                break;
            // Load, Hide and Show return without redrawing; only Play and Stop change what is
            // shown.
            case CommandType.Load:
                HoloPlay.Display.Preload(path);
                return;
            case CommandType.Hide:
                HoloPlay.Display.SetHidden(true);
                return;
            case CommandType.Show:
                HoloPlay.Display.SetHidden(false);
                return;
        }

        internalShow();
    }

    // what the display shows: the highest priority that plays, else the screen saver
    private void internalShow()
    {
        string path = null;
        // Keys enumerate in ascending order, so the last value is the highest priority. With
        // nothing playing, path stays null.
        foreach (string playingPath in playing.Values)
        {
            path = playingPath;
        }

        HoloPlay.Display.Show(path);
    }

    IEnumerator DoLoadWhenDownloaded(string url, string path)
    {
        while (DownloadManager.IsDownloading(url))
        {
            yield return null;
        }

        Reload(path);
    }

    // the image of the path, if it is still kept, from its file
    static void Reload(string path)
    {
        LGTexture2D image;
        if (images.TryGetValue(path, out image))
        {
            image.Load(path);
        }
    }

    IEnumerator DoReloadCalibration()
    {
        // The read happens a frame later, so HasCalibrationResponse stays false for at least one
        // frame after ReloadCalibration.
        yield return null;
        string json = HoloPlay.Driver.GetCalibrationState();
        calibrationResponse = string.IsNullOrEmpty(json) ? null : JsonUtility.FromJson<CalibrationResponse>(json);
        HasCalibrationResponse = true;
    }
}
