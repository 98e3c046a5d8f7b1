/*
 * A level button on the level-select graph. Each state update writes its stored number and name
 * strings into its text fields and then defers to the base node. Launching the level hands this
 * node's completion unlock to the game manager so that a win can apply it. On first-time
 * completion it also asks its world to reveal special levels when it leads into another world or
 * is flagged to do so.
 */
using CalmeTec;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;

public class LevelSelectLevel : LevelSelectNode {
    [SerializeField] SceneReference _Scene;
    [SerializeField] TMP_Text LevelNumberText;

    [SerializeField, HideInInspector] int _LevelNumber;
    [SerializeField] UITextContainer LevelNameText;

    [FormerlySerializedAs("IsLastLevel"), SerializeField]
    bool _UnhidesSpecialLevels;

    [HideInInspector, SerializeField] string LevelNumberTextString = "";

    [HideInInspector, SerializeField] string LevelNameTextString = "";

    public SceneReference Scene => _Scene;

    public int LevelNumber => _LevelNumber;

    public bool UnhidesSpecialLevels => _UnhidesSpecialLevels;

    /// <summary>
    /// Falls back to Normal when no visual component is attached to this object.
    /// </summary>
    LevelSelectButtonVisual.LevelType Type {
        get {
            if (this.GetComponent<LevelSelectButtonVisual>() == null) {
                return LevelSelectButtonVisual.LevelType.Normal;
            }
            return this.GetComponent<LevelSelectButtonVisual>().Type;
        }
    }

    public override bool UpdateState() {
        this.LevelNumberText?.SetText(this.LevelNumberTextString);
        this.LevelNameText?.SetText(this.LevelNameTextString);

        return base.UpdateState();
    }

    public void LoadScene() {
        // Without a game manager no scene is loaded and no unlock is recorded.
        if (GameManager.instance == null) {
            return;
        }

        GameManager.instance.UnlockOnLevelWin = _UnlockOnComplete;
        SceneStack.Instance.TransitionToScene(_Scene, true, null);
    }

    protected override void ScheduleCompleteAnimation(bool unlockedForFirstTime) {
        base.ScheduleCompleteAnimation(unlockedForFirstTime);

        if (unlockedForFirstTime) {
            if (this.UnlocksLevelInNextWorld || this.UnhidesSpecialLevels) {
                this.World.ScheduleUnhideSpecialLevels();
            }
        }
    }
}
