/*
 * Marks a stacked scene as a level scene that becomes active on load, and records in static
 * properties the most recently initialized level and its scene path.
 */
using UnityEngine;
using CalmeTec;

public class LevelSceneInStack : SceneInStack
{
    private Level Level;
    public static Level LastInitializedLevel { get; private set; }
    public static string LatestLevelScenePath { get; private set; }

    public void Init(Level level)
    {
        SceneType = SceneTypeType.Level;
        SetActiveOnLoad = true;

        Level = level;
        LastInitializedLevel = level;
        LatestLevelScenePath = level.gameObject.scene.path;
    }

    public override void OnUnloadBegin()
    {
        // Clears the static only if no later Init replaced it; the scene path stays set after
        // unload.
        if (LastInitializedLevel == Level)
        {
            LastInitializedLevel = null;
        }
        Level = null;
    }
}
