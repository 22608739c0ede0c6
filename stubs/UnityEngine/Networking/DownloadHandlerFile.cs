// Stand-in for Unity's UnityEngine.Networking.DownloadHandlerFile (the engine is not here): streams the body to a file.
using System;
using System.IO;

namespace UnityEngine.Networking
{
    public class DownloadHandlerFile : DownloadHandler
    {
        readonly string path;
        FileStream file;
        bool created;

        public bool removeFileOnAbort { get; set; }

        public DownloadHandlerFile(string path)
        {
            this.path = path;
        }

        // As in Unity, the body is not kept in memory.
        protected override string GetText()
        {
            throw new NotSupportedException("String access is not supported");
        }

        internal override void Begin()
        {
            lock (this)
            {
                string folder = Path.GetDirectoryName(Path.GetFullPath(path));
                Directory.CreateDirectory(folder);
                file = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete);
                created = true;
            }
        }

        internal override void ReceiveData(byte[] bytes, int count)
        {
            lock (this)
                file?.Write(bytes, 0, count);
        }

        internal override void Complete()
        {
            Close();
        }

        internal override void Abort()
        {
            Close();
            if (removeFileOnAbort && created && File.Exists(path))
                File.Delete(path);
        }

        public override void Dispose()
        {
            Close();
        }

        void Close()
        {
            lock (this)
            {
                file?.Dispose();
                file = null;
            }
        }
    }
}
