// Stand-in for Unity's UnityEngine.UI layout (the engine is not here): ScrollRect, CanvasScaler, GridLayoutGroup, AspectRatioFitter.
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class ScrollRect : MonoBehaviour
    {
        public class ScrollRectEvent : UnityEvent<Vector2> { }
        public RectTransform content;
        public ScrollRectEvent onValueChanged = new ScrollRectEvent();
        Vector2 position = new Vector2(0, 1);

        public Vector2 normalizedPosition
        {
            get { return position; }
            set
            {
                if (position == value) return;
                position = value;
                onValueChanged.Invoke(value);
            }
        }

        public float verticalNormalizedPosition
        {
            get { return position.y; }
            set { normalizedPosition = new Vector2(position.x, value); }
        }
    }

    public class CanvasScaler : MonoBehaviour
    {
        public Vector2 referenceResolution;
        public float matchWidthOrHeight;
    }

    public class GridLayoutGroup : MonoBehaviour
    {
        public RectOffset padding = new RectOffset();
        public Vector2 cellSize;
        public Vector2 spacing;
        public int constraintCount;
    }

    public class AspectRatioFitter : MonoBehaviour
    {
        public float aspectRatio;
    }
}
