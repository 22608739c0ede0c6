// Stand-in for Unity's UnityEngine.UI layout (the engine is not here): ScrollRect, CanvasScaler, GridLayoutGroup, AspectRatioFitter.
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class ScrollRect : MonoBehaviour
    {
        public class ScrollRectEvent : UnityEvent<Vector2> { }
        public RectTransform content;
        public ScrollRectEvent onValueChanged = new ScrollRectEvent();
        (Vector2, Vector2, Vector2) last;

        // the content's height that this rect does not show
        float hiddenHeight { get { return content.rect.height - ((RectTransform)transform).rect.height; } }

        // y from the content's position against the height it hides: 1 at the top, 0 at the bottom
        public Vector2 normalizedPosition
        {
            get { return new Vector2(0, hiddenHeight > 0 ? 1 - content.anchoredPosition.y / hiddenHeight : 1); }
        }

        public float verticalNormalizedPosition
        {
            set { content.anchoredPosition = new Vector2(content.anchoredPosition.x, (1 - value) * System.Math.Max(hiddenHeight, 0)); }
        }

        // as Unity's LateUpdate: raised once the content has moved or either height has changed
        void Update()
        {
            var now = (content.anchoredPosition, content.sizeDelta, ((RectTransform)transform).sizeDelta);
            if (now == last) return;
            last = now;
            onValueChanged.Invoke(normalizedPosition);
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
