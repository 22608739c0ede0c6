// Stand-in for the Unity engine (not available here): MonoBehaviour (coroutines and Invoke).
using System.Collections;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            return Coroutines.Start(this, routine);
        }

        public void StopCoroutine(IEnumerator routine) { Coroutines.Stop(this, routine); }

        public void Invoke(string methodName, float time) { Coroutines.Invoke(this, methodName, time); }
    }
}
