// Stand-in for Unity's PlayerPrefs (a JSON file in persistentDataPath) and JsonUtility (fields only, via Newtonsoft.Json).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public class PlayerPrefs
    {
        static Dictionary<string, object> data;
        static string loadedFrom;

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

        static Dictionary<string, object> Data
        {
            get
            {
                var path = FilePath;
                if (data != null && loadedFrom == path) return data;
                data = new Dictionary<string, object>();
                loadedFrom = path;
                try
                {
                    if (File.Exists(path))
                        foreach (var p in JObject.Parse(File.ReadAllText(path)).Properties())
                        {
                            var v = p.Value;
                            if (v.Type == JTokenType.Integer) data[p.Name] = (int)v;
                            else if (v.Type == JTokenType.Float) data[p.Name] = (float)v;
                            else if (v.Type == JTokenType.String) data[p.Name] = (string)v;
                        }
                }
                catch (Exception e) { Debug.LogWarning("PlayerPrefs file could not be read: " + e.Message); }
                return data;
            }
        }

        internal static void Reset() { data = null; loadedFrom = null; }

        public static void SetInt(string key, int value) { Data[key] = value; }
        public static void SetFloat(string key, float value) { Data[key] = value; }
        public static void SetString(string key, string value) { Data[key] = value ?? ""; }
        public static int GetInt(string key, int defaultValue = 0) { return Data.TryGetValue(key, out var v) && v is int i ? i : defaultValue; }
        public static float GetFloat(string key, float defaultValue = 0f) { return Data.TryGetValue(key, out var v) && v is float f ? f : defaultValue; }
        public static string GetString(string key, string defaultValue = "") { return Data.TryGetValue(key, out var v) && v is string s ? s : defaultValue; }
        public static bool HasKey(string key) { return Data.ContainsKey(key); }
        /// <summary>
        /// Unity's PlayerPrefs also has DeleteAll, which this class does not have.
        /// </summary>
        public static void DeleteKey(string key) { Data.Remove(key); }
        /// <summary>
        /// Only this call writes the file. Unity also saves PlayerPrefs to disk on its own when the
        /// application quits, but this stub does not.
        /// </summary>
        public static void Save()
        {
            var o = new JObject();
            foreach (var kv in Data) o[kv.Key] = JToken.FromObject(kv.Value);
            File.WriteAllText(FilePath, o.ToString(Formatting.Indented));
        }
    }

    public static class JsonUtility
    {
        sealed class FieldResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                var chain = new List<Type>();
                for (var t = objectType; t != null && t != typeof(object); t = t.BaseType) chain.Insert(0, t);
                var list = new List<MemberInfo>();
                foreach (var t in chain)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (Cloner.IsSerializedField(f) && Supported(f.FieldType))
                            list.Add(f);
                return list;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var p = base.CreateProperty(member, memberSerialization);
                p.Readable = true;
                p.Writable = true;
                return p;
            }

            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                var c = base.CreateObjectContract(objectType);
                if (!objectType.IsValueType && objectType.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null)
                    c.OverrideCreator = args => FormatterServices.GetUninitializedObject(objectType);
                return c;
            }

            static bool Supported(Type t)
            {
                if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal)) return true;
                // Unity's JsonUtility writes fields that reference UnityEngine.Object as instance
                // IDs. Here such fields are left out of the JSON entirely.
                if (typeof(Object).IsAssignableFrom(t) || typeof(Delegate).IsAssignableFrom(t) || typeof(IDictionary).IsAssignableFrom(t)) return false;
                if (t.IsArray) return Supported(t.GetElementType());
                if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Supported(t.GetGenericArguments()[0]);
                if (t.IsInterface || t.IsAbstract) return false;
                return t.IsValueType || t.IsSerializable || t.Assembly == typeof(Object).Assembly;
            }
        }

        static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            ContractResolver = new FieldResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            MissingMemberHandling = MissingMemberHandling.Ignore,
            CheckAdditionalContent = true,
        };

        public static string ToJson(object obj) { return ToJson(obj, false); }
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            return JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, settings);
        }

        public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }
        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrWhiteSpace(json)) throw new ArgumentException("JSON parse error: The document is empty.");
            if (typeof(Object).IsAssignableFrom(type)) throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            try { return JsonConvert.DeserializeObject(json, type, settings); }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message, e); }
        }
    }
}
