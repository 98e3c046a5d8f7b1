/*
 * Stores string, int, float and bool values in four separate lists of key/value items, and marks
 * everything Serializable so the object can be serialized as plain lists. Each lookup scans the
 * list for its type linearly by key, so one key can hold a separate value in each of the four
 * types. Setters update a matching item or append a new one, and getters fall back to the caller's
 * default. DeleteKey removes the key from all four lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace CalmeTec {
    [Serializable]
    public class SerializableKeyValueStorage {
        /// <summary>
        /// The item types are classes, so FirstOrDefault yields null for a missing key and a setter
        /// can change Value in place on the item it found.
        /// </summary>
        [Serializable] public class StringItem {
            public string Key;
            public string Value;
            public StringItem(string K, string V) { Key = K; Value = V; }
        }
        [Serializable] public class IntItem {
            public string Key;
            public int Value;
            public IntItem(string K, int V) { Key = K; Value = V; }
        }
        [Serializable] public class FloatItem {
            public string Key;
            public float Value;
            public FloatItem(string K, float V) { Key = K; Value = V; }
        }
        [Serializable] public class BoolItem {
            public string Key;
            public bool Value;
            public BoolItem(string K, bool V) { Key = K; Value = V; }
        }
        /// <summary>
        /// All lists start empty, so on a fresh instance every Get returns the caller's default and
        /// every Has check is false.
        /// </summary>
        public List<StringItem> StringData = new List<StringItem>();
        public List<IntItem> IntData = new List<IntItem>();
        public List<FloatItem> FloatData = new List<FloatItem>();
        public List<BoolItem> BoolData = new List<BoolItem>();

        /// <summary>
        /// This returns the Value of the first item whose Key == key, or defaultValue when no item
        /// matches. For example, with StringData holding ("name","abc"), GetString("name","x")
        /// gives "abc" and GetString("age","x") gives "x".
        /// </summary>
        public string GetString(string key, string defaultValue) {
            StringItem si = (from i in StringData where i.Key == key select i).FirstOrDefault();
            if(si != null) return si.Value;
            return defaultValue;
        }
        public int GetInt(string key, int defaultValue) {
            IntItem ii = (from i in IntData where i.Key == key select i).FirstOrDefault();
            if(ii != null) return ii.Value;
            return defaultValue;
        }
        public float GetFloat(string key, float defaultValue) {
            FloatItem fi = (from i in FloatData where i.Key == key select i).FirstOrDefault();
            if(fi != null) return fi.Value;
            return defaultValue;
        }
        public bool GetBool(string key, bool defaultValue) {
            BoolItem bi = (from i in BoolData where i.Key == key select i).FirstOrDefault();
            if(bi != null) return bi.Value;
            return defaultValue;
        }


        /// <summary>
        /// This changes the first matching item in place and otherwise appends, so repeated
        /// SetString calls on one key still leave a single item for it. Lookups are linear, so the
        /// cost grows with the length of the list.
        /// </summary>
        public void SetString(string key, string value) {
            StringItem si = (from s in StringData where s.Key == key select s).FirstOrDefault();
            if(si != null) { si.Value = value; } else { StringData.Add(new StringItem(key, value)); }
        }
        public void SetInt(string key, int value) {
            IntItem ii = (from s in IntData where s.Key == key select s).FirstOrDefault();
            if(ii != null) { ii.Value = value; } else { IntData.Add(new IntItem(key, value)); }
        }
        public void SetFloat(string key, float value) {
            FloatItem fi = (from s in FloatData where s.Key == key select s).FirstOrDefault();
            if(fi != null) { fi.Value = value; } else { FloatData.Add(new FloatItem(key, value)); }
        }
        public void SetBool(string key, bool value) {
            BoolItem bi = (from s in BoolData where s.Key == key select s).FirstOrDefault();
            if(bi != null) { bi.Value = value; } else { BoolData.Add(new BoolItem(key, value)); }
        }


        /// <summary>
        /// Removes the key from each type list in turn; a list that lacks the key is left
        /// unchanged.
        /// </summary>
        public void DeleteKey(string key) {
            DeleteString(key);
            DeleteInt(key);
            DeleteFloat(key);
            DeleteBool(key);
        }
        /// <summary>
        /// This removes only the first item whose Key.Equals(key), then returns. A null key
        /// argument equals no non-null Key, so nothing is removed.
        /// </summary>
        public void DeleteString(string key) {
            for(int i = 0; i < StringData.Count; i++) { if(StringData[i].Key.Equals(key)) { StringData.RemoveAt(i); return; } }
        }
        public void DeleteInt(string key) {
            for(int i = 0; i < IntData.Count; i++) { if(IntData[i].Key.Equals(key)) { IntData.RemoveAt(i); return; } }
        }
        public void DeleteFloat(string key) {
            for(int i = 0; i < FloatData.Count; i++) { if(FloatData[i].Key.Equals(key)) { FloatData.RemoveAt(i); return; } }
        }
        public void DeleteBool(string key) {
            for(int i = 0; i < BoolData.Count; i++) { if(BoolData[i].Key.Equals(key)) { BoolData.RemoveAt(i); return; } }
        }

        /// <summary>
        /// Each check covers only its own type's list. For example, after SetInt("k",1),
        /// HasIntKey("k") is true while HasStringKey("k") is false.
        /// </summary>
        public bool HasStringKey(string key) { return (from i in StringData where i.Key == key select i).FirstOrDefault() != null; }
        public bool HasIntKey(string key) { return (from i in IntData where i.Key == key select i).FirstOrDefault() != null; }
        public bool HasFloatKey(string key) { return (from i in FloatData where i.Key == key select i).FirstOrDefault() != null; }
        public bool HasBoolKey(string key) { return (from i in BoolData where i.Key == key select i).FirstOrDefault() != null; }
    }

}
