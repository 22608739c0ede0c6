/*
 * Confirms quitting: the Y key or the quit touch hides the renderer and exits the application,
 * while the N key pops this view.
 */
using UnityEngine;

public class ExitViewController : ViewController
{
    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Y))
        {
            OnQuitAreaTouch();
        }
        if (Input.GetKeyDown(KeyCode.N))
        {
            ViewManager.PopView();
        }
    }

    public void OnQuitAreaTouch()
    {
        Debug.Log("touch quit");
        LGRendererManager.EnactCommand(LGRendererManager.CommandType.Hide);
        Application.Quit();
    }
}
