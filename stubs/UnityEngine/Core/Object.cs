// Stand-in for Unity's UnityEngine.Object (engine not available here): identity, destroyed-is-null, Instantiate, Destroy, Find.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

namespace UnityEngine
{
    public class Object
    {
        static int nextId;
        internal int instanceId = ++nextId;
        internal bool isDestroyed;
        string objectName = "";

        public string name
        {
            get { return this is Component c ? (c.gameObjectRef != null ? c.gameObjectRef.name : "") : objectName; }
            set { if (this is Component c) { if (c.gameObjectRef != null) c.gameObjectRef.name = value; } else objectName = value ?? ""; }
        }

        public int GetInstanceID() { return instanceId; }
        public override string ToString() { return IsNull(this) ? "null" : name + " (" + GetType().FullName + ")"; }
        public override bool Equals(object other) { return other is Object o ? this == o : other == null && isDestroyed; }
        public override int GetHashCode() { return instanceId; }

        internal static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.isDestroyed; }
        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return !IsNull(o); }

        public static void Destroy(Object obj) { Destroy(obj, 0f); }
        public static void Destroy(Object obj, float t) { if (!IsNull(obj)) Engine.ScheduleDestroy(obj, t); }
        public static void DestroyImmediate(Object obj) { if (!IsNull(obj)) Engine.DestroyNow(obj); }

        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
        public static Object FindObjectOfType(Type type) { return FindObjectsOfType(type).FirstOrDefault(); }
        public static T[] FindObjectsOfType<T>() where T : Object { return FindObjectsOfType(typeof(T)).Cast<T>().ToArray(); }
        public static Object[] FindObjectsOfType(Type type)
        {
            var result = new List<Object>();
            if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                foreach (var so in Engine.scriptables) if (!so.isDestroyed && type.IsInstanceOfType(so)) result.Add(so);
                return result.ToArray();
            }
            foreach (var go in Engine.objects.ToArray())
            {
                if (go.isDestroyed || go.SceneDataOf() == null || !go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) result.Add(go);
                foreach (var c in go.components) if (!c.isDestroyed && type.IsInstanceOfType(c)) result.Add(c);
            }
            return result.ToArray();
        }

        public static T Instantiate<T>(T original) where T : Object { return (T)Cloner.Instantiate(original, null, true, null, null); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Cloner.Instantiate(original, parent, false, null, null); }
        public static T Instantiate<T>(T original, Transform parent, bool instantiateInWorldSpace) where T : Object { return (T)Cloner.Instantiate(original, parent, instantiateInWorldSpace, null, null); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Cloner.Instantiate(original, null, true, position, rotation); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object { return (T)Cloner.Instantiate(original, parent, true, position, rotation); }

        internal Object ShallowCopy() { var o = (Object)MemberwiseClone(); o.instanceId = ++nextId; o.isDestroyed = false; return o; }
    }

    internal sealed class RefEq : IEqualityComparer<object>
    {
        public static readonly RefEq Instance = new RefEq();
        public new bool Equals(object a, object b) { return ReferenceEquals(a, b); }
        public int GetHashCode(object o) { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(o); }
    }

    // Copies objects as Unity's Instantiate does: serialized fields, deep for plain data, Object refs remapped inside the clone.
    internal static class Cloner
    {
        static readonly Assembly engineAssembly = typeof(Object).Assembly;
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        internal static Object Instantiate(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            if (Object.IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is GameObject go) return CloneTree(go, parent, worldSpace, position, rotation, new Dictionary<object, object>(RefEq.Instance));
            if (original is Component comp)
            {
                var map = new Dictionary<object, object>(RefEq.Instance);
                CloneTree(comp.gameObject, parent, worldSpace, position, rotation, map);
                return (Object)map[comp];
            }
            var m = new Dictionary<object, object>(RefEq.Instance);
            Object copy;
            if (original is ScriptableObject)
            {
                copy = (Object)Create(original.GetType());
                m[original] = copy;
                CopyFields(original, copy, m, 0);
            }
            else
            {
                copy = original.ShallowCopy();
                m[original] = copy;
                CopyFields(original, copy, m, 0);
            }
            copy.name = original.name + "(Clone)";
            if (copy is ScriptableObject so) Engine.WakeScriptable(so);
            return copy;
        }

        static GameObject CloneTree(GameObject src, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation, Dictionary<object, object> map)
        {
            GameObject root;
            Engine.suspend++;
            try
            {
                root = CloneObject(src, null, map);
                root.name = src.name + "(Clone)";
                var rt = root.transformRef;
                if (Object.IsNull(parent) || worldSpace)
                {
                    rt.localPosition = src.transform.position;
                    rt.localRotation = src.transform.rotation;
                }
                if (!Object.IsNull(parent)) rt.SetParent(parent, worldSpace);
                if (position.HasValue) rt.position = position.Value;
                if (rotation.HasValue) rt.rotation = rotation.Value;
                foreach (var pair in map.ToArray())
                    if (pair.Key is Component c && !(c is Transform)) CopyFields(c, pair.Value, map, 0);
            }
            finally { Engine.suspend--; }
            Engine.Refresh(root);
            return root;
        }

        static GameObject CloneObject(GameObject src, GameObject parentClone, Dictionary<object, object> map)
        {
            var go = new GameObject(src.name);
            go.activeSelfFlag = src.activeSelfFlag;
            go.layer = src.layer;
            go.tag = src.tag;
            if (src.transformRef is RectTransform) go.ReplaceTransformWithRect();
            go.transformRef.CopyLocalFrom(src.transformRef);
            if (parentClone != null) go.transformRef.SetParent(parentClone.transformRef, false);
            map[src] = go;
            map[src.transformRef] = go.transformRef;
            foreach (var c in src.components.ToArray())
            {
                if (c is Transform || c.isDestroyed) continue;
                var nc = (Component)Create(c.GetType());
                if (c is Behaviour b) ((Behaviour)nc).enabledFlag = b.enabledFlag;
                go.Attach(nc);
                map[c] = nc;
            }
            foreach (var child in src.transformRef.children.ToArray()) CloneObject(child.gameObject, go, map);
            return go;
        }

        internal static object Create(Type t)
        {
            if (t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                return Activator.CreateInstance(t, true);
            return FormatterServices.GetUninitializedObject(t);
        }

        static bool IsCoreBase(Type t)
        {
            return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)
                || t == typeof(ScriptableObject) || t == typeof(Transform) || t == typeof(RectTransform);
        }

        static FieldInfo[] Fields(Type type)
        {
            lock (fieldCache)
            {
                if (fieldCache.TryGetValue(type, out var cached)) return cached;
                var list = new List<FieldInfo>();
                for (var t = type; t != null && t != typeof(object) && !IsCoreBase(t); t = t.BaseType)
                {
                    bool engine = t.Assembly == engineAssembly;
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        // The engine's own parts keep their private state in clones.
                        if (f.IsNotSerialized || !engine && !IsSerializedField(f)) continue;
                        list.Add(f);
                    }
                }
                return fieldCache[type] = list.ToArray();
            }
        }

        // What Unity's serializer writes: public or [SerializeField] fields, neither readonly nor [NonSerialized].
        internal static bool IsSerializedField(FieldInfo f)
        {
            return !f.IsNotSerialized && !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField), true));
        }

        static void CopyFields(object src, object dst, Dictionary<object, object> map, int depth)
        {
            foreach (var f in Fields(src.GetType()))
            {
                bool engine = f.DeclaringType.Assembly == engineAssembly;
                if (TryCopy(f.GetValue(src), f.FieldType, engine, map, depth, out var copy)) f.SetValue(dst, copy);
            }
        }

        static bool TryCopy(object v, Type declared, bool engine, Dictionary<object, object> map, int depth, out object copy)
        {
            copy = v;
            // A null field stays null in the clone. Unity's serializer never keeps null in a field
            // of a plain serializable class; it gives the clone a new default instance instead.
            if (v == null) return engine || !declared.IsInterface;
            if (v is Object o) { if (map.TryGetValue(o, out var m)) copy = m; return true; }
            var t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || v is decimal || t.IsValueType) return true;
            if (v is Delegate) return engine;
            if (!engine && (declared.IsInterface || (declared.IsAbstract && !declared.IsArray))) return false;
            if (depth > 10) { copy = null; return true; }
            if (v is Array arr)
            {
                var na = Array.CreateInstance(t.GetElementType(), arr.Length);
                // An array of arrays is copied element by element here. Unity's serializer does
                // not serialize such a field, so the clone keeps its own initial value.
                for (int i = 0; i < arr.Length; i++) { TryCopy(arr.GetValue(i), t.GetElementType(), true, map, depth + 1, out var e); na.SetValue(e, i); }
                copy = na;
                return true;
            }
            if (v is IList list && IsGenericList(t))
            {
                var nl = (IList)Create(t);
                nl.Clear();
                foreach (var item in list) { TryCopy(item, typeof(object), true, map, depth + 1, out var e); nl.Add(e); }
                copy = nl;
                return true;
            }
            if (v is IDictionary dict)
            {
                if (!engine) return false;
                var nd = (IDictionary)Create(t);
                foreach (DictionaryEntry e in dict) { TryCopy(e.Value, typeof(object), true, map, depth + 1, out var ev); nd[e.Key] = ev; }
                copy = nd;
                return true;
            }
            if (t.IsSerializable || t.Assembly == engineAssembly)
            {
                // The copy takes the value's runtime type, so a derived instance stays derived.
                // For an ordinary serialized field, Unity's serializer writes the declared type of
                // the field and loses the derived part.
                var n = Create(t);
                CopyFields(v, n, map, depth + 1);
                copy = n;
                return true;
            }
            return engine;
        }

        static bool IsGenericList(Type t)
        {
            for (; t != null; t = t.BaseType) if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return true;
            return false;
        }
    }
}
