// Stand-in for the Unity engine (not available here): SceneManager; scenes are the builders registered with Player.RegisterScene.
namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        // Applied at the end of the frame, as in Unity.
        public static void LoadScene(string sceneName) { Player.pendingScene = sceneName; }
    }
}
