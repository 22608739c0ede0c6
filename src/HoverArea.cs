/*
 * Passes pointer enter and exit on this object to the nearest IHoverable on it or a parent, looked
 * up again on each event.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class HoverArea : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public void OnPointerEnter(PointerEventData eventData)
    {
        GetComponentInParent<IHoverable>().OnHoverEnter();
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        GetComponentInParent<IHoverable>().OnHoverExit();
    }
}
