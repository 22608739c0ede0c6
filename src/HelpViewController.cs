/*
 * Marks Help as the active navigation item and resets the layout to one page on load.
 */
using UnityEngine;

public class HelpViewController : ViewController
{
    void Awake()
    {
        LayoutManager.SetActiveNavigationBarItem(ViewManager.ViewType.Help);
        LayoutManager.SetNumPages(1);
    }
}
