// Stand-in for Unity's UnityEngine.Networking.DownloadHandler (the engine is not here).
using System;
using System.Text;

namespace UnityEngine.Networking
{
    public class DownloadHandler : IDisposable
    {
        public byte[] data { get { return GetData(); } }

        public string text { get { return GetText(); } }

        protected virtual byte[] GetData()
        {
            return null;
        }

        protected virtual string GetText()
        {
            byte[] bytes = GetData();
            return bytes == null ? null : Encoding.UTF8.GetString(bytes);
        }

        // Called by UnityWebRequest on its worker thread.
        internal virtual void Begin() { }
        internal virtual void ReceiveData(byte[] buffer, int count) { }
        internal virtual void Complete() { }
        internal virtual void Abort() { }

        public virtual void Dispose() { }
    }
}
