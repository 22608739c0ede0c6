// Stand-in for Unity's UnityEngine.Networking.UnityWebRequestAsyncOperation (the engine is not here).
namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; private set; }

        internal UnityWebRequestAsyncOperation(UnityWebRequest webRequest)
        {
            this.webRequest = webRequest;
        }

        public override bool isDone { get { return webRequest.isDone; } }

        public override float progress { get { return webRequest.isDone ? 1f : webRequest.downloadProgress; } }
    }
}
