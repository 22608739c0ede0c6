/*
 * Drives one card's UI. The action button's label, clickability and progress bar follow an
 * ActionState. A 2D preview texture is tracked through its update event, and pointer hover is
 * passed on as a bool event. StartActionProgressUpdate runs a per-frame coroutine that copies a
 * download's progress into the bar until progress leaves the range between 0 and 1.
 * BrowserItemUpdated, once attached to the download manager's resolved-data event, sets
 * IsBrowserItemUpdated and detaches itself when an item-detail URL resolves.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class CardBridge : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public enum ActionState
    {
        Invalid = -1,
        NotAvailable,
        NotDownloaded,
        Downloading,
        Downloaded,
        NotSupported,
        Playing,
        Static
    }

    [Serializable]
    public class BoolEvent : UnityEvent<bool> { }

    /// <summary>
    /// Indexed by the enum value, so the order must match ActionState from NotAvailable (0) to
    /// Static (6). Invalid (-1) never reaches the index.
    /// </summary>
    static readonly string[] actionLabels = { "Not available", "Download", "Downloading", "Play", "Not supported", "Stop", "View" };

    public Text titleText;
    public Text taglineText;
    public Text descriptionText;
    public Text bookmarkHintText;
    public Button cardButton;
    public Button actionButton;
    public Button bookmarkButton;
    public Button linkButton;
    public Button updateButton;
    public Button[] shareButtons = new Button[0];
    public GameObject bookmarkActiveRootObject;
    public GameObject bookmarkInactiveRootObject;
    public GameObject compatibleContainter;
    public GameObject newTagObject;
    public GameObject moreButtonObject;
    public GameObject shareContainerRootObject;
    public Image progressBarImage;
    public RawImage preview2DImage;
    public BoolEvent onHoverStateChanged = new BoolEvent();
    public bool IsBrowserItemUpdated;

    LGTexture2D preview2D;

    public void SetActionState(ActionState actionState)
    {
        if (actionButton == null)
        {
            return;
        }

        // Invalid hides the button and returns, leaving the label and bar as they were.
        actionButton.gameObject.SetActive(actionState != ActionState.Invalid);
        if (actionState == ActionState.Invalid)
        {
            return;
        }

        // Only NotAvailable and NotSupported disable the button. Playing, for example, stays
        // clickable with the label "Stop".
        actionButton.interactable = actionState != ActionState.NotAvailable && actionState != ActionState.NotSupported;
        Text label = actionButton.GetComponentInChildren<Text>();
        if (label != null)
        {
            label.text = actionLabels[(int)actionState];
        }

        if (progressBarImage != null)
        {
            // The bar shows only while the state is Downloading.
            progressBarImage.gameObject.SetActive(actionState == ActionState.Downloading);
        }
    }

    public void StartActionProgressUpdate(DownloadableItem downloadableItem)
    {
        // Coroutines can't start on an inactive object, so an inactive card skips the updates and
        // its bar keeps its last fill.
        if (gameObject.activeInHierarchy)
        {
            StartCoroutine(DoActionProgressUpdate(downloadableItem));
        }
    }

    IEnumerator DoActionProgressUpdate(DownloadableItem downloadableItem)
    {
        float progress = downloadableItem.GetProgress();
        // DownloadManager uses 0 for not downloading and 1 for done, so the loop runs only in
        // between. A download still at 0 when this starts is never followed.
        while (progress > 0 && progress < 1)
        {
            if (progressBarImage != null)
            {
                progressBarImage.fillAmount = progress;
            }
            yield return null;
            progress = downloadableItem.GetProgress();
        }

        // One last write leaves the bar at the final value: 1 after success, 0 after a cancel or
        // failure.
        if (progressBarImage != null)
        {
            progressBarImage.fillAmount = progress;
        }
    }

    public void SetPreview2D(LGTexture2D texture)
    {
        // Unhooks the previous texture first, so its later updates can't overwrite the new
        // preview.
        if (preview2D != null)
        {
            preview2D.OnTextureUpdated -= OnPreview2DUpdated;
        }

        preview2D = texture;
        if (preview2D != null)
        {
            preview2D.OnTextureUpdated += OnPreview2DUpdated;
        }
        // Called directly so the current texture shows at once; with null, the image keeps
        // whatever texture it had.
        OnPreview2DUpdated();
    }

    void OnPreview2DUpdated()
    {
        if (preview2DImage != null && preview2D != null)
        {
            preview2DImage.texture = preview2D.texture;
        }
    }

    void OnDestroy()
    {
        // Passing null unhooks this card from the texture's event, which would otherwise keep
        // calling into a destroyed card.
        SetPreview2D(null);
        DownloadManager.OnRequestedDataResolved -= BrowserItemUpdated;
    }

    public void RemoveAllListeners()
    {
        // Clears click handlers on each wired button, so rebinding the card doesn't stack
        // handlers.
        foreach (Button button in new Button[] { cardButton, actionButton, bookmarkButton, linkButton, updateButton })
        {
            if (button != null)
            {
                button.onClick.RemoveAllListeners();
            }
        }

        foreach (Button button in shareButtons)
        {
            if (button != null)
            {
                button.onClick.RemoveAllListeners();
            }
        }

        onHoverStateChanged.RemoveAllListeners();
    }

    public void OnHoverExit()
    {
        onHoverStateChanged.Invoke(false);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        onHoverStateChanged.Invoke(true);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        OnHoverExit();
    }

    public void BrowserItemUpdated(string url)
    {
        // Only item-detail answers count. The handler detaches after the first one, so later
        // answers leave the flag alone.
        if (url.Contains("/browserItem/"))
        {
            DownloadManager.OnRequestedDataResolved -= BrowserItemUpdated;
            IsBrowserItemUpdated = true;
        }
    }
}
