// Stand-in for Unity's UnityEngine.Networking.DownloadHandler (the engine is not here).
using System;

namespace UnityEngine.Networking
{
    public class DownloadHandler : IDisposable
    {
        public string text { get { return GetText(); } }

        protected virtual string GetText() { return null; }

        // Called by UnityWebRequest on its worker thread.
        internal virtual void Begin() { }
        internal virtual void ReceiveData(byte[] buffer, int count) { }
        internal virtual void Complete() { }
        internal virtual void Abort() { }

        public virtual void Dispose() { }
    }
}
