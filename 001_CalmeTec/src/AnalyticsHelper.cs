/*
 * Sends per-level gameplay metrics as screen-view hits through the Strobotnik.GUA singleton.
 * InitializeIfNeeded must run first because it fills the static GUA field, and both submit methods
 * return silently while that field is null. Each submit refuses, with a warning, a level that
 * GameManager reports as already sent, and otherwise builds one hit between beginHit and sendHit.
 * The client ID is created once and kept in PlayerPrefs across runs.
 */
using UnityEngine;
using Strobotnik.GUA;

public static class AnalyticsHelper
{
    static GoogleUniversalAnalytics GUA;

    /// <summary>
    /// Gives whole seconds since the Unix epoch in UTC, because the int cast truncates the double
    /// from TotalSeconds.
    /// </summary>
    static int POSIXTime()
    {
        return (int) (System.DateTime.UtcNow - new System.DateTime(1970, 1, 1)).TotalSeconds;
    }

    internal static string ClientID
    {
        get
        {
            string id = "";
            if (PlayerPrefs.HasKey("GoogleUniversalAnalytics_clientID"))
                id = PlayerPrefs.GetString("GoogleUniversalAnalytics_clientID");
            if (id.Length < 8 ||
                !PlayerPrefs.HasKey("GoogleUniversalAnalytics_clientID"))
            {
                // The ID is 16 characters: the seconds as 8 uppercase hex digits, then a random
                // non-negative int as 8 lowercase hex digits, so 255 seconds and a random 10 give
                // 000000FF0000000a.
                id = POSIXTime().ToString("X8") +
                    UnityEngine.Random.Range(
                    0,
                    int.MaxValue).ToString("x8"
                    );
                PlayerPrefs.SetString("GoogleUniversalAnalytics_clientID", id);
                PlayerPrefs.Save();
            }
            return id;
        }
    }

    public static void InitializeIfNeeded(MonoBehaviour helperBehaviour, string GATrackingID, string offlineCacheFileName = "GUA-offline-queue.dat")
    {
        InitializeIfNeeded(helperBehaviour, GATrackingID, Application.productName, Application.version, offlineCacheFileName);
    }

    public static void InitializeIfNeeded(MonoBehaviour helperBehaviour, string GATrackingID, string appName, string appVersion, string offlineCacheFileName = "GUA-offline-queue.dat")
    {
        // Later calls return here, so the settings from the first call stay in effect.
        if (GUA != null)
        {
            return;
        }

        string persistentDataPath = "";
        if (!string.IsNullOrEmpty(offlineCacheFileName))
            persistentDataPath = Application.persistentDataPath + "/" + offlineCacheFileName;

        GUA = GoogleUniversalAnalytics.Instance;
        GUA.initialize(helperBehaviour, GATrackingID, ClientID, appName, appVersion, true, persistentDataPath);
    }

    public static void SubmitFinishedLevel(Level level, int score)
    {
        if (GUA == null)
            return;

        if (GameManager.instance.HasSentAnalyticsFor(level))
        {
            Debug.LogWarning("Trying to send analytics for level where analytics have been already sent. This should not happen.");
            return;
        }
        // The level is marked before the hit is built, so a second submit for it is caught by the
        // check above.
        GameManager.instance.MarkAnalyticsSent(level);
        Debug.Log("Level feedback: " + score + " move counter: " + level.MoveCounter + " undo counter: " + level.DistinctUndoCounter);
        GUA.beginHit(GoogleUniversalAnalytics.HitType.Screenview);
        GUA.addScreenName(level.gameObject.scene.name);
        GUA.addCustomMetric(1, score);
        GUA.addCustomMetric(2, level.MoveCounter);
        GUA.addCustomMetric(3, level.DistinctUndoCounter);
        // This is the seconds since the level's StartTime, truncated, so 12.7 becomes 12.
        GUA.addCustomMetric(4, (long)(Time.time - level.StartTime));
        GUA.addCustomMetric(5, 1L);
        GUA.sendHit();
    }

    public static void SubmitUnfinishedLevel(Level level)
    {
        if (GUA == null)
            return;

        if (GameManager.instance.HasSentAnalyticsFor(level))
        {
            Debug.LogWarning("Trying to send analytics for level where analytics have been already sent. This should not happen.");
            return;
        }

        Debug.Log("Level unfinished: move counter: " + level.MoveCounter + " undo counter: " + level.DistinctUndoCounter);
        GUA.beginHit(GoogleUniversalAnalytics.HitType.Screenview);
        GUA.addScreenName(level.gameObject.scene.name);
        GUA.addCustomMetric(6, 1L);
        GUA.addCustomMetric(7, (long)(Time.time - level.StartTime));
        // Moves and undos are summed into one metric, so 5 moves and 2 undos send 7.
        GUA.addCustomMetric(8, level.MoveCounter + level.DistinctUndoCounter);
        GUA.sendHit();
    }
}
