using System;
using System.IO;
using UnityEngine;

public class LGTexture2D
{
    // one texture, reloaded in place (as Texture2D.LoadImage does), so whatever shows it follows
    public Texture2D texture = new Texture2D(8, 8);
    public event Action OnTextureUpdated;

    public void Load(string path)
    {
        if (!File.Exists(path))
        {
            return;
        }

        try
        {
            texture.LoadImage(File.ReadAllBytes(path));
        }
        catch (IOException)
        {
            return;
        }
        texture.name = Path.GetFileName(path);

        if (OnTextureUpdated != null)
        {
            OnTextureUpdated();
        }
    }
}
