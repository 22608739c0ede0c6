using UnityEngine;
using UnityEngine.UI;

public class TestManager : MonoBehaviour
{
    public TextAsset defaultBrowserResponseTextAsset;

    // Use this for initialization
    void Awake()
    {

    }
}
