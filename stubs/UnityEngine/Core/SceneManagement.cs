// Stand-in for Unity's UnityEngine.SceneManagement (engine not available here): scenes are built by host callbacks.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    internal sealed class SceneData
    {
        public int handle;
        public string name, path;
        public bool isLoaded, building, unloading;
        public Action build;
        public readonly List<GameObject> roots = new List<GameObject>();
    }

    public struct Scene
    {
        readonly int h;
        internal Scene(SceneData d) { h = d == null ? 0 : d.handle; }
        internal SceneData Data { get { return SceneManager.Lookup(h); } }

        public string name { get { return Data?.name; } }
        public string path { get { return Data?.path; } }
        public bool isLoaded { get { var d = Data; return d != null && d.isLoaded; } }
        public GameObject[] GetRootGameObjects() { var d = Data; return d == null ? new GameObject[0] : d.roots.Where(g => !g.isDestroyed).ToArray(); }

        public static bool operator ==(Scene a, Scene b) { return a.h == b.h; }
        public static bool operator !=(Scene a, Scene b) { return a.h != b.h; }
        public override bool Equals(object o) { return o is Scene s && s.h == h; }
        public override int GetHashCode() { return h; }
    }

    public class SceneManager
    {
        sealed class Registered { public string name, path; public Action build; }
        sealed class PendingOp { public AsyncOperation op; public SceneData scene; public LoadSceneMode mode; public bool unload; }

        static readonly List<Registered> registry = new List<Registered>();
        static readonly List<SceneData> loaded = new List<SceneData>();
        static readonly Dictionary<int, SceneData> byHandle = new Dictionary<int, SceneData>();
        static readonly List<PendingOp> pending = new List<PendingOp>();
        static SceneData active;
        internal static SceneData building;
        static int nextHandle = 1;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;

        internal static void Register(string name, string path, Action build)
        {
            registry.RemoveAll(r => r.name == name && r.path == path);
            registry.Add(new Registered { name = name, path = path ?? name, build = build });
        }

        internal static void Reset()
        {
            registry.Clear(); loaded.Clear(); byHandle.Clear(); pending.Clear();
            active = null; building = null; nextHandle = 1;
            sceneLoaded = null; sceneUnloaded = null;
        }

        internal static SceneData Lookup(int h) { return h != 0 && byHandle.TryGetValue(h, out var d) ? d : null; }

        static SceneData NewScene(string name, string path, Action build)
        {
            var d = new SceneData { handle = nextHandle++, name = name, path = path, build = build };
            loaded.Add(d);
            byHandle[d.handle] = d;
            return d;
        }

        internal static SceneData ActiveOrDefault()
        {
            if (active != null) return active;
            var d = loaded.FirstOrDefault(s => s.isLoaded);
            if (d == null) { d = NewScene("Untitled", "", null); d.isLoaded = true; }
            active = d;
            return d;
        }

        static bool Matches(string key, string name, string path)
        {
            return key == name || key == path || (path != null && (key + ".unity" == path || "Assets/" + key + ".unity" == path));
        }

        static Registered FindRegistered(string key) { return registry.FirstOrDefault(r => Matches(key, r.name, r.path)); }

        public static int sceneCount { get { return loaded.Count; } }
        public static Scene GetActiveScene() { return new Scene(active); }
        public static bool SetActiveScene(Scene scene)
        {
            var d = scene.Data;
            if (d == null || !d.isLoaded) return false;
            active = d;
            return true;
        }
        public static Scene GetSceneAt(int index) { return new Scene(loaded[index]); }
        public static Scene GetSceneByName(string name) { return new Scene(loaded.FirstOrDefault(s => Matches(name, s.name, s.path))); }

        public static void MoveGameObjectToScene(GameObject go, Scene scene)
        {
            var d = scene.Data;
            if (Object.IsNull(go) || d == null || go.transformRef.parentRef != null) return;
            go.ownScene?.roots.Remove(go);
            go.ownScene = d;
            d.roots.Add(go);
            Engine.Refresh(go);
        }

        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
        /// <summary>
        /// SceneManager here can load scenes only by name or path. Unity also has LoadScene and
        /// LoadSceneAsync overloads that take a build index, and a LoadSceneAsync that takes only a
        /// name.
        /// </summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode) { Enqueue(FindRegistered(sceneName), sceneName, mode); }
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) { return Enqueue(FindRegistered(sceneName), sceneName, mode); }

        static AsyncOperation Enqueue(Registered r, string key, LoadSceneMode mode)
        {
            if (r == null)
            {
                Debug.LogError("Scene '" + key + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                return null;
            }
            var op = new PendingOp { op = new AsyncOperation(), scene = NewScene(r.name, r.path, r.build), mode = mode };
            pending.Add(op);
            return op.op;
        }

        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            var d = scene.Data;
            if (d == null || !d.isLoaded || d.unloading || loaded.Count(s => s.isLoaded && !s.unloading) <= 1) return null;
            d.unloading = true;
            var op = new PendingOp { op = new AsyncOperation(), scene = d, unload = true };
            pending.Add(op);
            return op.op;
        }

        internal static void ProcessPending()
        {
            int count = pending.Count;
            for (int i = 0; i < count && pending.Count > 0; i++)
            {
                var p = pending[0];
                pending.RemoveAt(0);
                if (p.unload) { UnloadNow(p.scene); p.op.isDone = true; }
                else Load(p);
            }
        }

        static void Load(PendingOp p)
        {
            var d = p.scene;
            if (p.mode == LoadSceneMode.Single)
                foreach (var other in loaded.ToArray()) if (other != d && other.isLoaded) UnloadNow(other);
            d.building = true;
            var prev = building;
            building = d;
            try { d.build?.Invoke(); }
            catch (Exception e) { Debug.LogException(e); }
            finally { building = prev; d.building = false; }
            d.isLoaded = true;
            if (p.mode == LoadSceneMode.Single || active == null || !active.isLoaded) active = d;
            foreach (var go in Engine.objects.ToArray())
                if (!go.isDestroyed && go.SceneDataOf() == d) Engine.RefreshSelf(go);
            try { sceneLoaded?.Invoke(new Scene(d), p.mode); } catch (Exception e) { Debug.LogException(e); }
            p.op.isDone = true;
        }

        static void UnloadNow(SceneData d)
        {
            foreach (var go in d.roots.ToArray()) Engine.DestroyGameObject(go);
            d.isLoaded = false;
            loaded.Remove(d);
            if (active == d) active = loaded.FirstOrDefault(s => s.isLoaded);
            try { sceneUnloaded?.Invoke(new Scene(d)); } catch (Exception e) { Debug.LogException(e); }
            byHandle.Remove(d.handle);
        }
    }
}
