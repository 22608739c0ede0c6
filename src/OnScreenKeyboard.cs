/*
 * Opens Windows' on-screen keyboard for an InputField and remembers that field until its onEndEdit
 * fires, so GetActive is true from Show until editing ends; for a null field or on another system,
 * Show does nothing.
 */
using System;
using UnityEngine.UI;

public class OnScreenKeyboard
{
    // the field the on-screen keyboard was shown for, until it ends editing
    private static InputField activeField;

    public static void Show(InputField inputField)
    {
        // the on-screen keyboard is Windows' own
        if (inputField == null || !OperatingSystem.IsWindows())
        {
            return;
        }

        // Only the current field holds the OnEndEdit listener: switching fields moves it, and
        // calling Show again for the same field adds no second one.
        if (activeField != inputField)
        {
            if (activeField != null)
            {
                activeField.onEndEdit.RemoveListener(OnEndEdit);
            }
            inputField.onEndEdit.AddListener(OnEndEdit);
        }
        activeField = inputField;
        VirtualKeyboard.ShowOnScreenKeyboard();
    }

    public static bool GetActive()
    {
        return activeField != null;
    }

    private static void OnEndEdit(string text)
    {
        if (activeField != null)
        {
            activeField.onEndEdit.RemoveListener(OnEndEdit);
        }
        activeField = null;
    }
}
