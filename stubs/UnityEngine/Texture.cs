// Stand-in for Unity's UnityEngine.Texture and Texture2D (the engine is not here): sizes only, images decoded by StbImageSharp.
using StbImageSharp;

namespace UnityEngine
{
    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        // PNG and JPEG, as in Unity; data it can't read leaves Unity's 8x8 "?" image.
        public bool LoadImage(byte[] data)
        {
            bool png = data != null && data.Length > 8 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G';
            bool jpeg = data != null && data.Length > 3 && data[0] == 0xFF && data[1] == 0xD8;
            if (png || jpeg)
            {
                try
                {
                    ImageResult image = ImageResult.FromMemory(data);
                    width = image.Width;
                    height = image.Height;
                    return true;
                }
                catch (System.Exception)
                {
                }
            }
            width = 8;
            height = 8;
            return false;
        }
    }
}
