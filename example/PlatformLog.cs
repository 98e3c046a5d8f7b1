using System;
using System.Collections.Generic;
using Steamworks;
using Strobotnik.GUA;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// What the platform would show outside the game: the Steam overlay's "achievement unlocked"
    /// popups and the analytics hits sent, written as they happen (next to the stand-ins' own
    /// [audio] and [application] lines).
    /// </summary>
    public static class PlatformLog
    {
        static bool Hooked;
        static readonly HashSet<string> Shown = new HashSet<string>();
        static int HitsShown;

        public static void Hook()
        {
            if (Hooked) return;
            Hooked = true;
            EngineHost.Resetting += () => { Shown.Clear(); HitsShown = 0; };
            EngineHost.FrameStarting += Report;
        }

        static void Report()
        {
            foreach (var a in SteamUserStats.HostAchievements)
            {
                if (a.Value && Shown.Add(a.Key)) Console.WriteLine("[steam] achievement unlocked: " + a.Key);
            }
            var hits = GoogleUniversalAnalytics.Instance.HostHits;
            if (HitsShown > hits.Count) HitsShown = 0;
            for (; HitsShown < hits.Count; HitsShown++) Console.WriteLine("[analytics] hit " + hits[HitsShown].Line);
        }
    }
}
