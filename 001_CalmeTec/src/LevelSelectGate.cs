using CalmeTec;
using TMPro;
using UnityEngine;

public class LevelSelectGate : LevelSelectNode {
    [SerializeField] TMP_Text ConditionsCompletedText;

    public override bool HideByDefault => true;

    /// <summary>
    /// Shows the count from the first additional unlock condition, so a gate needs at least one
    /// such condition and it must be an UnlockConditionCount.
    /// </summary>
    public override bool UpdateState() {
        var goalsCondition = _AdditionalUnlockConditions[0] as CalmeTec.UnlockConditionCount;
        this.ConditionsCompletedText?.SetText(goalsCondition.GetText());

        var updated = base.UpdateState();

        // Wait to unlock the gates visually until goals completion time
        // When on completion is unlocked, we know goals have been visually seen,
        // so unlocking the gates will work the same way
        if (IsUnlocked && _UnlockOnComplete != null && !_UnlockOnComplete.IsUnlocked()) {
            CalmeTec.UnlockManager.Unlock(_UnlockOnComplete);
            return true;
        }

        return updated;
    }
}
