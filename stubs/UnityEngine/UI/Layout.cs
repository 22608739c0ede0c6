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

        // y from the content's position against the height it hides: 1 at the top, 0 at the bottom
        public Vector2 normalizedPosition
        {
            get
            {
                float hidden = content.rect.height - ((RectTransform)transform).rect.height;
                return new Vector2(0, hidden > 0 ? 1 - content.anchoredPosition.y / hidden : 1);
            }
        }

        public float verticalNormalizedPosition
        {
            set
            {
                float hidden = content.rect.height - ((RectTransform)transform).rect.height;
                content.anchoredPosition = new Vector2(content.anchoredPosition.x, (1 - value) * System.Math.Max(hidden, 0));
            }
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
