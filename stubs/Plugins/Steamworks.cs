// Stand-in for Steamworks.NET (namespace Steamworks) and its SteamManager helper: a platform service kept in memory, no Steam client.
using System;
using System.Collections.Generic;
using UnityEngine;

public class SteamManager : MonoBehaviour
{
    public static bool Initialized => true;
}

namespace Steamworks
{
    public enum EResult { k_EResultOK = 1, k_EResultFail = 2 }

    public struct AppId_t : IEquatable<AppId_t>
    {
        public uint m_AppId;
        public AppId_t(uint value) { m_AppId = value; }
        public bool Equals(AppId_t other) => m_AppId == other.m_AppId;
        public override bool Equals(object other) => other is AppId_t a && Equals(a);
        public override int GetHashCode() => m_AppId.GetHashCode();
        public override string ToString() => m_AppId.ToString();
    }

    public struct CGameID
    {
        public ulong m_GameID;
        public CGameID(AppId_t nAppID) { m_GameID = nAppID.m_AppId; }
        public static explicit operator ulong(CGameID id) => id.m_GameID;
    }

    public struct UserStatsReceived_t
    {
        public ulong m_nGameID;
        public EResult m_eResult;
    }

    public static class SteamUtils
    {
        // The placeholder app id Steamworks samples use.
        public static AppId_t GetAppID() => new AppId_t(480);
    }

    // Callbacks registered with Create are kept until Dispose (or EngineHost.Reset) and called by SteamUserStats.
    public sealed class Callback<T> : IDisposable
    {
        public delegate void DispatchDelegate(T param);

        internal static readonly List<Callback<T>> live = new List<Callback<T>>();
        static Callback() { EngineHost.Resetting += () => live.Clear(); }

        readonly DispatchDelegate func;
        Callback(DispatchDelegate func) { this.func = func; }

        public static Callback<T> Create(DispatchDelegate func)
        {
            var cb = new Callback<T>(func);
            live.Add(cb);
            return cb;
        }

        public void Dispose() => live.Remove(this);

        internal static void Dispatch(T param)
        {
            foreach (var cb in live.ToArray()) cb.func?.Invoke(param);
        }
    }

    // Achievements live in HostAchievements (id -> achieved). RequestCurrentStats is answered at the start of the next
    // frame (EngineHost.FrameStarting), as Steam answers through its callbacks; repeated requests before then give one answer.
    public static class SteamUserStats
    {
        public static readonly Dictionary<string, bool> HostAchievements = new Dictionary<string, bool>();
        public static int HostStoreCount { get; private set; }

        static bool pending;

        static SteamUserStats()
        {
            EngineHost.Resetting += () => { HostAchievements.Clear(); HostStoreCount = 0; pending = false; };
            EngineHost.FrameStarting += Answer;
        }

        static void Answer()
        {
            if (!pending) return;
            pending = false;
            Callback<UserStatsReceived_t>.Dispatch(new UserStatsReceived_t { m_nGameID = (ulong)new CGameID(SteamUtils.GetAppID()), m_eResult = EResult.k_EResultOK });
        }

        public static bool RequestCurrentStats()
        {
            pending = true;
            return true;
        }

        public static bool GetAchievement(string pchName, out bool pbAchieved)
        {
            HostAchievements.TryGetValue(pchName, out pbAchieved);
            return true;
        }

        public static bool SetAchievement(string pchName)
        {
            HostAchievements[pchName] = true;
            return true;
        }

        public static bool StoreStats()
        {
            HostStoreCount++;
            return true;
        }
    }
}
