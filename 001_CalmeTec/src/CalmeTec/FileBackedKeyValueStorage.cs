/*
 * Keeps typed string, int, float and bool entries in a SerializableKeyValueStorage that is read
 * lazily from a JSON file on first access and written back by Save. Every set or delete goes
 * through OnDataChanged, which marks the data dirty and, with AutoSaveFile on, saves at once;
 * otherwise the caller must call Save to persist. With ScrambleFile on, the same codeword is
 * passed to Scramble after reading and before writing.
 */
using System;
using System.IO;
using UnityEngine;

namespace CalmeTec
{
    public class FileBackedKeyValueStorage
    {
        private string FilePath;
        public bool AutoSaveFile;
        private bool ScrambleFile;
        private string ScrambleCodeword;
        /// <summary>
        /// Set by each change and cleared only after a completed write, so Save skips the disk when
        /// nothing changed since the last save.
        /// </summary>
        private bool DataDirty;

        public FileBackedKeyValueStorage(string filePath, bool autoSaveFile = false, bool scrambleFile = false, string scrambleCodeword = "SCRAMBLE_CODEWORD")
        {
            FilePath = filePath;
            AutoSaveFile = autoSaveFile;
            ScrambleFile = scrambleFile;
            ScrambleCodeword = scrambleCodeword;
        }

        /// <summary>
        /// Joins the name onto Unity's per-application persistent data folder, e.g. "save.json"
        /// becomes persistentDataPath plus "save.json".
        /// </summary>
        public static string GetPersistentDataFilePath(string fileName)
        {
            return Path.Combine(Application.persistentDataPath, fileName);
        }

        /// <summary>
        /// Null until the first read of Data, which loads the file once and then reuses this
        /// instance.
        /// </summary>
        private SerializableKeyValueStorage _Data;
        private SerializableKeyValueStorage Data
        {
            get
            {
                if(_Data != null)
                {
                    return _Data;
                }
                // With no file yet, falls through to an empty store that is written only after
                // something changes.
                if(File.Exists(FilePath))
                {
                    string rawData = File.ReadAllText(FilePath);
                    if(ScrambleFile)
                    {
                        rawData = rawData.Scramble(ScrambleCodeword);
                    }
                    try
                    {
                        _Data = JsonUtility.FromJson<SerializableKeyValueStorage>(rawData);
                        return _Data;
                    }
                    catch(ArgumentException e)
                    {
                        // JsonUtility throws ArgumentException on malformed text; DeleteAll then
                        // writes an empty file, and execution falls through so a new empty store
                        // becomes the cache.
                        Debug.LogException(new Exception($"SAVE FILE IN WRONG FORMAT, CREATING NEW SAVE FILE : {e.Message}"));
                        DeleteAll();
                    }
                }
                _Data = new SerializableKeyValueStorage();
                return _Data;
            }
            set
            {
                // Reference comparison, so assigning the current instance again does nothing.
                if(_Data == value)
                {
                    return;
                }
                _Data = value;
            }
        }

        /// <summary>
        /// Each setter and delete updates the in-memory store first, then reports the change so
        /// dirty tracking and auto-save apply.
        /// </summary>
        public void SetString(string key, string value)
        {
            Data.SetString(key, value);
            OnDataChanged();
        }

        const string String_Empty = "";
        public string GetString(string key, string defaultValue = String_Empty)
        {
            return Data.GetString(key, defaultValue);
        }
        
        public void SetInt(string key, int value)
        {
            Data.SetInt(key, value);
            OnDataChanged();
        }

        public int GetInt(string key, int defaultValue = 0)
        {
            return Data.GetInt(key, defaultValue);
        }

        public void SetFloat(string key, float value)
        {
            Data.SetFloat(key, value);
            OnDataChanged();
        }

        public float GetFloat(string key, float defaultValue = 0f)
        {
            return Data.GetFloat(key, defaultValue);
        }

        public void SetBool(string key, bool value)
        {
            Data.SetBool(key, value);
            OnDataChanged();
        }

        public bool GetBool(string key, bool defaultValue = false)
        {
            return Data.GetBool(key, defaultValue);
        }
        
        public bool HasStringKey(string key)
        {
            return Data.HasStringKey(key);
        }

        public bool HasIntKey(string key)
        {
            return Data.HasIntKey(key);
        }

        public bool HasFloatKey(string key)
        {
            return Data.HasFloatKey(key);
        }

        public bool HasBoolKey(string key)
        {
            return Data.HasBoolKey(key);
        }

        public void DeleteKey(string key)
        {
            Data.DeleteKey(key);
            OnDataChanged();
        }

        public void DeleteString(string key)
        {
            Data.DeleteString(key);
            OnDataChanged();
        }

        public void DeleteInt(string key)
        {
            Data.DeleteInt(key);
            OnDataChanged();
        }

        public void DeleteFloat(string key)
        {
            Data.DeleteFloat(key);
            OnDataChanged();
        }

        public void DeleteBool(string key)
        {
            Data.DeleteBool(key);
            OnDataChanged();
        }

        /// <summary>
        /// Saves even with AutoSaveFile off, so the wipe reaches disk immediately.
        /// </summary>
        public void DeleteAll()
        {
            Data = new SerializableKeyValueStorage();
            OnDataChanged();
            Save();
        }

        private void OnDataChanged()
        {
            DataDirty = true;
            if (AutoSaveFile)
            {
                Save();
            }
        }

        /// <summary>
        /// Serializes the whole store, scrambles it if enabled, and overwrites the file.
        /// </summary>
        public void Save()
        {
            if (!DataDirty)
            {
                return;
            }

            string rawData = JsonUtility.ToJson(Data);
            if (ScrambleFile)
            {
                rawData = rawData.Scramble(ScrambleCodeword);
            }

            // StreamWriter replaces any existing contents; DataDirty is cleared only after writing
            // and closing finish, so a throw leaves it dirty for a later Save.
            StreamWriter writer = new StreamWriter(FilePath);
            writer.Write(rawData);
            writer.Close();
            DataDirty = false;
        }
    }
}
