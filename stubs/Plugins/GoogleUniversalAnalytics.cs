// Stand-in for the Strobotnik.GUA GoogleUniversalAnalytics plugin (a web service): no network; hits are kept and queued to the offline file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

namespace Strobotnik.GUA
{
    /// <summary>
    /// Builds analytics hits without sending them over any network: beginHit starts a hit,
    /// addScreenName and addCustomMetric fill it, and sendHit, only after initialize, turns it into
    /// an escaped key=value line, keeps it in HostHits and appends it to the offline queue file
    /// when one is set. Fill calls with no hit begun, or a send before initialize, do nothing.
    /// </summary>
    public class GoogleUniversalAnalytics
    {
        public enum HitType { Pageview, Screenview, Event }

        public sealed class Hit
        {
            public HitType Type;
            public string ScreenName;
            public readonly SortedDictionary<int, long> CustomMetrics = new SortedDictionary<int, long>();
            public string Line;
        }

        static GoogleUniversalAnalytics instance;
        // A reset keeps the instance (callers cache it in statics) and its initialization, and drops the kept hits.
        static GoogleUniversalAnalytics() { EngineHost.Resetting += () => { if (instance != null) { instance.HostHits.Clear(); instance.current = null; } }; }
        public static GoogleUniversalAnalytics Instance => instance ?? (instance = new GoogleUniversalAnalytics());

        // Host/test view: every hit sent, in order; each is also one line of the offline queue file.
        public readonly List<Hit> HostHits = new List<Hit>();
        Hit current;

        public bool IsInitialized { get; private set; }
        public string trackingID { get; private set; }
        public string clientID { get; private set; }
        public string appName { get; private set; }
        public string appVersion { get; private set; }
        // Full path of the offline queue file ("" when none); a relative name is taken inside Application.persistentDataPath.
        public string offlineQueueFilePath { get; private set; } = "";

        public void initialize(MonoBehaviour analyticsHelperBehaviour, string trackingID, string anonymousClientID, string appName = "", string appVersion = "", bool useHTTPS = false, string offlineCacheFilePath = "")
        {
            this.trackingID = trackingID;
            clientID = anonymousClientID;
            this.appName = appName;
            this.appVersion = appVersion;
            offlineQueueFilePath = string.IsNullOrEmpty(offlineCacheFilePath) ? "" :
                Path.IsPathRooted(offlineCacheFilePath) ? offlineCacheFilePath : Path.Combine(Application.persistentDataPath, offlineCacheFilePath);
            IsInitialized = true;
        }

        public void beginHit(HitType hitType)
        {
            current = new Hit { Type = hitType };
        }

        public void addScreenName(string screenName)
        {
            if (current != null) current.ScreenName = screenName;
        }

        public void addCustomMetric(int index, long value)
        {
            if (current != null) current.CustomMetrics[index] = value;
        }

        public void sendHit()
        {
            if (current == null || !IsInitialized) return;
            var hit = current;
            current = null;
            var sb = new StringBuilder("v=1");
            Add(sb, "tid", trackingID); Add(sb, "cid", clientID);
            Add(sb, "t", hit.Type.ToString().ToLowerInvariant());
            Add(sb, "an", appName); Add(sb, "av", appVersion);
            if (hit.ScreenName != null) Add(sb, "cd", hit.ScreenName);
            foreach (var m in hit.CustomMetrics) Add(sb, "cm" + m.Key, m.Value.ToString());
            hit.Line = sb.ToString();
            HostHits.Add(hit);
            if (offlineQueueFilePath.Length == 0) return;
            string dir = Path.GetDirectoryName(offlineQueueFilePath);
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            File.AppendAllText(offlineQueueFilePath, hit.Line + "\n");
        }

        static void Add(StringBuilder sb, string key, string value)
        {
            if (value == null) return;
            sb.Append('&').Append(key).Append('=').Append(Uri.EscapeDataString(value));
        }
    }
}
