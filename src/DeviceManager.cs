/*
 * Keeps screen size, display-device presence and internet status in static state that the rest of
 * the app reads or listens to. Awake sets the window size from saved or derived values and
 * attaches an InternetReachabilityVerifier, whose status callbacks are forwarded as
 * OnInternetConnectionStatusChanged. Start runs a one-time internet check and a per-frame joystick
 * poll; when the poll sees the device appear or vanish, it reloads calibration and later reads the
 * response. The pro-workstation flag and the window size persist in PlayerPrefs, and the flag
 * decides which resolution SetScreen applies.
 */
using System.Collections;
using UnityEngine;
using ImaginationOverflow.UniversalDeepLinking;
using System.Collections.Generic;
using System;

public class DeviceManager : Singleton<DeviceManager>
{
    public delegate void LookingGlassConnectionStatusChanged(bool isConnected);
    public static event LookingGlassConnectionStatusChanged OnLookingGlassConnectionStatusChanged;

    public delegate void InternetConnectionStatusChanged(bool isConnected);
    public static event InternetConnectionStatusChanged OnInternetConnectionStatusChanged;

    public static int LGScreenWidth { get; private set; }
    public static int LGScreenHeight { get; private set; }
    public static int ScreenWidth { get; private set; }
    public static int ScreenHeight { get; private set; }
    private static readonly string deviceName = "HoloPlay";

    public const int PRO_SCREEN_WIDTH = 800;
    public const int PRO_SCREEN_HEIGHT = 1280;

    /// <summary>
    /// Null until the first DoConnectionCheck pass, so GetIsLookingGlassConnected is only valid
    /// after that pass.
    /// </summary>
    private static bool? isConnected;
    private static bool? isProWorkstation;

    private InternetReachabilityVerifier internetReachabilityVerifier;
    private WaitForSeconds internetDuration = new WaitForSeconds(0.5f);

    public const string UrlProtocol = "dranelix";
    public const string UrlScheme = "lib";

    private const string ProWorkstationKey = "ProWorkstation";
    private const string ScreenWidthKey = "ScreenWidth";
    private const string ScreenHeightKey = "ScreenHeight";

    void Awake()
    {
        var resolutions = Screen.resolutions;
        // Derives a 4:3 default from the last entry in Screen.resolutions, at 75% of its height:
        // for 1920x1080, height is 810 and width is 1080. Saved PlayerPrefs values take precedence
        // over this default.
        var height = Mathf.RoundToInt(resolutions[resolutions.Length - 1].height * 0.75f);
        var width = Mathf.RoundToInt((height / 3f) * 4f);

        ScreenWidth = PlayerPrefs.GetInt(ScreenWidthKey, width);
        ScreenHeight = PlayerPrefs.GetInt(ScreenHeightKey, height);

        SetScreen();

        ViewManager.UpdateOrientation();

        internetReachabilityVerifier = new GameObject("InternetReachabilityVerifier").AddComponent<InternetReachabilityVerifier>();
        internetReachabilityVerifier.statusChangedDelegate += InternetStatusChanged;
    }

    void Start()
    {
        StartCoroutine(DoWaitAndCheckInternet());
        StartCoroutine(DoConnectionCheck());
    }

    void Update ()
    {
        // A window resize makes Screen differ from the stored size, so the new size is saved and
        // the orientation refreshed.
        if (ScreenWidth != Screen.width || ScreenHeight != Screen.height)
        {
            UpdateScreenSize();
            ViewManager.UpdateOrientation();
        }
    }

    private void OnDestroy()
    {
        internetReachabilityVerifier.statusChangedDelegate -= InternetStatusChanged;
    }

    IEnumerator DoConnectionCheck()
    {
        var waitingForCalibration = false;

        while (true)
        {
            var currentIsConnected = false;

            // The device is detected by a joystick name containing "HoloPlay"; the first match
            // stops the scan.
            var joysticks = Input.GetJoystickNames();

            for (int i = 0; i < joysticks.Length; ++i)
            {
                if (joysticks[i].Contains(deviceName))
                {
                    currentIsConnected = true;
                    break;
                }
            }

            // Comparing bool with bool? means the first pass always differs from the null start
            // value, so calibration is reloaded and the event fires once at startup even when
            // nothing is plugged in.
            if (currentIsConnected != isConnected)
            {
                waitingForCalibration = true;
                LGRendererManager.ReloadCalibration();
                isConnected = currentIsConnected;

                if (OnLookingGlassConnectionStatusChanged != null)
                    OnLookingGlassConnectionStatusChanged(isConnected.Value);
            }


            // The calibration response may arrive on a later frame, so the flag keeps polling
            // HasCalibrationResponse each frame until it is true, and the response is evaluated
            // once.
            if (waitingForCalibration && LGRendererManager.HasCalibrationResponse)
            {
                EvaluateLookingGlassCalibrationResponse();
                waitingForCalibration = false;
            }

            yield return null;
        }
    }


    IEnumerator DoWaitAndCheckInternet()
    {
        // Waits half a second once and then checks a single time; later changes arrive only
        // through InternetStatusChanged.
        yield return internetDuration;

        if (GetIsInternetConnected() == false)
        {
            MessageManager.ShowMessage(MessageManager.MessageStyle.Negative, "Can't connect to internet",
                 "The Library works best online,\nplease check your network settings");
        }
    }


