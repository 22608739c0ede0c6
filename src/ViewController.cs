/*
 * Base for views, with empty Refresh and Request hooks for subclasses and shared handlers that pop
 * the view or play sounds.
 */
using UnityEngine;

public class ViewController : MonoBehaviour {
    public virtual void Refresh() { }
    public virtual void Request() { }

    public void OnBackAreaTouch() {
        ViewManager.PopView();
        AudioManager.PlaySoundEffect(AudioManager.SoundEffectType.Cancel);
    }

    public void PlayClick() {
        AudioManager.PlaySoundEffect(AudioManager.SoundEffectType.Click);
    }
}
