// Stand-in for Unity's UnityEngine.UI graphics (the engine is not here): Graphic, Image, RawImage, Text.
namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        public float fillAmount = 1;
    }

    public class RawImage : Graphic
    {
        public Texture texture;
    }

    public class Text : Graphic
    {
        public string text = "";
        public TextAnchor alignment;
    }
}
