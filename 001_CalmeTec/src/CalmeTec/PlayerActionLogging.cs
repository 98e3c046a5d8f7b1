/*
 * Keeps a player's session as an initial state plus a list of timestamped actions, and moves it to
 * and from JSON files with Unity's JsonUtility. A log is built with its initial state and grows
 * through RecordAction. WriteToLogDirectory names the file from a caller tag, the creation time
 * and the action count, and ReadFromFile loads a file back.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.IO;


namespace CalmeTec
{
    //  To define:
    //  - A LogActionBase-derived type and list of them.
    //  - An initial state type.
    //  - Instance with file name base.
    //  - Serialize instance to file when done.

    //  Assumes base of logs are identifiers (e.g. "level1")

    [Serializable]
    public class LogActionBase
    {
        /// <summary>
        /// Stamped by RecordAction as a UTC Windows file time, counted in 100-nanosecond ticks.
        /// </summary>
        [SerializeField]
        public long FileTimeUtc;
    }

    //  Most actions should maybe be in initial state, since a state change is an action including its initial state,
    //  but whatever.
    [Serializable]
    public class PlayerActionLog<InitialStateT, ActionT> where InitialStateT : new() where ActionT : LogActionBase
    {
        /// <summary>
        /// Not serialized, so a log loaded from JSON keeps DateTime's default value, and that value
        /// then appears in FileNameBase.
        /// </summary>
        DateTime CreateTime;

        [SerializeField]
        InitialStateT _InitialState;

        [SerializeField]
        List<ActionT> _PlayerActions;

        
        public InitialStateT InitialState
        {
            get { return _InitialState; }
        }

        public List<ActionT> PlayerActions { get { return _PlayerActions; } }


        public PlayerActionLog(InitialStateT initialState)
        {
            _InitialState = initialState;
            _PlayerActions = new List<ActionT>();
            CreateTime = DateTime.Now;
        }

        public static PlayerActionLog<InitialStateT, ActionT> FromJson(string json)
        {
            return JsonUtility.FromJson<PlayerActionLog<InitialStateT, ActionT>>(json);
        }


        public string ToJson()
        {
            return JsonUtility.ToJson(this);
        }


        /// Static functions ///


        public static string LogDirectory
        {
            get
            {
                return Path.Combine(Application.persistentDataPath, "PlayerActionLogs");
            }
        }

        public static string FullPath(string fileNameBase)
        {
            return Path.Combine(LogDirectory, $"{fileNameBase}.json");
        }

        /// <summary>
        /// Matches names built by FileNameBase with the same tag, for directory searches; the
        /// wildcard covers the time and the count.
        /// </summary>
        public static string FileNamePattern(string extra)
        {
            return $"actionlog {extra}*.json";
        }

        /// Member instance functions ///


        public string FileNameBase(string extra) {

            // With tag level1 and three recorded actions this gives "actionlog level1 <local time
            // as yyyy-MM-dd-HH-mm-ss> actions-3". Two writes in the same second with the same
            // count get the same name.
            return $"actionlog {extra} {CreateTime.ToString("yyyy-MM-dd-HH-mm-ss")} actions-{_PlayerActions.Count}";
        }


        public static PlayerActionLog<InitialStateT, ActionT> ReadFromFile(string path)
        {
            if (!File.Exists(path))
            {
                Debug.LogError($"Log file path doesn't exist!");
                // A missing file yields null after the error is logged, so callers must check the
                // result before use.
                return null;
            }
            else
            {
                return PlayerActionLog<InitialStateT, ActionT>.FromJson(File.ReadAllText(path));
            }
        }


        public string WriteToLogDirectory(string fileIdExtra)
        {
            var fileNameBase = FileNameBase(fileIdExtra);
            var json = ToJson();
            if (!System.IO.Directory.Exists(LogDirectory))
            {
                System.IO.Directory.CreateDirectory(LogDirectory);
            }
            // WriteAllText overwrites any existing file of that name.
            System.IO.File.WriteAllText(FullPath(fileNameBase), json);
            Debug.Log($"Wrote log: {FullPath(fileNameBase)}");
            // Returns the base name, not the full path; FullPath rebuilds the path from it.
            return fileNameBase;
        }


        public void WriteToPath(string fullPath)
        {
            var json = ToJson();
            // Unlike WriteToLogDirectory, this creates no directory, so the parent folder must
            // already exist.
            System.IO.File.WriteAllText(fullPath, json);
            Debug.Log($"Wrote log: {fullPath}");
        }


        public void RecordAction(ActionT action)
        {
            // The time is taken at the moment of recording and overwrites any value the caller
            // set.
            action.FileTimeUtc = DateTime.Now.ToFileTimeUtc();
            _PlayerActions.Add(action);
        }
    }



    public static class TestPlayerId
    {
        public static string FileId = "player";
        public static string FullName = "Anonymous Player";
    }
}
