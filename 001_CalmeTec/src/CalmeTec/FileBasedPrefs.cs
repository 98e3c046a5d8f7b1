/*
 * Serves as a static store for string, int, float and bool values, backed by one
 * FileBackedKeyValueStorage for the save file. The backing instance is created on the first call
 * to any public member. Every getter, setter, key check and delete goes to that same instance, and
 * Save goes to its Save as well. HasKey is the one member that combines calls, checking all four
 * typed stores.
 */
using UnityEngine;

namespace CalmeTec {
    public static class FileBasedPrefs {
        private const string SaveFileName = "savedata.txt";
        private const bool ScrambleSaveData = false;
        private const string ScrambleCodeword = "RALROLIA";

        /// <summary>
        /// Stays null until the Data property first runs, after which this one instance serves
        /// every call.
        /// </summary>
        private static FileBackedKeyValueStorage _Data;
        private static FileBackedKeyValueStorage Data {
            get {
                // The storage is built lazily, so the save file path is only resolved on the first
                // call to any public member; later calls reuse the stored instance. The scramble
                // flag and codeword are passed through unchanged.
                if(_Data == null) {
                    _Data = new FileBackedKeyValueStorage(
                        FileBackedKeyValueStorage.GetPersistentDataFilePath(SaveFileName),
                        false, ScrambleSaveData, ScrambleCodeword);
                }
                return _Data;
            }
        }

        /// <summary>
        /// This is a compile-time constant so it can be the optional-parameter default of
        /// GetString, which string.Empty could not be.
        /// </summary>
        const string String_Empty = "";
        public static void SetString(string key, string value) { Data.SetString(key, value); }
        public static string GetString(string key, string defaultValue = String_Empty) { return Data.GetString(key, defaultValue); }
        public static void SetInt(string key, int value) { Data.SetInt(key, value); }
        public static int GetInt(string key, int defaultValue = 0) { return Data.GetInt(key, defaultValue); }
        public static void SetFloat(string key, float value) { Data.SetFloat(key, value); }
        public static float GetFloat(string key, float defaultValue = 0.0f) { return Data.GetFloat(key, defaultValue); }
        public static void SetBool(string key, bool value) { Data.SetBool(key, value); }
        public static bool GetBool(string key, bool defaultValue = false) { return Data.GetBool(key, defaultValue); }

        public static bool HasStringKey(string key) { return Data.HasStringKey(key); }
        public static bool HasIntKey(string key) { return Data.HasIntKey(key); }
        public static bool HasFloatKey(string key) { return Data.HasFloatKey(key); }
        public static bool HasBoolKey(string key) { return Data.HasBoolKey(key); }
        /// <summary>
        /// This returns true if the key exists under any of the four value types, and evaluation
        /// stops at the first match. For example, a key set only with SetFloat fails the string and
        /// int checks and returns true at the float check.
        /// </summary>
        public static bool HasKey(string key) { return Data.HasStringKey(key) || Data.HasIntKey(key) || Data.HasFloatKey(key) || Data.HasBoolKey(key); }

        public static void DeleteKey(string key) { Data.DeleteKey(key); }
        public static void DeleteString(string key) { Data.DeleteString(key); }
        public static void DeleteInt(string key) { Data.DeleteInt(key); }
        public static void DeleteFloat(string key) { Data.DeleteFloat(key); }
        public static void DeleteBool(string key) { Data.DeleteBool(key); }

        public static void DeleteAll() { Data.DeleteAll(); }

        /// <summary>
        /// Forwards to the Save of the same shared instance that every setter has written to.
        /// </summary>
        public static void Save() { Data.Save(); }

    }
}
