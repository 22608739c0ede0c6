// Stand-in for Unity's UnityEngine.Networking.UnityWebRequestAsyncOperation (the engine is not here).
namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        readonly UnityWebRequest webRequest;

        internal UnityWebRequestAsyncOperation(UnityWebRequest webRequest)
        {
            this.webRequest = webRequest;
        }

        public override bool isDone { get { return webRequest.isDone; } }
    }
}
