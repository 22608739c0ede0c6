// Stand-in for the Unity engine (not available here): TextAnchor.
namespace UnityEngine
{
    public enum TextAnchor { MiddleCenter = 4 }
}
