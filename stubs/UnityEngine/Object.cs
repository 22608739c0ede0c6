// Stand-in for the Unity engine (not available here): Object, the base of everything the engine owns.
namespace UnityEngine
{
    public enum HideFlags { HideInHierarchy = 1, HideAndDontSave = 61 }

    public class Object
    {
        string m_Name = "";
        internal bool destroyed;

        public virtual string name { get { return m_Name; } set { m_Name = value; } }
        public HideFlags hideFlags;

        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }
        public static implicit operator bool(Object o) { return !IsNull(o); }
        public static bool operator ==(Object a, Object b)
        {
            if (IsNull(a) || IsNull(b)) return IsNull(a) && IsNull(b);
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public override bool Equals(object other) { return other is Object o ? this == o : other == null && IsNull(this); }
        public override int GetHashCode() { return base.GetHashCode(); }

        // Destroyed at the end of the frame, as in Unity.
        public static void Destroy(Object obj)
        {
            if (IsNull(obj)) return;
            World.pendingDestroy.Add(obj);
        }

        // The project hands it root GameObjects only.
        public static void DontDestroyOnLoad(Object target) { ((GameObject)target).dontDestroyOnLoad = true; }

        // A prefab (a GameObject made with Player.Prefab) is re-made by its builder, so what the builder wires is wired on every copy.
        public static T Instantiate<T>(T original, Transform parent = null) where T : Object
        {
            GameObject source = (GameObject)(Object)original;
            GameObject copy;
            World.BeginBuild();
            try
            {
                copy = source.builder();
                copy.builder = source.builder;
                copy.name = source.name + "(Clone)";
                if (parent != null) copy.transform.SetParent(parent, false);
            }
            finally { World.EndBuild(); }
            return (T)(Object)copy;
        }

        // The project looks for components only.
        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (GameObject go in World.AllInHierarchyOrder())
            {
                if (!go.activeInHierarchy) continue;
                foreach (Component c in go.components)
                    if (!c.destroyed && c is T t) return t;
            }
            return null;
        }
    }
}
