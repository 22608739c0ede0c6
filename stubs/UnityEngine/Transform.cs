// Stand-in for the Unity engine (not available here): Transform and RectTransform (every GameObject has a RectTransform).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component
    {
        internal Transform parentValue;
        internal readonly List<Transform> children = new List<Transform>();

        internal Transform() { }

        public Transform parent { get { return parentValue; } }
        public int childCount { get { return children.Count; } }

        // Positions are not modelled, so worldPositionStays changes nothing here.
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (parent == parentValue) return;
            bool was = gameObject.activeInHierarchy;
            if (parentValue != null) parentValue.children.Remove(this);
            else World.roots.Remove(gameObject);
            parentValue = parent;
            if (parent != null) parent.children.Add(this);
            else if (!gameObject.isAsset) World.roots.Add(gameObject);
            bool now = gameObject.activeInHierarchy;
            if (was != now) World.ActiveChanged(gameObject, now);
        }

        public void SetAsFirstSibling()
        {
            // A root object keeps its place in this stub, unlike Unity, which moves it first among
            // the scene's root objects.
            if (parentValue == null) return;
            parentValue.children.Remove(this);
            parentValue.children.Insert(0, this);
        }

        // "a/b/c": a child named a, its child b, ... (inactive ones too, as in Unity).
        public Transform Find(string path)
        {
            Transform t = this;
            foreach (string part in path.Split('/'))
            {
                Transform next = null;
                foreach (Transform child in t.children)
                    if (child.name == part) { next = child; break; }
                if (next == null) return null;
                t = next;
            }
            return t;
        }
    }

    public class RectTransform : Transform
    {
        /// <summary>
        /// The pivot is fixed at the centre in this stub and anchors are not modelled, while
        /// Unity's RectTransform has a settable pivot and uses both pivot and anchors for rect and
        /// offsetMin.
        /// </summary>
        static readonly Vector2 pivot = new Vector2(0.5f, 0.5f);

        internal RectTransform() { }

        public Vector2 sizeDelta { get; set; }
        public Vector2 anchoredPosition { get; set; }

        public Rect rect { get { return new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y); } }

        public Vector2 offsetMin
        {
            get { return anchoredPosition - Vector2.Scale(sizeDelta, pivot); }
            set
            {
                Vector2 offset = value - offsetMin;
                sizeDelta -= offset;
                anchoredPosition += Vector2.Scale(offset, Vector2.one - pivot);
            }
        }
    }
}
