/*
 * Shows the on-screen keyboard for the attached InputField when it is clicked, but only where
 * DeviceManager reports a pro workstation.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

[RequireComponent(typeof(InputField))]
public class VirtualKeyboardController : MonoBehaviour, IPointerClickHandler
{
    private InputField inputField;

    private void Awake()
    {
        inputField = GetComponent<InputField>();
        // RequireComponent normally guarantees the field, so this check only protects the listener
        // registration.
        if(inputField)
        {
            // The end-edit event is routed to OnEndEdit, whose body is empty.
            inputField.onEndEdit.AddListener(OnEndEdit);
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if(DeviceManager.GetIsProWorkstation())
        {
            OnScreenKeyboard.Show(inputField);
        }
    }

    public void OnEndEdit(string value)
    {
    }
}
