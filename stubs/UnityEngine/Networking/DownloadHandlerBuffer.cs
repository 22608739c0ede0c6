// Stand-in for Unity's UnityEngine.Networking.DownloadHandlerBuffer (the engine is not here).
using System.IO;

namespace UnityEngine.Networking
{
    public class DownloadHandlerBuffer : DownloadHandler
    {
        readonly MemoryStream buffer = new MemoryStream();

        protected override byte[] GetData()
        {
            lock (buffer)
                return buffer.ToArray();
        }

        internal override void ReceiveData(byte[] bytes, int count)
        {
            lock (buffer)
                buffer.Write(bytes, 0, count);
        }
    }
}
