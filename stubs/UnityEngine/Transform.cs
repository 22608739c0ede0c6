// Stand-in for the Unity engine (not available here): Transform and RectTransform (every GameObject has a RectTransform).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform parentValue;
        internal readonly List<Transform> children = new List<Transform>();

        internal Transform() { }

        public Transform parent { get { return parentValue; } set { SetParent(value); } }
        public int childCount { get { return children.Count; } }
        public Transform GetChild(int index) { return children[index]; }
        public IEnumerator GetEnumerator() { return new List<Transform>(children).GetEnumerator(); }

        public Transform root
        {
            get
            {
                Transform t = this;
                while (t.parentValue != null) t = t.parentValue;
                return t;
            }
        }

        public void SetParent(Transform parent) { SetParent(parent, true); }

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

        List<Transform> Siblings { get { return parentValue != null ? parentValue.children : null; } }

        public void SetAsFirstSibling()
        {
            if (Siblings == null) return;
            Siblings.Remove(this);
            Siblings.Insert(0, this);
        }

        public void SetAsLastSibling()
        {
            if (Siblings == null) return;
            Siblings.Remove(this);
            Siblings.Add(this);
        }

        public int GetSiblingIndex() { return Siblings == null ? 0 : Siblings.IndexOf(this); }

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

        public Vector2 offsetMax
        {
            get { return anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot); }
            set
            {
                Vector2 offset = value - offsetMax;
                sizeDelta += offset;
                anchoredPosition += Vector2.Scale(offset, pivot);
            }
        }
    }
}
