/*
 * Raises onClick on each pointer click over this object, with no Selectable state.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class MultiButton : MonoBehaviour, IPointerClickHandler
{
    public UnityEvent onClick = new UnityEvent();

    public void OnPointerClick(PointerEventData eventData)
    {
        onClick.Invoke();
    }
}
