// Stand-in for Unity's UnityEngine.TextAsset (the engine is not here).
namespace UnityEngine
{
    public class TextAsset : Object { }
}
