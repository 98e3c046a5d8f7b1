/*
 * Keeps a local record of achievements and keeps it in step with Steam. One instance survives;
 * Awake destroys the component on duplicates and starts a coroutine that waits for Steam,
 * registers the user-stats callback and polls until stats arrive. It then reconciles each
 * configured achievement in both directions and marks the instance initialized. UnlockAchievement
 * can be called statically at any time, and any Steam write it or the reconcile makes sets a flag
 * that LateUpdate clears by storing stats once.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Steamworks;
using NaughtyAttributes;

public class SteamAchievementManager : MonoBehaviour
{
    [SerializeField]
    [ReorderableList]
    private List<Achievement> AllAchievements;

    /// <summary>
    /// The static set outlives instances, and it records unlocks made before Steam is ready so the
    /// reconcile can push them later.
    /// </summary>
    private static HashSet<string> _AchievedAchievements = null;
    private static HashSet<string> AchievedAchievements
    {
        get
        {
            if(_AchievedAchievements == null)
            {
                _AchievedAchievements = new HashSet<string>();
            }

            return _AchievedAchievements;
        }
    }

    [System.Serializable]
    public class Achievement
    {
        [SerializeField]
        public string Id;
    }

    private static SteamAchievementManager Instance = null;
    private bool Initialized = false;

    private CGameID GameID;

    protected Callback<UserStatsReceived_t> UserStatsReceivedCB;
    private bool UserStatsReceived;

    private void Awake()
    {
        if(Instance != null)
        {
            // Destroy(this) removes only this component, not its GameObject.
            Destroy(this);
            return;
        }

        Instance = this;
        StartCoroutine(InitWhenReady());
    }

    private IEnumerator InitWhenReady()
    {
        while (!SteamManager.Initialized)
        {
            yield return null;
        }

        GameID = new CGameID(SteamUtils.GetAppID());

        UserStatsReceivedCB = Callback<UserStatsReceived_t>.Create(OnUserStatsReceived);

        // The stats request is retried every frame until it succeeds and the matching callback has
        // arrived.
        while (!SteamUserStats.RequestCurrentStats() || !UserStatsReceived)
        {
            yield return null;
        }

        foreach(Achievement achievement in AllAchievements)
        {
            bool achievementComplete;
            if (SteamUserStats.GetAchievement(achievement.Id, out achievementComplete))
            {
                // Completed on Steam but unknown here, the achievement is added locally; known
                // here but not on Steam, it is set on Steam.
                if (achievementComplete && !AchievedAchievements.Contains(achievement.Id))
                {
                    AchievedAchievements.Add(achievement.Id);
                }
                    
                if (!achievementComplete && AchievedAchievements.Contains(achievement.Id))
                {
                    SteamUserStats.SetAchievement(achievement.Id);
                    StoreStatsNeeded = true;                   
                }
            }
            else
            {
                Debug.LogWarning($"SteamUserStats.GetAchievement failed for Achievement {achievement.Id}\nIs it registered in the Steam Partner site?");
            }
        }

        Initialized = true;
    }

    void LateUpdate()
    {
        if (Initialized && StoreStatsNeeded)
        {
            // Pending achievement writes are batched into one StoreStats call per frame.
            SteamUserStats.StoreStats();
            StoreStatsNeeded = false;
        }
    }

    private void OnUserStatsReceived(UserStatsReceived_t pCallback)
    {
        // Callbacks for other game IDs or with a failed result are ignored.
        if ((ulong)GameID == pCallback.m_nGameID && EResult.k_EResultOK == pCallback.m_eResult)
        {
            UserStatsReceived = true;
        }
    }

    private static bool StoreStatsNeeded = false;

    public static void UnlockAchievement(string id)
    {
        if(AchievedAchievements.Contains(id))
        {
            return;
        }

        AchievedAchievements.Add(id);

        // Ids missing from AllAchievements, or unlocked before initialization, are only recorded
        // locally at this point.
        if (Instance != null && Instance.Initialized && Instance.AllAchievements.FirstOrDefault(a => a.Id == id) != null)
        {
            SteamUserStats.SetAchievement(id);
            StoreStatsNeeded = true;
        }
    }
}
