/*
 * Tints every Graphic under this item, inactive ones included, with LayoutManager.HighlightColor
 * when active and white otherwise.
 */
using UnityEngine;
using UnityEngine.UI;

public class NavigationBarItem : MonoBehaviour
{
    public void SetColor(bool active)
    {
        Color color = active ? LayoutManager.HighlightColor : Color.white;
        foreach (Graphic graphic in GetComponentsInChildren<Graphic>(true))
        {
            graphic.color = color;
        }
    }
}
