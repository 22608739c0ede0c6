// Stand-in for the Unity engine (not available here): the engine's bookkeeping of objects and their lifecycle messages.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class World
    {
        internal static readonly List<GameObject> roots = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Object> pendingDestroy = new List<Object>();
        internal static List<Component> pendingAwake = new List<Component>();
        internal static int buildDepth, buildingAsset;
        internal static long nextOrder;

        internal static void Add(GameObject go)
        {
            if (!go.isAsset) roots.Add(go);
        }

        // Every scene object, depth first in hierarchy order.
        internal static List<GameObject> AllInHierarchyOrder()
        {
            var list = new List<GameObject>();
            foreach (GameObject root in roots.ToArray()) Collect(root, list, false);
            return list;
        }

        internal static void Collect(GameObject go, List<GameObject> list, bool activeOnly)
        {
            if (go.destroyed || (activeOnly && !go.activeSelfValue)) return;
            list.Add(go);
            foreach (Transform child in go.transform.children.ToArray()) Collect(child.gameObject, list, activeOnly);
        }

        // ---- messages found by reflection (private ones too), exceptions logged ----
        static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();

        /// <summary>
        /// Matching is by name and exact parameter count only, and a miss is cached too, so a
        /// method declared without the parameter is never found when an argument is sent, unlike
        /// Unity's SendMessage, whose receiver may take no parameter and still be called.
        /// </summary>
        static MethodInfo Method(Type type, string name, int argc)
        {
            MethodInfo m;
            if (methods.TryGetValue((type, name, argc), out m)) return m;
            for (Type t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (MethodInfo candidate in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (candidate.Name == name && candidate.GetParameters().Length == argc && !candidate.IsGenericMethodDefinition) { m = candidate; break; }
            methods[(type, name, argc)] = m;
            return m;
        }

        internal static bool Has(Component c, string name, int argc) { return c is MonoBehaviour && Method(c.GetType(), name, argc) != null; }

        internal static object Send(Component c, string name, params object[] args)
        {
            if (!(c is MonoBehaviour)) return null;
            MethodInfo m = Method(c.GetType(), name, args.Length);
            if (m == null) return null;
            try { return m.Invoke(c, args.Length == 0 ? null : args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            catch (Exception e) { Debug.LogException(e); }
            return null;
        }

        // ---- building: scene and prefab builders defer Awake/OnEnable until the outermost one returns ----
        internal static void BeginBuild() { buildDepth++; }

        internal static void EndBuild()
        {
            if (--buildDepth > 0) return;
            List<Component> built = pendingAwake;
            pendingAwake = new List<Component>();
            var set = new HashSet<GameObject>();
            foreach (Component c in built) { c.pending = false; set.Add(c.gameObject); }
            var tops = new List<GameObject>();
            foreach (GameObject go in set)
                if (go.transform.parentValue == null || !set.Contains(go.transform.parentValue.gameObject)) tops.Add(go);
            tops.Sort((a, b) => a.order.CompareTo(b.order));
            var builtSet = new HashSet<Component>(built);
            foreach (GameObject top in tops)
            {
                var nodes = new List<GameObject>();
                Collect(top, nodes, false);
                foreach (GameObject go in nodes)
                    foreach (Component c in go.components.ToArray())
                        if (builtSet.Contains(c) && !c.destroyed && !c.awakened && go.activeInHierarchy) Awaken(c);
            }
        }

        internal static void ComponentAdded(Component c)
        {
            if (c.gameObject.isAsset) return;
            if (c is MonoBehaviour mb) behaviours.Add(mb);
            if (buildDepth > 0) { c.pending = true; pendingAwake.Add(c); }
            else if (c.gameObject.activeInHierarchy) Awaken(c);
        }

        static void Awaken(Component c)
        {
            c.awakened = true;
            Send(c, "Awake");
            if (c is Behaviour b && b.enabledValue && !c.destroyed && c.gameObject.activeInHierarchy) Enable(b);
        }

        static void Enable(Behaviour b)
        {
            b.live = true;
            Send(b, "OnEnable");
        }

        static void Disable(Behaviour b)
        {
            b.live = false;
            Send(b, "OnDisable");
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (!b.awakened || b.destroyed) return;
            if (b.enabledValue && !b.live && b.gameObject.activeInHierarchy) Enable(b);
            else if (!b.enabledValue && b.live) Disable(b);
        }

        // The object became active or inactive in the hierarchy: OnEnable/OnDisable over its subtree; deactivation stops coroutines.
        internal static void ActiveChanged(GameObject go, bool active)
        {
            if (go.isAsset) return;
            var nodes = new List<GameObject>();
            Collect(go, nodes, active);
            foreach (GameObject node in nodes)
                foreach (Component c in node.components.ToArray())
                {
                    if (c.destroyed || c.pending) continue;
                    if (active)
                    {
                        if (!node.activeInHierarchy) break;
                        if (!c.awakened) Awaken(c);
                        else if (c is Behaviour b && b.enabledValue && !b.live) Enable(b);
                    }
                    else
                    {
                        if (c is Behaviour b && b.live) Disable(b);
                        if (c is MonoBehaviour mb) Coroutines.StopAll(mb);
                    }
                }
        }

        // ---- destruction (end of frame) ----
        internal static void ProcessDestroys()
        {
            while (pendingDestroy.Count > 0)
            {
                Object[] list = pendingDestroy.ToArray();
                pendingDestroy.Clear();
                foreach (Object o in list) DestroyNow(o);
            }
        }

        internal static void DestroyNow(Object o)
        {
            if (o.destroyed) return;
            if (o is GameObject go) { DestroyGameObject(go); return; }
            if (o is Transform) { Debug.LogError("Destroying the transform component is not allowed."); return; }
            if (o is Component c)
            {
                if (c is Behaviour b && b.live) Disable(b);
                if (c.awakened) Send(c, "OnDestroy");
                Forget(c);
                c.gameObject.components.Remove(c);
                return;
            }
            o.destroyed = true;
        }

        static void DestroyGameObject(GameObject go)
        {
            var nodes = new List<GameObject>();
            Collect(go, nodes, false);
            foreach (GameObject node in nodes)
                foreach (Component c in node.components.ToArray())
                    if (c is Behaviour b && b.live && !c.destroyed) Disable(b);
            foreach (GameObject node in nodes)
                foreach (Component c in node.components.ToArray())
                    if (c.awakened && !c.destroyed) Send(c, "OnDestroy");
            if (go.transform.parentValue != null) go.transform.parentValue.children.Remove(go.transform);
            else roots.Remove(go);
            foreach (GameObject node in nodes)
            {
                foreach (Component c in node.components) Forget(c);
                node.destroyed = true;
            }
        }

        static void Forget(Component c)
        {
            c.destroyed = true;
            if (c is MonoBehaviour mb)
            {
                behaviours.Remove(mb);
                Coroutines.StopAll(mb);
                Coroutines.CancelInvoke(mb);
            }
        }

        // ---- the frame's passes ----
        internal static void StartPass()
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (mb.started || mb.destroyed || !mb.awakened || !mb.isActiveAndEnabled) continue;
                mb.started = true;
                if (Send(mb, "Start") is IEnumerator routine) mb.StartCoroutine(routine);
            }
        }

        internal static void UpdatePass()
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
                if (mb.started && !mb.destroyed && mb.isActiveAndEnabled) Send(mb, "Update");
        }

        internal static void SendToAll(string message, params object[] args)
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
                if (!mb.destroyed && mb.awakened && mb.gameObject.activeInHierarchy && Has(mb, message, args.Length)) Send(mb, message, args);
        }

        internal static void DestroyAll(bool keepDontDestroyOnLoad)
        {
            foreach (GameObject root in roots.ToArray())
                if (!keepDontDestroyOnLoad || !root.dontDestroyOnLoad) DestroyNow(root);
        }

        internal static void Clear()
        {
            roots.Clear();
            behaviours.Clear();
            pendingDestroy.Clear();
            pendingAwake = new List<Component>();
            buildDepth = buildingAsset = 0;
            Coroutines.Clear();
        }
    }
}
