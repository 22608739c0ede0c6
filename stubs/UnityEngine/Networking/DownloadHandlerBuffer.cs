// Stand-in for Unity's UnityEngine.Networking.DownloadHandlerBuffer (the engine is not here).
using System.IO;
using System.Text;

namespace UnityEngine.Networking
{
    public class DownloadHandlerBuffer : DownloadHandler
    {
        readonly MemoryStream buffer = new MemoryStream();

        /// <summary>
        /// Always UTF-8; Unity uses the response's Content-Type charset.
        /// </summary>
        protected override string GetText()
        {
            lock (buffer)
                return Encoding.UTF8.GetString(buffer.ToArray());
        }

        internal override void ReceiveData(byte[] bytes, int count)
        {
            lock (buffer)
                buffer.Write(bytes, 0, count);
        }
    }
}
