// Stand-in for the Unity engine (not available here): coroutines, yield instructions and Invoke timers.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    // Waited on until isDone (UnityWebRequestAsyncOperation derives from it).
    public class AsyncOperation : YieldInstruction
    {
        /// <summary>
        /// Always true in this stub; in Unity, isDone stays false until the operation has finished.
        /// </summary>
        public virtual bool isDone => true;
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object waitFor;
        internal float resumeAt;
        internal int frame;
        internal bool done;
    }

    internal static class Coroutines
    {
        static readonly List<Coroutine> running = new List<Coroutine>();
        class Timer { public MonoBehaviour owner; public string method; public float at; }
        static readonly List<Timer> timers = new List<Timer>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { owner = owner, routine = routine };
            co.stack.Push(routine);
            running.Add(co);
            Advance(co);
            return co;
        }

        // Runs the coroutine to its next yield; nested IEnumerators run at once, as StartCoroutine would.
        static void Advance(Coroutine co)
        {
            co.frame = Time.frameCount;
            while (!co.done)
            {
                IEnumerator top = co.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Finish(co);
                    return;
                }
                if (co.done) return;   // stopped from inside
                if (!more)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0) { Finish(co); return; }
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator nested) { co.stack.Push(nested); continue; }
                co.waitFor = current;
                if (current is WaitForSeconds wait) co.resumeAt = Time.time + wait.seconds;
                return;
            }
        }

        static void Finish(Coroutine co)
        {
            co.done = true;
            running.Remove(co);
        }

        static bool Ready(Coroutine co)
        {
            if (co.frame == Time.frameCount) return false;
            object w = co.waitFor;
            if (w is WaitForSeconds) return Time.time >= co.resumeAt;
            if (w is AsyncOperation op)
            {
                try { return op.isDone; }
                catch (Exception e) { Debug.LogException(e); return true; }
            }
            return true;
        }

        internal static void Resume()
        {
            foreach (Coroutine co in running.ToArray())
            {
                if (co.done) continue;
                // Only destruction ends a coroutine here; Unity also stops a behaviour's
                // coroutines when its GameObject is deactivated.
                if (co.owner.destroyed) { Finish(co); continue; }
                if (Ready(co)) Advance(co);
            }
        }

        internal static void Stop(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (Coroutine co in running.ToArray())
                if (co.owner == (object)owner && co.routine == routine) Finish(co);
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (Coroutine co in running.ToArray())
                if (co.owner == (object)owner) Finish(co);
        }

        internal static void Invoke(MonoBehaviour owner, string method, float delay)
        {
            timers.Add(new Timer { owner = owner, method = method, at = Time.time + delay });
        }

        internal static void CancelInvoke(MonoBehaviour owner)
        {
            timers.RemoveAll(t => t.owner == (object)owner);
        }

        internal static void RunTimers()
        {
            foreach (Timer t in timers.ToArray())
            {
                if (Time.time < t.at || !timers.Contains(t)) continue;
                timers.Remove(t);
                if (!t.owner.destroyed) World.Send(t.owner, t.method);
            }
        }

        internal static void Clear()
        {
            running.Clear();
            timers.Clear();
        }
    }
}
