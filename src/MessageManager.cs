using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MessageManager : Singleton<MessageManager>
{
    /// <summary>
    /// Seconds passed to Invoke, so a reminder is tried five minutes later.
    /// </summary>
    private const float REMIND_GAP = 300;

    /// <summary>
    /// Style values index backgroundColors, textColors and, for Auto icons, sprites, so this order
    /// must match those arrays.
    /// </summary>
    public enum MessageStyle
    {
        Neutral,
        Positive,
        Negative,
        Update,
        Reminder
    }

    /// <summary>
    /// Side, Simple and Alert (0..2) index messagePrefab and messagePortraitPrefab. Auto is
    /// resolved before indexing.
    /// </summary>
    public enum MessageType
    {
        Auto = -1,
        Side, Simple, Alert
    }

    public enum IconType
    {
        /// <summary>
        /// None and Auto fall outside the sprites range, so they never select a sprite directly.
        /// </summary>
        None = -2,
        Auto = -1,
        HeartIcon = 0,
        URLIcon = 1,
        WarningIcon = 2,
        UpdateArrow = 3,
        AddIcon = 4,
        AccountIcon = 5,
    }

    public GameObject[] messagePrefab;
    public GameObject[] messagePortraitPrefab;

    Color defaultBackgroundColor = new Color32(50, 50, 50, 224);
    Color defaultTextColor = Color.white;

    private Transform messageRoot;
    private Transform sideMessageRoot;

    public Sprite[] sprites;
    public Color[] backgroundColors;
    public Color[] textColors;
    public Color[] buttonColors;

    /// <summary>
    /// Maps live message indices to their objects. A key's presence means that box is still
    /// registered.
    /// </summary>
    private Dictionary<int, GameObject> messageBridges = new Dictionary<int, GameObject>();

    /// <summary>
    /// Starts at 0 and only grows, so -1 is never a registered key.
    /// </summary>
    private int globalMessageIndex;

    //static position of the message
    static int lastUpdateIndex = -1;
    static int lastReminderIndex = -1;

    // Duration of non-blocking message
    WaitForSeconds messageDuration = new WaitForSeconds(3.5f);

    //setting to clean the remind preferences
    public bool cleanRemindSetting = false;

    // Use this for initialization
    private void Start()
    {
        if (cleanRemindSetting)
        {
            PlayerPrefs.DeleteKey("DoNotRemind");
        }

        // GetInt returns 0 for a missing key, so a fresh install schedules a reminder.
        if (!AccountsManager.IsLoggedIn() && PlayerPrefs.GetInt("DoNotRemind") == 0)
        {
            internalSetRemindLater();
        }
    }

    // Update is called once per frame
    private void Update()
    {

    }

    public static int ShowMessage(MessageStyle messageStyle, string title, string message = null, bool block = false,
        MessageType messageType = MessageType.Auto, IconType iconType = IconType.Auto,
        string primaryText = null, UnityEngine.Events.UnityAction primaryAction = null,
        string secondaryText = null, UnityEngine.Events.UnityAction secondaryAction = null,
        UnityEngine.Events.UnityAction closeAction = null,
        string toggleText = null, string togglePreKey = null, bool toggleOn = false)
    {
        // -1 is returned for every failure, including no instance.
        if (Singleton<MessageManager>.instance)
        {
            return Singleton<MessageManager>.instance.internalShowMessage(messageStyle, title, message, block,
                messageType, iconType, primaryText, primaryAction, secondaryText, secondaryAction, closeAction,
                toggleText, togglePreKey, toggleOn);
        }

        return -1;
    }

    //Shows message and handles message over rides
    //if message is null it will not show any message to Text area
    //if blocking is true it wont destroy until user presses close button
    //MessageType is different from messageStyle, it actually determines the type of message you are going to use
    //iconType override your messageType icon, but when there is null you can use IconType.None to work around
    //+++For cutomizing actions API+++
    //PrimaryText leftButton's text
    //PrimaryAction leftButton's action
    //SecondaryText rightButton's text
    //SecondaryAction  rightButton's action
    // ++++++++++++++
    //toggleText, togglePreKey, toggleOn are useing for handling checkbox. If you want to check 
    private int internalShowMessage(MessageStyle messageStyle, string title, string message = null, bool block = false,
        MessageType messageType = MessageType.Auto, IconType iconType = IconType.Auto,
        string primaryText = null, UnityEngine.Events.UnityAction primaryAction = null,
        string secondaryText = null, UnityEngine.Events.UnityAction secondaryAction = null,
        UnityEngine.Events.UnityAction closeAction = null,
        string toggleText = null, string togglePreKey = null, bool toggleOn = false)
    {
        if (messagePrefab == null)
            return -1;

        // Roots are looked up lazily and retried on each call until the canvas provides them.
        if (messageRoot == null || sideMessageRoot == null)
        {
            MainCanvasBridge mainCanvasBridge = LayoutManager.GetMainCanvasBridge();
            if (mainCanvasBridge != null)
            {
                messageRoot = mainCanvasBridge.messageRoot;
                sideMessageRoot = mainCanvasBridge.sideMessageRoot;
            }
        }


        if (messageRoot == null || sideMessageRoot == null)
        {
            return -1;
        }

        //lastUpdate messageIndex has value but nobody destroy it,it means there is still a updatebox existed
        //so I will just prevent user generating the new update message
        if(messageStyle == MessageStyle.Update && messageBridges.ContainsKey(lastUpdateIndex))
        {
            // Only one update box at a time. A new request is dropped while the last one is still
            // registered.
            return -1;
        }

        // Auto becomes Alert when a secondary button text is given, otherwise Simple.
        if (messageType == MessageType.Auto)
        {
            if (secondaryText == null)
            {
                messageType = MessageType.Simple;
            }
            else
            {
                //both side
                messageType = MessageType.Alert;
            }
        }

        int messageTypeVal = (int)messageType;
        if (messageTypeVal < 0 || messageTypeVal >= messagePrefab.Length)
        {
            return -1;
        }

        GameObject messagePrefabGO = ViewManager.GetOrientation() == ViewManager.OrientationMode.Portrait ?
            messagePortraitPrefab[messageTypeVal] : messagePrefab[messageTypeVal];
        if (messagePrefabGO == null)
            return -1;

        // The side root is used only in landscape. Portrait side messages go under messageRoot.
        Transform parent = (ViewManager.GetOrientation() == ViewManager.OrientationMode.Landscape &&
            messageType == MessageType.Side) ? sideMessageRoot : messageRoot;
        GameObject messageGO = Instantiate(messagePrefabGO, parent);
        MessageBridge messageBridge = messageGO.GetComponent<MessageBridge>();
        if (messageBridge == null)
        {
            // A prefab without MessageBridge is destroyed rather than left in the scene.
            Destroy(messageGO);
            return -1;
        }
        
        int messageStyleVal = (int)messageStyle;
        Color backgroundColor = defaultBackgroundColor;
        // Only Side messages take the style background. Others keep the dark default.
        if (messageType == MessageType.Side && messageStyleVal >= 0 && messageStyleVal < backgroundColors.Length)
        {
            backgroundColor = backgroundColors[messageStyleVal];
        }

        if (messageBridge.backgroundImage != null)
        {
            messageBridge.backgroundImage.color = backgroundColor;
        }

        Color textColor = defaultTextColor;
        if (messageStyleVal >= 0 && messageStyleVal < textColors.Length)
        {
            textColor = textColors[messageStyleVal];
        }

        if (messageBridge.iconImage != null)
        {
            //Auto means the icon follows the message style when the message is not side type
            messageBridge.iconImage.sprite = null;
            // Auto takes the style's index only on non-side messages; Positive gives sprite 1. On
            // a Side message, Auto stays -1, and None is -2, so both hide the icon.
            int iconIndex = (iconType == IconType.Auto && messageType != MessageType.Side) ? messageStyleVal : (int)iconType;
            if (iconIndex >= 0 && iconIndex < sprites.Length)
            {
                messageBridge.iconImage.sprite = sprites[iconIndex];
            }
            else
            {
                // Also hides the icon's container so the layout reserves no space for it.
                messageBridge.iconImage.transform.parent.gameObject.SetActive(false);
                messageBridge.iconImage.enabled = false;
            }

            messageBridge.iconImage.color = textColor;
        }

        if (messageBridge.titleText != null)
        {
            // An empty title keeps the prefab's own text.
            if (!string.IsNullOrEmpty(title))
            {
                messageBridge.titleText.text = title;
            }
            messageBridge.titleText.color = textColor;
        }

        if (messageBridge.messageText != null)
        {
            if (string.IsNullOrEmpty(message))
            {
                messageBridge.messageText.enabled = false;
                messageBridge.messageText.gameObject.SetActive(false);

                // A reminder with no body centers its title.
                if (messageBridge.titleText && messageStyle == MessageStyle.Reminder)
                {
                    messageBridge.titleText.alignment = TextAnchor.MiddleCenter;
                }
            }
            else
            {
                messageBridge.messageText.text = message;
                messageBridge.messageText.color = textColor;
            }
        }

        //checkbox for "do not notify me anymore"
        //preKey is boolean str key
        if (messageBridge.toggle != null)
        {
            // The checkbox appears only when both its text and PlayerPrefs key are given.
            bool isToggleNull = (string.IsNullOrEmpty(toggleText) || string.IsNullOrEmpty(togglePreKey));
            messageBridge.toggle.gameObject.SetActive(!isToggleNull);
            if (!isToggleNull)
            {
                messageBridge.toggleText.text = toggleText;
                messageBridge.key = togglePreKey;
                messageBridge.toggle.isOn = toggleOn;
                //store the checkbox value when user clicks it, and play click sound
                messageBridge.toggle.onValueChanged.AddListener(delegate (bool value)
                {
                    AudioManager.PlaySoundEffect(AudioManager.SoundEffectType.Click);
                    // Written immediately on every change as 1 or 0.
                    HandleCheckBox(togglePreKey, value);
                });
            }
        }

        //close button
        if (messageBridge.closeButton != null)
        {
            //two layers of listeners, inside layer is to destory itself, while the outer layer is to play click sound
            //and outer listener is optional
            messageBridge.closeButton.onClick.AddListener(delegate ()
            {
                AudioManager.PlaySoundEffect(AudioManager.SoundEffectType.Click);
            });
            // Listeners run in the order added: click sound, destroy, then closeAction.
            messageBridge.closeButton.onClick.AddListener(messageBridge.DestroySelf);
            if(closeAction != null)
            {
                messageBridge.closeButton.onClick.AddListener(closeAction);
            }
        }

        //Add primary button listener and UI
        //Also active the leftButton
        //set the text, remove the parent of the message box 
        //write outer custom action calllback
        //write new listener for playing sound
        //null is for managing the popmessage without primary vutton
        if (messageBridge.primaryActionButton != null)
        {
            // The primary button needs both text and action. The secondary one shows if either is
            // given.
            bool isPrimaryNull = string.IsNullOrEmpty(primaryText) || primaryAction == null;
            messageBridge.primaryActionButton.gameObject.SetActive(!isPrimaryNull);
            if (!isPrimaryNull)
            {
                messageBridge.primaryActionButton.GetComponentInChildren<Text>().text = primaryText;
                messageBridge.primaryActionButton.onClick.AddListener(primaryAction);
                // primaryAction runs before the box is destroyed.
                messageBridge.primaryActionButton.onClick.AddListener(messageBridge.DestroySelf);
                messageBridge.primaryActionButton.onClick.AddListener(delegate ()
                {
                    AudioManager.PlaySoundEffect(AudioManager.SoundEffectType.Click);
                });
            }
        }

        //if this is a side message and we need the entire message can be clickable, we can use multi-button
        //we will add multi-button callback listener
        //just one call back 
        if(messageType == MessageType.Side && primaryAction != null)
        {
            // On side messages, the whole box runs primaryAction, whether or not the primary
            // button is shown.
            messageGO.GetComponent<MultiButton>().onClick.AddListener(primaryAction);
        }

        //symetric to the primary button!
        if (messageBridge.secondaryActionButton != null)
        {
            //check if you would like to active the right button
            bool isSecondaryNull = (string.IsNullOrEmpty(secondaryText) && secondaryAction == null);
            messageBridge.secondaryActionButton.gameObject.SetActive(!isSecondaryNull);
            if (!isSecondaryNull)
            {
                //set the right text
                messageBridge.secondaryActionButton.GetComponentInChildren<Text>().text = secondaryText;
                //add the callback to destroy root
                messageBridge.secondaryActionButton.onClick.AddListener(messageBridge.DestroySelf);
                //add the callback for playing sound
                messageBridge.secondaryActionButton.onClick.AddListener(delegate ()
                {
                    AudioManager.PlaySoundEffect(AudioManager.SoundEffectType.Click);
                });
                //add the new callback
                if(secondaryAction != null)
                {
                    // Added after DestroySelf, so secondaryAction runs after the box is destroyed.
                    messageBridge.secondaryActionButton.onClick.AddListener(secondaryAction);
                }
            }
        }

        //add the message box to the dictionary with the index
        int messageIndex = globalMessageIndex++;
        messageBridge.messageIndex = messageIndex;

        // Indices are never reused, so Add never meets a duplicate key.
        messageBridges.Add(messageIndex, messageGO);

        // These indices let the Destroy*Message calls and the duplicate checks find the latest
        // update or reminder box.
        if (messageStyle == MessageStyle.Update)
        {
            lastUpdateIndex = messageIndex;
        }
        else if (messageStyle == MessageStyle.Reminder)
        {
            lastReminderIndex = messageIndex;
        }

        //if it not blocking, it means we can close the message automatically 
        if (!block)
        {
            // Non-blocking boxes are removed after messageDuration. If the box was already
            // removed, DestroyMessage only logs.
            StartCoroutine(WaitAndDestroyMessage(messageIndex));
        }

        return messageIndex; //return the message index to handle the box in outer classes
    }

    private void Toggle()
    {
    }

    public static void DestroyUpdateMessage()
    {
        if (Singleton<MessageManager>.instance)
        {
            Singleton<MessageManager>.instance.internalDestroyMessage(lastUpdateIndex);
        }
    }
    public static void DestroyReminderMessage()
    {
        if (Singleton<MessageManager>.instance)
        {
            Singleton<MessageManager>.instance.internalDestroyMessage(lastReminderIndex);
        }
    }

    public static void DestroyMessage(int messageIndex)
    {
        if (Singleton<MessageManager>.instance)
        {
            Singleton<MessageManager>.instance.internalDestroyMessage(messageIndex);
        }
    }

    private void internalDestroyMessage(int messageIndex)
    {
        // An unknown index, such as one already removed or -1, only logs.
        if (messageBridges.ContainsKey(messageIndex))
        {
            GameObject messageGO = messageBridges[messageIndex];
          
            Destroy(messageGO);
            messageBridges.Remove(messageIndex);
        }
        else
        {
            //can't find the message because it is destroyed by user
            Debug.Log("can't find the message that is supposed to be destroyed");
        }
    }

    //non-blocking message will disappear after 3.5 sec
    IEnumerator WaitAndDestroyMessage(int messageIndex)
    {
        // One cached WaitForSeconds is shared by all coroutines.
        yield return messageDuration;
        DestroyMessage(messageIndex);
    }

    /// <summary>
    /// Reminder section
    /// </summary>
    public void internalSetRemindLater()
    {
        //just for being sure
        Invoke("OnRemindLater", REMIND_GAP);
    }

    //show reminder message if user didn't sign in and logged in
    private void OnRemindLater()
    {
        // Logged-in users end the reminder chain.
        if (AccountsManager.IsLoggedIn())
            return;

        if (ViewManager.GetCurrentView() == ViewManager.ViewType.Accounts)
        {
            // On the Accounts view, the reminder is postponed by another REMIND_GAP instead of
            // interrupting.
            internalSetRemindLater();
            return;
        }

        //if we dont have account callback which means this message 
        if (messageBridges.ContainsKey(lastReminderIndex))
        {
            // The chain ends here, and also after the reminder below is shown, since neither path
            // reschedules.
            return;
        }

        // The toggle writes "DoNotRemind", which Start reads on the next launch.
        internalShowMessage(MessageStyle.Reminder, "Make the most out of the Library. \nCreate an account now!", null, true,
            MessageType.Alert, IconType.None, "LEARN MORE", CreateAccount, "DISMISS", null, null,
            "DO NOT REMIND ME ANYMORE", "DoNotRemind");
    }

    //early indicator key for Donotremind
    void CreateAccount()
    {
        // Choosing to create an account also turns off future reminders.
        HandleCheckBox("DoNotRemind", true);
        ViewManager.PushView(ViewManager.ViewType.Accounts, messageRoot);
    }

    void HandleCheckBox(string key, bool isOn)
    {
        Debug.Log("checkbox:" + key + isOn);
        PlayerPrefs.SetInt(key, isOn ? 1 : 0);
    }
}