    private void InternetStatusChanged(InternetReachabilityVerifier.Status status)
    {
        if (OnInternetConnectionStatusChanged != null)
            OnInternetConnectionStatusChanged(EvaluateInternetStatusConnected(status));
    }

    private bool EvaluateInternetStatusConnected(InternetReachabilityVerifier.Status status)
    {
        // Only NetVerified counts as connected; every other status is reported as false.
        return status == InternetReachabilityVerifier.Status.NetVerified;
    }

    void EvaluateLookingGlassCalibrationResponse()
    {
        var response = LGRendererManager.GetCalibrationResponse();
        // These values remain if any check below returns early or the calibration lacks screenW or
        // screenH.
        LGScreenWidth = 123;
        LGScreenHeight = 456;

        // Checks run in order and each failure shows one message and stops, so later checks can
        // assume a non-null response with no error and at least one device.
        if (response == null)
        {
            MessageManager.ShowMessage(MessageManager.MessageStyle.Negative, "No response from driver", "Please restart the Library");
            return;
        }

        if (response.error != 0)
        {
            MessageManager.ShowMessage(MessageManager.MessageStyle.Negative, "Error #" + response.error + " from driver", "Please restart the driver");
            return;
        }

        if (response.devices.Length == 0)
        {
            MessageManager.ShowMessage(MessageManager.MessageStyle.Negative, "No Looking Glass found", "Please plug the Looking Glass in to your USB and HDMI ports, then restart the Library");
            return;
        }

        if (response.devices[0].state == "nocalibration")
        {
            MessageManager.ShowMessage(MessageManager.MessageStyle.Negative, "No calibration data from Looking Glass", "Please restart your computer and try again");
            return;
        }

        // Only the first device is read; any other devices are ignored.
        if (response.devices[0].calibration != null)
        {
            if (response.devices[0].calibration.screenW != null)
                LGScreenWidth = response.devices[0].calibration.screenW.value;

            if (response.devices[0].calibration.screenH != null)
                LGScreenHeight = response.devices[0].calibration.screenH.value;
        }

        bool wasProWorkstation = GetIsProWorkstation();
        SetIsProWorkstation(response.devices[0].hardwareVersion == "pro");

        // The resolution is reapplied only when the hardware version changes the stored flag,
        // since SetIsProWorkstation also persists it.
        if (wasProWorkstation != GetIsProWorkstation())
        {
            SetScreen();
        }
    }

    public static bool GetIsLookingGlassConnected()
    {
        return isConnected.Value;
    }

    public static bool GetIsInternetConnected()
    {
        // With no instance yet there is no verifier to ask, so this reports false.
        if (instance != null)
        {
            return instance.EvaluateInternetStatusConnected(instance.internetReachabilityVerifier.status);
        }

        return false;
    }

    public static bool GetIsProWorkstation()
    {
        // A "-pro-mode" argument followed by a bool overrides the stored flag and is persisted;
        // with several such pairs the last parseable one wins. A non-bool value is ignored.
        if (!isProWorkstation.HasValue)
        {
            var args = System.Environment.GetCommandLineArgs();
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "-pro-mode" && i+1 < args.Length)
                {
                    bool value = false;
                    if (bool.TryParse(args[i + 1], out value))
                        SetIsProWorkstation(value);
                }
            }
        }

        // The result is cached after the first call, so command-line arguments and PlayerPrefs are
        // read at most once per run unless SetIsProWorkstation changes it.
        if (!isProWorkstation.HasValue)
        {
            isProWorkstation = PlayerPrefs.GetInt(ProWorkstationKey, 0) == 1;
        }

        return isProWorkstation.Value;
    }

    private static void SetIsProWorkstation(bool proWorkstation)
    {
        isProWorkstation = proWorkstation;
        PlayerPrefs.SetInt(ProWorkstationKey, isProWorkstation.Value ? 1 : 0);
    }

    void LinkActivated(LinkActivation s) 
    {
    }

    public static string GetBrowserItemIDByPayload(string payload)
    {
        const string deepLinkURL = UrlProtocol + "://" + UrlScheme + "/browseritem";
        
        // uses URI scheme: dranelix://lib/browseritem[/21421]
        if (payload.StartsWith(deepLinkURL))
        {
            // returns the id of the item
            return payload.Substring(deepLinkURL.Length);
        }
        else
        {
            // A payload without the prefix returns null after the warning.
            Debug.LogWarning("unrecognized deep link: " + payload);
        }

        return null;
    }

    void SetScreen()
    {
        // Pro mode forces an 800x1280 fullscreen resolution; otherwise the stored window size is
        // applied in windowed mode.
        if (GetIsProWorkstation())
        {
            Screen.SetResolution(PRO_SCREEN_WIDTH, PRO_SCREEN_HEIGHT, true);
        }
        else
        {
            Screen.SetResolution(ScreenWidth, ScreenHeight, false);
        }
    }

    /// <summary>
    /// Keeps the stored size in step with the window so Update stops seeing a difference, and saves
    /// it so the next Awake restores it.
    /// </summary>
    void UpdateScreenSize()
    {
        ScreenWidth = Screen.width;
        PlayerPrefs.SetInt(ScreenWidthKey, ScreenWidth);

        ScreenHeight = Screen.height;
        PlayerPrefs.SetInt(ScreenHeightKey, ScreenHeight);
    }
}
