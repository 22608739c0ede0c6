// Stand-in for the Unity engine (not available here): Object, the base of everything the engine owns.
using System;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }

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

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null) return;
            if (go.transform.parent != null) Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
            else go.dontDestroyOnLoad = true;
        }

        public static T Instantiate<T>(T original) where T : Object { return Instantiate(original, null); }

        // A prefab is re-made by its builder, so what the builder wires is wired on every copy.
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null || source.builder == null)
                throw new NotSupportedException("Instantiate: only prefabs made with Player.Prefab can be copied here: " + original.name);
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
            if (original is Component) return (T)(Object)copy.GetComponent(original.GetType());
            return (T)(Object)copy;
        }

        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }

        public static Object FindObjectOfType(Type type)
        {
            foreach (GameObject go in World.AllInHierarchyOrder())
            {
                if (!go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) return go;
                foreach (Component c in go.components)
                    if (!c.destroyed && type.IsInstanceOfType(c)) return c;
            }
            return null;
        }
    }
}
