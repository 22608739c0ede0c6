/*
 * Runs at launch to keep a single running instance. Start checks the shared mutex. A second launch
 * forwards any stored deep-link item id to the first launch over IPC and quits. The first launch
 * listens for IPC messages and loads the main scene, then passes the stored id on. OnDisable
 * undoes the subscriptions and IPC setup.
 */
#region

using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using ImaginationOverflow.UniversalDeepLinking;
using IO = System.IO;
using System.Collections;

#endregion

public class Startup : MonoBehaviour {
    public GameObject debugCanvas;
    private const string urlProtocol = "dranelix";
    public string MainSceneName;
	/// <summary>
	/// Debug Display
	/// </summary>
	public Text debugText;

    private string browseritemToOpenAtStartup;

	private void OnEnable() {
		handle = FocusUtility.GetCurrentHandle();

		DeepLinkManager.Instance.LinkActivated += LinkActivated;

		if (debugText && debugText.gameObject.activeInHierarchy) {
			Application.logMessageReceived += HandleLog;
		}
	}

	public void ToggleDebugDisplay(bool on) {
		if (debugCanvas != null) {
			debugCanvas.SetActive(on);
			if (on) {
				// Removing before adding keeps repeated calls from subscribing HandleLog twice;
				// removing an absent handler does nothing.
				Application.logMessageReceived -= HandleLog;
				Application.logMessageReceived += HandleLog;
			} else {
				Application.logMessageReceived -= HandleLog;
			}
		}
	}

    private void OnDisable() {
        Debug.Log("unsubscribe");
        DeepLinkManager.Instance.LinkActivated -= LinkActivated;
		if (debugText) {
			Application.logMessageReceived -= HandleLog;
		}

        IPC.StopListening();
        IPC.StopSingleInstance();
    }
    void HandleLog(string logString, string stackTrace, LogType type) {
        debugText.text += (logString + "\n" + stackTrace + "\n");
    }

    private void Start() {
        // Keeps this object alive when LoadScene replaces the scene, so OnDisable's IPC teardown
        // runs only when the object is finally destroyed.
        DontDestroyOnLoad(gameObject);

        if (IPC.IsInstanceAlreadyRunning()) {
            // load the deeplinked scene in other instance and request focus
            if (!string.IsNullOrEmpty(browseritemToOpenAtStartup)) {
                Debug.Log("sending ipc open " + browseritemToOpenAtStartup);
                IPC.SendMessage("open", "browseritem", browseritemToOpenAtStartup);
            }
            // close this newly opened instance
            Debug.Log("should quit");
            Application.Quit();
            return;
        }

        IPC.ListenForMessages(OnIPCMessage);

        StartCoroutine(LoadScene(browseritemToOpenAtStartup));
    }

    static void OnIPCMessage(string action, string type, string id) {
        Debug.Log("OPENING SCENE " + id);
        // Only open requests for a browser item with a non-empty id are acted on; anything else is
        // logged as unhandled.
        if (action == "open" && type == "browseritem" && !string.IsNullOrEmpty(id)) {
            LGRendererManager.PassDeeplink(id);
        } else {
            Debug.LogWarningFormat("unhandled ipc message {0} {1} {2}", action, type, id);
        }
    }

    private void LinkActivated(LinkActivation s) {
		//s.Uri has the full url, including parameters
		var pre = "dranelix://lib/browseritem";
        if (s.Uri.StartsWith(pre)) {
            // The id is everything after the prefix. A link of the prefix followed by abc yields
            // abc, and any further path or query text stays in the id.
            var id = s.Uri.Substring(pre.Length);
            Debug.Log("saving browseritem id for later " + id);
            browseritemToOpenAtStartup = id;
            LGRendererManager.PassDeeplink(id);
        } else {
            Debug.LogWarning("unrecognized deep link: " + s.Uri);
        }
	}

    IEnumerator LoadScene(string browseritemID) {
        SceneManager.LoadScene(MainSceneName);
        Debug.Log("load main scene");
        
        // Waits at most ten frames for the renderer manager to appear. The deep link is passed
        // after that even if the manager is still null.
        var tries = 10;
        while (LGRendererManager.instance == null && tries > 0) {
            Debug.Log("wait for scene loading:" + tries);
            yield return null;
            tries--;
        }
        
        if (!string.IsNullOrEmpty(browseritemID)) {
            LGRendererManager.PassDeeplink(browseritemID);
        }
    }

	public static int handle = -1;
}
