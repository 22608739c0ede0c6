/*
 * Opens the privacy policy page in the system browser when touched.
 */
using UnityEngine;
using UnityEngine.UI;

public class DataPrivacyViewController : ViewController
{
    public void OnPrivacyPolicyAreaTouch()
    {
        Application.OpenURL("https://www.vendor.example/privacy-policy/");
    }
}
