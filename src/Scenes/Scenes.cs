/*
 * Builds the Startup and Main scenes in code: each manager is a new GameObject with its component
 * added, and its serialized fields are filled with prefabs from Prefabs through Player.Prefab,
 * blank 8x8 sprites, fixed colours and short generated audio clips. The arrays are filled by enum
 * index, so each array's order follows the values of its enum. The AddComponent calls at the end
 * set the scene order that the comments among them rely on.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

// The two scenes, as the editor would have saved them.
public static class Scenes
{
    public static void BuildStartup()
    {
        Startup startup = new GameObject("Startup").AddComponent<Startup>();
        startup.MainSceneName = "Main";
        startup.debugCanvas = UIBuilder.Obj(startup.transform, "DebugCanvas", false);
        startup.debugText = UIBuilder.Txt(startup.debugCanvas.transform, "DebugText", "");
    }

    public static void BuildMain()
    {
        // There is one view for each ViewType value except the last. Each index i is cast back to
        // ViewType, which holds while the values run 0, 1, 2 and so on, so with four values only 0
        // to 2 get prefabs.
        int viewCount = Enum.GetValues(typeof(ViewManager.ViewType)).Length - 1;
        ViewManager viewManager = new GameObject("ViewManager").AddComponent<ViewManager>();
        viewManager.viewPrefabs = new GameObject[viewCount];
        viewManager.portraitViewPrefabs = new GameObject[viewCount];
        for (int i = 0; i < viewCount; i++)
        {
            // Landscape and portrait prefabs share index i, so both arrays hold the same ViewType
            // at each index.
            viewManager.viewPrefabs[i] = Prefabs.View((ViewManager.ViewType)i, false);
            viewManager.portraitViewPrefabs[i] = Prefabs.View((ViewManager.ViewType)i, true);
        }

        LayoutManager layoutManager = new GameObject("LayoutManager").AddComponent<LayoutManager>();
        layoutManager.cardPrefab = Player.Prefab("Card", () => Prefabs.Card(false));
        layoutManager.portraitCardPrefab = Player.Prefab("Card Portrait", () => Prefabs.Card(true));
        layoutManager.mainCanvasPrefab = Player.Prefab("MainCanvas", Prefabs.MainCanvas);

        MessageManager messageManager = new GameObject("MessageManager").AddComponent<MessageManager>();
        // Names are matched to MessageType by position, so this order must follow the MessageType
        // values 0, 1 and 2.
        string[] messageNames = { "Side Message", "Simple Message", "Alert Message" };
        messageManager.messagePrefab = new GameObject[messageNames.Length];
        messageManager.messagePortraitPrefab = new GameObject[messageNames.Length];
        for (int i = 0; i < messageNames.Length; i++)
        {
            // A fresh local in each iteration gives each lambda its own type. Capturing the loop
            // counter i instead would give every lambda the final value 3 if Player.Prefab runs
            // the lambda after the loop.
            MessageManager.MessageType type = (MessageManager.MessageType)i;
            messageManager.messagePrefab[i] = Player.Prefab(messageNames[i], () => Prefabs.Message(type));
            messageManager.messagePortraitPrefab[i] = Player.Prefab(messageNames[i] + " Portrait", () => Prefabs.Message(type));
        }
        // There is one slot for each IconType value from 0 up to AccountIcon. Each slot gets a
        // blank 8x8 sprite named after its value, so slot 0 carries the name of IconType 0.
        messageManager.sprites = new Sprite[(int)MessageManager.IconType.AccountIcon + 1];
        for (int i = 0; i < messageManager.sprites.Length; i++)
        {
            messageManager.sprites[i] = Sprite.Create(new Texture2D(8, 8), new Rect(0, 0, 8, 8), new Vector2(0.5f, 0.5f));
            messageManager.sprites[i].name = ((MessageManager.IconType)i).ToString();
        }
        // Neutral, Positive, Negative, Update, Reminder
        messageManager.backgroundColors = new Color[] { new Color32(50, 50, 50, 224), new Color32(46, 125, 50, 224), new Color32(183, 28, 28, 224), new Color32(212, 149, 241, 224), new Color32(50, 50, 50, 224) };
        // Each array has five entries, matched by index to the five background colours above.
        messageManager.textColors = new Color[] { Color.white, Color.white, Color.white, Color.white, Color.white };
        messageManager.buttonColors = new Color[] { Color.white, Color.white, Color.white, Color.white, Color.white };

        AudioManager audioManager = new GameObject("AudioManager").AddComponent<AudioManager>();
        string[] soundNames = Enum.GetNames(typeof(AudioManager.SoundEffectType));
        audioManager.audioClips = new AudioClip[soundNames.Length];
        for (int i = 0; i < soundNames.Length; i++)
        {
            // There is one clip for each SoundEffectType name, in the order Enum.GetNames gives.
            // At 4410 mono samples and 44100 Hz, each clip lasts 0.1 s.
            audioManager.audioClips[i] = AudioClip.Create(soundNames[i], 4410, 1, 44100, false);
        }

        new GameObject("AnalyticsManager").AddComponent<AnalyticsManager>();
        new GameObject("AccountsManager").AddComponent<AccountsManager>();
        // before CollectionManager: the collection's items start their preview downloads, which ask DeviceManager
        new GameObject("DeviceManager").AddComponent<DeviceManager>();
        new GameObject("CollectionManager").AddComponent<CollectionManager>();
        new GameObject("CacheManager").AddComponent<CacheManager>();
        // The version the app reports is this literal, set when the scene is built.
        new GameObject("VersionManager").AddComponent<VersionManager>().appVersionString = "0.7.0";
        new GameObject("LGRendererManager").AddComponent<LGRendererManager>();
        new GameObject("DownloadManager").AddComponent<DownloadManager>();
        // after CollectionManager: objects are destroyed in scene order at quit, and CollectionManager saves its items then
        new GameObject("BrowserItemManager").AddComponent<BrowserItemManager>();
        new GameObject("TestManager").AddComponent<TestManager>();
    }
}
