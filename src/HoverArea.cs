using UnityEngine;
using UnityEngine.EventSystems;

public class HoverArea : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public void OnPointerEnter(PointerEventData eventData)
    {
        IHoverable hoverable = GetComponentInParent<IHoverable>();
        if (hoverable != null)
        {
            hoverable.OnHoverEnter();
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        IHoverable hoverable = GetComponentInParent<IHoverable>();
        if (hoverable != null)
        {
            hoverable.OnHoverExit();
        }
    }
}
