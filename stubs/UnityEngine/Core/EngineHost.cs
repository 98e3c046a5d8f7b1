// Stand-in for Unity's player loop (engine not available here): EngineHost is the host's door, Engine runs the frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineHost
    {
        public static event Action FrameStarting;
        public static event Action Resetting;
        public static bool QuitRequested;

        public static void RegisterScene(string name, string path, Action build) { SceneManager.Register(name, path, build); }

        public static GameObject CreatePrefab(string name) { return new GameObject(name, (SceneData)null); }

        public static void Step(float deltaTime)
        {
            Time.BeginFrame(Math.Max(0f, deltaTime));
            Input.BeginFrame();
            try { FrameStarting?.Invoke(); } catch (Exception e) { Debug.LogException(e); }
            Engine.RunFrame();
            SceneManager.ProcessPending();
        }

        public static void Reset()
        {
            Engine.Reset();
            SceneManager.Reset();
            Time.Reset();
            Input.Reset();
            PlayerPrefs.Reset();
            Cursor.visible = true;
            QuitRequested = false;
            Resetting?.Invoke();
        }
    }

    internal sealed class Messages
    {
        public MethodInfo Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnDisable, OnDestroy;
    }

    internal static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Behaviour> behaviours = new List<Behaviour>();
        internal static readonly List<ScriptableObject> scriptables = new List<ScriptableObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<KeyValuePair<Object, double>> pendingDestroy = new List<KeyValuePair<Object, double>>();
        static readonly Dictionary<Type, Messages> messageCache = new Dictionary<Type, Messages>();
        internal static int suspend;

        internal static void Reset()
        {
            // As when play mode ends: every object of the run counts as destroyed from now on.
            foreach (var go in objects)
            {
                // No OnDisable or OnDestroy runs here, whereas Unity sends both to live objects
                // when play mode ends.
                go.isDestroyed = true;
                foreach (var c in go.components) c.isDestroyed = true;
            }
            foreach (var so in scriptables) so.isDestroyed = true;
            objects.Clear(); behaviours.Clear(); scriptables.Clear(); coroutines.Clear(); pendingDestroy.Clear();
            suspend = 0;
            fixedTime = 0;
        }

        internal static SceneData TargetScene() { return SceneManager.building ?? SceneManager.ActiveOrDefault(); }

        internal static Messages M(Type type)
        {
            if (messageCache.TryGetValue(type, out var m)) return m;
            m = new Messages
            {
                Awake = Find(type, "Awake"), OnEnable = Find(type, "OnEnable"), Start = Find(type, "Start"),
                FixedUpdate = Find(type, "FixedUpdate"), Update = Find(type, "Update"), LateUpdate = Find(type, "LateUpdate"),
                OnDisable = Find(type, "OnDisable"), OnDestroy = Find(type, "OnDestroy"),
            };
            return messageCache[type] = m;
        }

        static MethodInfo Find(Type t, string name)
        {
            for (; t != null && t != typeof(Object); t = t.BaseType)
            {
                var m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m != null) return m;
            }
            return null;
        }

        internal static void Call(Object target, MethodInfo method)
        {
            if (method == null) return;
            try
            {
                var r = method.Invoke(target, null);
                // Any message returning an IEnumerator, Awake and Update included, becomes a
                // coroutine here; Unity does this for Start but not for Awake or the update
                // messages.
                if (r is IEnumerator e && target is MonoBehaviour mb) mb.StartCoroutine(e);
            }
            catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException ?? ex); }
        }

        internal static bool CanWake(GameObject go)
        {
            if (suspend > 0 || go.isDestroyed || go.destroying || !go.activeInHierarchy) return false;
            var sd = go.SceneDataOf();
            return sd != null && !sd.building;
        }

        internal static void Refresh(GameObject go)
        {
            if (go.isDestroyed || suspend > 0) return;
            RefreshSelf(go);
            foreach (var ch in go.transformRef.children.ToArray())
                if (ch.parentRef == go.transformRef) Refresh(ch.gameObjectRef);
        }

        internal static void RefreshSelf(GameObject go)
        {
            foreach (var c in go.components.ToArray()) if (c is Behaviour b) RefreshBehaviour(b);
        }

        internal static void RefreshBehaviour(Behaviour b)
        {
            if (b.isDestroyed || b.gameObjectRef == null) return;
            var go = b.gameObjectRef;
            if (CanWake(go))
            {
                var m = M(b.GetType());
                if (!b.awoken)
                {
                    b.awoken = true;
                    Call(b, m.Awake);
                    if (b.isDestroyed || !CanWake(go)) return;
                }
                if (b.enabledFlag && !b.onEnabled) { b.onEnabled = true; Call(b, m.OnEnable); }
                else if (!b.enabledFlag && b.onEnabled) { b.onEnabled = false; Call(b, m.OnDisable); }
            }
            else
            {
                if (b.onEnabled) { b.onEnabled = false; Call(b, M(b.GetType()).OnDisable); }
                if (b is MonoBehaviour mb && (go.isDestroyed || !go.activeInHierarchy)) StopCoroutines(mb);
            }
        }

        internal static void WakeScriptable(ScriptableObject so)
        {
            scriptables.Add(so);
            var m = M(so.GetType());
            Call(so, m.Awake);
            if (!so.isDestroyed) Call(so, m.OnEnable);
        }

        // ---- destroy ----
        internal static void ScheduleDestroy(Object obj, float t) { pendingDestroy.Add(new KeyValuePair<Object, double>(obj, Time.timeD + t)); }

        internal static void DestroyNow(Object obj)
        {
            if (Object.IsNull(obj)) return;
            switch (obj)
            {
                case GameObject go: DestroyGameObject(go); break;
                case Transform _: Debug.LogError("Can't destroy Transform component of '" + obj.name + "'. If you want to destroy the game object, please call 'Destroy' on the game object instead."); break;
                case Component c:
                    if (c is Behaviour b) DisableAndDestroy(b);
                    c.gameObjectRef?.components.Remove(c);
                    c.isDestroyed = true;
                    break;
                case ScriptableObject so:
                    var m = M(so.GetType());
                    Call(so, m.OnDisable);
                    Call(so, m.OnDestroy);
                    so.isDestroyed = true;
                    scriptables.Remove(so);
                    break;
                default: obj.isDestroyed = true; break;
            }
        }

        static void DisableAndDestroy(Behaviour b)
        {
            if (b.onEnabled) { b.onEnabled = false; Call(b, M(b.GetType()).OnDisable); }
            var mb = b as MonoBehaviour;
            if (mb != null) StopCoroutines(mb);
            if (b.awoken && !b.isDestroyed) Call(b, M(b.GetType()).OnDestroy);
            // OnDestroy may have started coroutines of its own.
            if (mb != null) StopCoroutines(mb);
        }

        internal static void DestroyGameObject(GameObject go)
        {
            if (go.isDestroyed || go.destroying) return;
            MarkDestroying(go);
            DisableTree(go);
            DestroyTree(go);
            var t = go.transformRef;
            if (t.parentRef != null) t.parentRef.children.Remove(t);
            else go.ownScene?.roots.Remove(go);
        }

        // Cleared (on = false) for a subtree taken out of a tree being destroyed, e.g. in its OnDestroy: it survives.
        internal static void MarkDestroying(GameObject go, bool on = true)
        {
            go.destroying = on;
            foreach (var ch in go.transformRef.children.ToArray()) MarkDestroying(ch.gameObjectRef, on);
        }

        static void DisableTree(GameObject go)
        {
            foreach (var c in go.components.ToArray())
                if (c is Behaviour b && b.onEnabled && !b.isDestroyed) { b.onEnabled = false; Call(b, M(b.GetType()).OnDisable); }
            foreach (var ch in go.transformRef.children.ToArray()) DisableTree(ch.gameObjectRef);
        }

        static void DestroyTree(GameObject go)
        {
            foreach (var c in go.components.ToArray())
                if (c is Behaviour b && !b.isDestroyed) DisableAndDestroy(b);
            foreach (var ch in go.transformRef.children.ToArray()) DestroyTree(ch.gameObjectRef);
            foreach (var c in go.components) c.isDestroyed = true;
            go.isDestroyed = true;
        }

        static void ProcessDestroys()
        {
            for (int guard = 0; guard < 100 && pendingDestroy.Count > 0; guard++)
            {
                var due = pendingDestroy.Where(p => p.Value <= Time.timeD).ToList();
                if (due.Count == 0) break;
                pendingDestroy.RemoveAll(p => p.Value <= Time.timeD);
                foreach (var p in due) DestroyNow(p.Key);
            }
        }

        // ---- coroutines ----
        internal static void StopCoroutines(MonoBehaviour mb)
        {
            foreach (var co in coroutines) if (co.owner == mb && !co.done) co.Stop();
        }

        internal static void Advance(Coroutine co)
        {
            while (!co.done && co.stack.Count > 0)
            {
                var top = co.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); co.Stop(); return; }
                if (co.done) return;
                if (!more)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0) co.Stop();
                    continue;
                }
                var y = top.Current;
                if (y is IEnumerator ie && !(y is CustomYieldInstruction)) { co.stack.Push(ie); continue; }
                co.wait = y;
                co.waitFrame = Time.frameCount;
                if (y is WaitForSeconds w) co.waitUntil = Time.timeD + w.seconds;
                return;
            }
        }

        static bool Ready(Coroutine co, bool endOfFrame)
        {
            var y = co.wait;
            if (y is WaitForEndOfFrame) return endOfFrame;
            if (endOfFrame || co.waitFrame >= Time.frameCount) return false;
            switch (y)
            {
                case WaitForSeconds _: return Time.timeD >= co.waitUntil - 1e-6;
                case CustomYieldInstruction c:
                    try { return !c.keepWaiting; }
                    catch (Exception e) { Debug.LogException(e); co.Stop(); return false; }
                case AsyncOperation op: return op.isDone;
                case Coroutine other: return other.done;
                default: return true;
            }
        }

        static void RunCoroutines(bool endOfFrame)
        {
            foreach (var co in coroutines.ToArray())
            {
                if (co.done) continue;
                var o = co.owner;
                if (o.isDestroyed || o.gameObjectRef == null || !o.gameObjectRef.activeInHierarchy) continue;
                if (Ready(co, endOfFrame)) Advance(co);
            }
        }

        // ---- frame ----
        static bool Running(Behaviour b) { return !b.isDestroyed && b.onEnabled && b.gameObjectRef != null && !b.gameObjectRef.destroying; }

        // Game time not yet covered by fixed steps: FixedUpdate runs once per fixedDeltaTime of it.
        static double fixedTime;

        internal static void RunFrame()
        {
            var snapshot = behaviours.ToArray();
            foreach (var b in snapshot)
                if (!b.started && Running(b)) { b.started = true; Call(b, M(b.GetType()).Start); }
            for (fixedTime += Time.deltaTime; Time.fixedDeltaTime > 0 && fixedTime >= Time.fixedDeltaTime; fixedTime -= Time.fixedDeltaTime)
                foreach (var b in snapshot)
                    if (b.started && Running(b)) Call(b, M(b.GetType()).FixedUpdate);
            foreach (var b in snapshot)
                if (b.started && Running(b)) Call(b, M(b.GetType()).Update);
            RunCoroutines(false);
            foreach (var b in snapshot)
                if (b.started && Running(b)) Call(b, M(b.GetType()).LateUpdate);
            RunCoroutines(true);
            ProcessDestroys();
            objects.RemoveAll(g => g.isDestroyed);
            behaviours.RemoveAll(b => b.isDestroyed);
            coroutines.RemoveAll(c => c.done);
        }
    }
}
