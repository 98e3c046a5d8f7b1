/*
 * After the base update, an unlocked node whose completion target is still locked unlocks that
 * target and reports a change.
 */
using CalmeTec;
using UnityEngine;

public class LevelSelectAndNode : LevelSelectNode
{
    override public bool UpdateState()
    {
        bool updated = base.UpdateState();

        if(_UnlockOnComplete != null && this.IsUnlocked && this.UnlockOnCompleteState == UnlockCondition.State.Locked)
        {
            UnlockManager.Unlock(_UnlockOnComplete);

            return true;
        }

        return updated;
    }
}
