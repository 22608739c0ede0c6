/*
 * Lets a later launch of the app hand a request to the running launch through small JSON files in
 * a folder under the persistent data path. IsInstanceAlreadyRunning uses a named global mutex to
 * decide which launch is first. The first launch calls ListenForMessages, which empties the folder
 * and watches it, and a later launch calls SendMessage to write one file. Each new file is parsed
 * by a coroutine, deleted and passed to the stored callback. StopListening and StopSingleInstance
 * undo the two halves.
 */
using System;
using System.Collections;
using System.IO;
using System.Threading;
using System.Timers;
using UnityEngine;
using Action = System.Action;
using Timer = System.Timers.Timer;
using UnityWebRequest = UnityEngine.Networking.UnityWebRequest;

public static class IPC
{
    static FileSystemWatcher watcher;
    /// <summary>
    /// Hidden object that survives scene loads and runs the parse coroutines; ListenForMessages
    /// creates it and StopListening destroys it.
    /// </summary>
    static TaskExecutor coroObj;

    const string extension = ".libraryipc";

    [Serializable]
    public struct IPCMessage
    {
        public string id;
        public string type;
        public string action;
    }

    public delegate void IPCCallback(string action, string type, string id);
    static IPCCallback _ipcCallback;

    /// <summary>
    /// The first launch holds this from IsInstanceAlreadyRunning until StopSingleInstance; it stays
    /// null in a launch that found the mutex already taken.
    /// </summary>
    static Mutex singleInstanceMutex = null;
    const string singleInstanceGUID = "2ab1beae-48d3-48b5-b9f4-3adb6d50c04z";
    internal static void StopListening()
    {
        if (coroObj && coroObj.gameObject)
        {
            GameObject.Destroy(coroObj.gameObject);
            coroObj = null;
        }
        if (watcher != null)
        {
            watcher.EnableRaisingEvents = false;
            watcher.Dispose();
            watcher = null;
        }
    }
    static string GetIPCPath()
    {
        return Path.Combine(Application.persistentDataPath, "IPC");
    }
    internal static void ListenForMessages(IPCCallback cb)
    {
        _ipcCallback = cb;
        coroObj = new GameObject("File System Watcher").AddComponent<TaskExecutor>();
        coroObj.gameObject.hideFlags = HideFlags.HideAndDontSave;
        GameObject.DontDestroyOnLoad(coroObj.gameObject);

        string path = GetIPCPath();
        Debug.Log("ipc path:" + path);
        // The folder is created when missing because FileSystemWatcher rejects a path that does
        // not exist. Files left from an earlier run are deleted before watching starts, so only
        // messages written after this point are delivered.
        if (!Directory.Exists(path))
        {
            Directory.CreateDirectory(path);
        }
        else
        {
            if (Directory.GetFiles(path).Length > 0)
            {
                foreach (string f in Directory.GetFiles(path))
                {
                    File.Delete(f);
                }
            }
        }

        Debug.Log("watching " + path);
        watcher = new FileSystemWatcher(path, "*" + extension);
        watcher.IncludeSubdirectories = false;
        watcher.Created += _OnFileCreated;
        watcher.EnableRaisingEvents = true;
    }

    // receiver
    internal static void _OnFileCreated(object source, FileSystemEventArgs e)
    {
        try
        {
            if (e.ChangeType == WatcherChangeTypes.Created)
            {
                // FileSystemWatcher raises events on a worker thread, so the file is not read
                // here; the read is handed to coroObj as a coroutine. The catch keeps exceptions
                // out of the watcher's thread.
                coroObj.ScheduleCoroutine(ParseIPCFile(e.FullPath));
            }
        }
        catch (Exception exc)
        {
            Debug.LogException(exc);
        }
    }

    internal static bool IsInstanceAlreadyRunning()
    {
        bool createdNew = false;
        // global mutex means only one instance allowed across all users

        string mutexName = string.Format("Global\\{0}", singleInstanceGUID);
        // Asks for initial ownership. createdNew is false when another process already created a
        // mutex with this name; this launch then drops its handle and reports true.
        singleInstanceMutex = new Mutex(true, mutexName, out createdNew);
        if (!createdNew)
        {
            singleInstanceMutex.Dispose();
            singleInstanceMutex = null;
        }
        return !createdNew;
    }

    internal static void StopSingleInstance()
    {
        if (singleInstanceMutex != null)
        {
            try
            {
                // ReleaseMutex throws when the calling thread does not own the mutex, and such a
                // failure is only logged.
                singleInstanceMutex.ReleaseMutex();
            }
            catch (Exception exc)
            {
                Debug.LogException(exc);
            }
        }
    }

    static IEnumerator ParseIPCFile(string path)
    {
        Debug.Log("ParseIPCFile " + path);

        // The delay and the retries below give the sender time to finish writing, because reading
        // a half-written file can throw or return partial JSON.
        yield return new WaitForSeconds(0.15f);

        var attempts = 10;

        var message = new IPCMessage();
        var success = false;
        // The pre-decrement allows at most nine reads. attempts drops from 10 to 9 before the
        // first read, and the loop stops when it reaches 0. Each failed read waits 0.05 s, so the
        // whole wait is up to about 0.6 s.
        while (!success && --attempts > 0)
        {
            try
            {
                message = JsonUtility.FromJson<IPCMessage>(File.ReadAllText(path));
                success = true;
            }
            catch (Exception exc)
            {
                Debug.LogException(exc);
            }
            if (!success)
            {
                // wait
                yield return new WaitForSeconds(0.05f);
            }
        }

        try
        {
            File.Delete(path);
        }
        catch (Exception exc)
        {
            Debug.LogException(exc);
        }

        if (success)
        {
            Debug.Log("! received message: id is '" + message.id + "', type is '" + message.type + "', action is: '" + message.action + "'");
            if (_ipcCallback != null)
            {
                // Arguments go out in the callback's action, type, id order, which differs from
                // the field order.
                _ipcCallback(message.action, message.type, message.id);
            }
        }
        else
        {
            Debug.LogError("could not get ipc message");
        }
    }

    // sender
    internal static void SendMessage(string action, string type, string id)
    {
        var json = JsonUtility.ToJson(new IPCMessage { id = id, type = type, action = action });

        // A random number from 0 to 99999998 in the name keeps separate sends from usually
        // overwriting each other; the new file raises the receiver's Created event.
        var path = Path.Combine(GetIPCPath(), "message-" + UnityEngine.Random.Range(0, 99999999) + extension);
        File.WriteAllText(path, json);
        Debug.Log("Created IPC file at " + path);
    }
}
