/*
 * Drives the search screen. Awake resets the shared layout to an empty, single-page result and
 * subscribes to term entry and to download results. OnSearchTermEntered turns a term into a query
 * and asks DownloadManager for it. When a matching download resolves, Refresh lays the results
 * into the grid and shows the empty hint if nothing was placed.
 */
#region

using UnityEngine;
using UnityEngine.UI;

#endregion

public class SearchViewController : ViewController {
    /// <summary>
    /// Thumbnail grid
    /// </summary>
    public Transform gridRoot;

    public GameObject emptyHintAreaRoot;

    public Text titleText;

    public GameObject subtitleRootObject;

    public GameObject clearButtonRootObject;

    public GameObject fixedHeader;
    public InputField inputField;

    /// <summary>
    /// Portrait layouts also wire the input field's end-edit event directly. Every layout starts
    /// with no results, one page and the default title, and subscribes to two static events that
    /// OnDestroy must remove.
    /// </summary>
    private void Awake() {
        if (ViewManager.GetOrientation() == ViewManager.OrientationMode.Portrait) {
            if (inputField != null) {
                inputField.onEndEdit.AddListener(OnSearchTermEntered);
            }
            if (clearButtonRootObject != null) {
                clearButtonRootObject.SetActive(false);
            }
        }
        LayoutManager.SetBrowserItemIDs(null);
        LayoutManager.SetActiveNavigationBarItem(ViewManager.ViewType.Search);

        LayoutManager.SetNumPages(1);

        if (titleText != null) {
            titleText.text = "What would you like to search for?";
        }

        if (subtitleRootObject != null) {
            subtitleRootObject.SetActive(false);
        }

        DownloadManager.OnRequestedDataResolved += RequestedDataResolved;
        MainCanvasBridge.OnSearchTermEntered += OnSearchTermEntered;
    }

    /// <summary>
    /// Both events are static, so without these removals they would keep calling into this
    /// destroyed view.
    /// </summary>
    private void OnDestroy() {
        MainCanvasBridge.OnSearchTermEntered -= OnSearchTermEntered;
        DownloadManager.OnRequestedDataResolved -= RequestedDataResolved;
        if (fixedHeader != null) {
            Destroy(fixedHeader);
        }
    }

    public override void Refresh() {
        LayoutManager.LayoutBrowserItems(gridRoot);

        if (emptyHintAreaRoot != null) {
            // The hint shows when there is no grid, or when layout left the grid with no children.
            emptyHintAreaRoot.SetActive(gridRoot == null || gridRoot.childCount == 0);
        }
    }

    private void RequestedDataResolved(string url) {
        // Only downloads whose URL contains the search endpoint cause a relayout; other resolved
        // requests are ignored.
        if (url.Contains("http://library.example/search/?")) {
            Refresh();
        }
    }

    /// <summary>
    /// Handler for OnTextValueChanged.
    /// </summary>
    /// <param name="term">Search term.</param>
    public void OnSearchTermChanged(string term) {
        if (clearButtonRootObject != null) {
            clearButtonRootObject.SetActive(!string.IsNullOrEmpty(term));
        }
    }

    /// <summary>
    /// Handler for EndEdit.
    /// Occurs when the user presses the search keys on keyboard.
    /// </summary>
    /// <param name="term">Search term.</param>
    public void OnSearchTermEntered(string term) {
        // While the on-screen keyboard reports active, the entry is ignored, and the title,
        // subtitle and results stay as they were.
        if (OnScreenKeyboard.GetActive()) {
            return;
        }

        if (titleText) {
            titleText.text = string.IsNullOrEmpty(term) ? "What would you like to search for?" : "Showing results for: " + term;
        }

        if (subtitleRootObject != null) {
            subtitleRootObject.SetActive(!string.IsNullOrEmpty(term));
        }

        // An empty term clears the item list and relayouts, so the grid empties and the empty hint
        // appears.
        if (string.IsNullOrEmpty(term)) {
            LayoutManager.SetBrowserItemIDs(null);
            Refresh();
            return;
        }

        if (fixedHeader != null) {
            LayoutManager.AddFixedHeader(fixedHeader.transform);
        }

        // hash prefix
        var hasHashPrefix = term.Length > 0 && term[0] == '#';
        if (hasHashPrefix) {
            term = term.Substring(1);
        }

        // Escaping keeps characters such as & or spaces in the term from breaking the query. The
        // results arrive later through RequestedDataResolved.
        DownloadManager.RequestData("http://library.example/search/?q=" + WWW.EscapeURL(term) + "&field=" +
                                    (hasHashPrefix ? "tag" : "name,description,author,tag"));
    }

    public void OnClear() {
        if (inputField != null) {
            inputField.text = string.Empty;
            // Focus returns to the emptied field; the on-screen keyboard opens only on pro
            // workstations.
            inputField.Select();

            if (DeviceManager.GetIsProWorkstation()) {
                OnScreenKeyboard.Show(inputField);
            }
        }
    }
}
