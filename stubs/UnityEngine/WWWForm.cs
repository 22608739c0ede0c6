// Stand-in for Unity's UnityEngine.WWWForm (the engine is not here): url-encoded form, multipart once binary data is added.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class WWWForm
    {
        readonly List<string> names = new List<string>();
        readonly List<byte[]> values = new List<byte[]>();
        readonly List<string> fileNames = new List<string>();
        readonly List<string> types = new List<string>();
        readonly string boundary = "----" + Guid.NewGuid().ToString("N");
        bool containsFiles;

        public void AddField(string fieldName, string value)
        {
            names.Add(fieldName);
            // A null value is sent as an empty field in this stub; Unity's AddField passes it to
            // GetBytes, which throws on null.
            values.Add(Encoding.UTF8.GetBytes(value ?? ""));
            fileNames.Add(null);
            types.Add("text/plain; charset=\"utf-8\"");
        }

        public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType)
        {
            containsFiles = true;
            names.Add(fieldName);
            values.Add(contents);
            fileNames.Add(fileName);
            types.Add(mimeType ?? "application/octet-stream");
        }

        public Dictionary<string, string> headers
        {
            get
            {
                Dictionary<string, string> result = new Dictionary<string, string>();
                result["Content-Type"] = containsFiles ? "multipart/form-data; boundary=\"" + boundary + "\"" : "application/x-www-form-urlencoded";
                return result;
            }
        }

        public byte[] data
        {
            get
            {
                MemoryStream stream = new MemoryStream();
                if (containsFiles)
                {
                    for (int i = 0; i < names.Count; i++)
                    {
                        string head = "--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + names[i] + "\"" +
                            (fileNames[i] != null ? "; filename=\"" + fileNames[i] + "\"" : "") + "\r\nContent-Type: " + types[i] + "\r\n\r\n";
                        Write(stream, head);
                        stream.Write(values[i], 0, values[i].Length);
                        Write(stream, "\r\n");
                    }
                    Write(stream, "--" + boundary + "--\r\n");
                }
                else
                {
                    for (int i = 0; i < names.Count; i++)
                        Write(stream, (i > 0 ? "&" : "") + WWW.EscapeURL(names[i]) + "=" + WWW.EscapeURL(Encoding.UTF8.GetString(values[i])));
                }
                return stream.ToArray();
            }
        }

        static void Write(MemoryStream stream, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}
