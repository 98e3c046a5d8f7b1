// Stand-in for Unity's UnityEngine.GameObject (engine not available here).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal Transform transformRef;
        internal bool activeSelfFlag = true;
        internal bool destroying;
        internal SceneData ownScene;

        /// <summary>
        /// Any int is stored here. Unity accepts only layers 0 to 31 and reports an error for any
        /// other value.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// Any string is accepted here. Unity rejects a tag that is not defined in the project's
        /// tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, Engine.TargetScene()) { }
        internal GameObject(string name, SceneData scene)
        {
            this.name = name;
            transformRef = new Transform();
            Attach(transformRef);
            ownScene = scene;
            scene?.roots.Add(this);
            Engine.objects.Add(this);
        }

        public Transform transform { get { return transformRef; } }
        public GameObject gameObject { get { return this; } }
        public Scene scene { get { return new Scene(SceneDataOf()); } }
        public bool activeSelf { get { return activeSelfFlag; } }
        public bool activeInHierarchy
        {
            get { return activeSelfFlag && (transformRef.parentRef == null || transformRef.parentRef.gameObjectRef.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            if (activeSelfFlag == value || isDestroyed) return;
            activeSelfFlag = value;
            Engine.Refresh(this);
        }

        internal SceneData SceneDataOf()
        {
            var t = transformRef;
            while (t.parentRef != null) t = t.parentRef;
            return t.gameObjectRef.ownScene;
        }

        internal void Attach(Component c)
        {
            c.gameObjectRef = this;
            components.Add(c);
            if (c is Behaviour b) Engine.behaviours.Add(b);
        }

        internal void ReplaceTransformWithRect()
        {
            var old = transformRef;
            var rt = new RectTransform();
            rt.gameObjectRef = this;
            rt.CopyLocalFrom(old);
            rt.parentRef = old.parentRef;
            if (old.parentRef != null) old.parentRef.children[old.parentRef.children.IndexOf(old)] = rt;
            rt.children.AddRange(old.children);
            foreach (var ch in rt.children) ch.parentRef = rt;
            old.children.Clear();
            components[components.IndexOf(old)] = rt;
            transformRef = rt;
            old.isDestroyed = true;
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type type)
        {
            if (isDestroyed) return null;
            if (type == typeof(Transform)) return transformRef;
            if (type == typeof(RectTransform))
            {
                if (!(transformRef is RectTransform)) ReplaceTransformWithRect();
                return transformRef;
            }
            if (type.IsAbstract || !typeof(Component).IsAssignableFrom(type))
            {
                Debug.LogError("Cannot add component of type " + type.Name);
                return null;
            }
            if (type.IsDefined(typeof(DisallowMultipleComponent), true) && components.Any(c => c.GetType() == type))
            {
                Debug.LogWarning("Can't add component '" + type.Name + "' to " + name + " because such a component is already added to the game object!");
                return null;
            }
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var rt in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (rt != null && !rt.IsAbstract && !rt.IsInterface && GetComponent(rt) == null) AddComponent(rt);
            var comp = (Component)Cloner.Create(type);
            Attach(comp);
            if (comp is Behaviour b) Engine.RefreshBehaviour(b);
            return comp;
        }

        public T GetComponent<T>()
        {
            foreach (var c in components) if (c is T t) return t;
            return default;
        }
        public Component GetComponent(Type type)
        {
            foreach (var c in components) if (type.IsInstanceOfType(c)) return c;
            return null;
        }
        public T[] GetComponents<T>() { return components.OfType<T>().ToArray(); }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            CollectChildren(this, list, includeInactive, true);
            return list.Count > 0 ? list[0] : default;
        }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            CollectChildren(this, list, includeInactive, false);
            return list.ToArray();
        }

        static bool CollectChildren<T>(GameObject go, List<T> list, bool includeInactive, bool firstOnly)
        {
            if (!includeInactive && !go.activeInHierarchy) return false;
            foreach (var c in go.components)
                if (c is T t) { list.Add(t); if (firstOnly) return true; }
            foreach (var ch in go.transformRef.children.ToArray())
                if (CollectChildren(ch.gameObjectRef, list, includeInactive, firstOnly) && firstOnly) return true;
            return false;
        }

        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            var all = GetComponentsInParent<T>(includeInactive);
            return all.Length > 0 ? all[0] : default;
        }
        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            GetComponentsInParent(includeInactive, list);
            return list.ToArray();
        }
        public void GetComponentsInParent<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            for (var t = transformRef; t != null; t = t.parentRef)
                if (includeInactive || t.gameObjectRef.activeInHierarchy) results.AddRange(t.gameObjectRef.components.OfType<T>());
        }

        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            string first = name.TrimStart('/'), rest = null;
            int slash = first.IndexOf('/');
            if (slash >= 0) { rest = first.Substring(slash + 1); first = first.Substring(0, slash); }
            foreach (var go in Engine.objects.ToArray())
            {
                if (go.isDestroyed || go.name != first || go.SceneDataOf() == null || !go.activeInHierarchy) continue;
                if (rest == null) return go;
                if (go.transformRef.parentRef != null) continue;
                var t = go.transformRef.Find(rest);
                if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
            }
            return null;
        }
    }
}
