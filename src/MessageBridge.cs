/*
 * Connects one on-screen message's UI parts and action events to the message and view managers.
 * DestroySelf removes the message through MessageManager by its stored messageIndex.
 * GoToUpdateView switches the top view to the update-only collection listing and then removes the
 * update message.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class MessageBridge : MonoBehaviour {

    public Image backgroundImage;
    public Image iconImage;
    public Text messageText;
    public Text titleText;
    public Button closeButton;
    public Button primaryActionButton;
    public Button secondaryActionButton;
    public Text toggleText;
    public Toggle toggle;

    public UnityEvent primaryEvent;
    public UnityEvent secondaryEvent;

    public string key;
    /// <summary>
    /// Starts at -1 until a real slot index is assigned; DestroySelf passes whatever value is
    /// stored here.
    /// </summary>
    public int messageIndex = -1;

    public void DestroySelf()
    {
        MessageManager.DestroyMessage(messageIndex);
    }

    public static void GoToUpdateView()
    {
        CollectionViewController.SubCategory updateSubcat = CollectionViewController.SubCategory.UpdateOnly;
        // If the update-only subcategory is already showing, nothing happens: no click sound, no
        // view change, and the update message stays.
        if (CollectionViewController.CurrentSubcategory == updateSubcat)
        {
            return;
        }
        AudioManager.PlaySoundEffect(AudioManager.SoundEffectType.Click);
        // Index 0 replaces the top of the view stack in place. If the stack is empty, the
        // Collection view is pushed instead.
        ViewManager.ChangeToView(ViewManager.ViewType.Collection, null, 0);
        // The subcategory is set after the view change and before the refresh, so the refresh of
        // the new top view runs with it already applied.
        CollectionViewController.CurrentSubcategory = updateSubcat;
        ViewManager.Refresh();
        MessageManager.DestroyUpdateMessage();
    }
}
