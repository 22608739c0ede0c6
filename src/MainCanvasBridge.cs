/*
 * Holds the main canvas's scene references and routes search input. When editing of the header
 * search field ends, it first switches to the search view unless that view is already current,
 * then raises the static OnSearchTermEntered with the entered term.
 */
using UnityEngine;
using UnityEngine.UI;

public class MainCanvasBridge : MonoBehaviour
{
    public delegate void SearchTermEntered(string term);
    public static event SearchTermEntered OnSearchTermEntered;

    public Transform viewRoot;
    public Transform overlayRoot;
    public Transform messageRoot;
    public Transform sideMessageRoot;
    public ScrollRect scrollRect;
    public CanvasScaler canvasScaler;
    public RectTransform headerRoot;
    public RectTransform portraitHeaderRoot;
    public RectTransform portraitFooterRoot;
    public Button upButton;
    public Button downButton;
    public GameObject moreButtonObject;
    public InputField searchInputField;
    public NavigationBarItem[] navigationBarItems = new NavigationBarItem[0];

    void Awake()
    {
        searchInputField.onEndEdit.AddListener(SearchTermEndEdit);
    }

    void SearchTermEndEdit(string term)
    {
        if (ViewManager.GetCurrentView() != ViewManager.ViewType.Search)
        {
            LayoutManager.instance.OnSearchAreaTouch();
        }

        if (OnSearchTermEntered != null)
        {
            OnSearchTermEntered(term);
        }
    }

    public void SetActiveNavigationBarItem(ViewManager.ViewType viewType)
    {
        for (int i = 0; i < navigationBarItems.Length; i++)
        {
            if (navigationBarItems[i] != null)
            {
                // Items are indexed by ViewType, so item i is highlighted exactly when its index
                // equals viewType; null slots are skipped, such as the views Prefabs gives no
                // header button.
                navigationBarItems[i].SetColor(i == (int)viewType);
            }
        }
    }
}
