/*
 * Keeps a linear undo history of IState snapshots, each with a checkpoint flag and an ActionCount.
 * ActionCount rises by one per commit from 0: committing A, B and C gives 0, 1 and 2. Undo drops
 * the newest entry but never the first. Reset goes back to the last checkpoint, or to the first
 * entry, either by cutting later entries or by committing that state again.
 */
using System.Collections.Generic;

public partial class HistoryManager
{
    class StateContainer
    {
        public HistoryManager.IState State;
        public bool IsCheckpoint;
        public int ActionCount;
    }

    List<StateContainer> History = new List<StateContainer>();

    public int Count => History.Count;
    public int ActionCount => History.Count > 0 ? History[History.Count - 1].ActionCount : 0;
    public IState Latest => History.Count > 0 ? History[History.Count - 1].State : null;

    public IState Get(int index, out int actionCount)
    {
        // An index at or above Count gives null with actionCount 0.
        if (History.Count > index)
        {
            actionCount = History[index].ActionCount;
            return History[index].State;
        }

        actionCount = 0;
        return null;
    }

    public HistoryManager()
    {
    }

    public void Commit(IState state, bool isCheckpoint = false)
    {
        var container = new StateContainer();
        container.State = state;
        container.IsCheckpoint = isCheckpoint;
        container.ActionCount = History.Count > 0 ? History[History.Count - 1].ActionCount + 1 : 0;
        History.Add(container);
    }

    public IState Undo()
    {
        // At least two entries are needed, so the first state always remains. With A, B and C,
        // Undo removes C and returns B.
        if (History.Count > 1)
        {
            History.RemoveAt(History.Count - 1);
            return History[History.Count - 1].State;
        }

        return null;
    }

    public IState Reset(bool toLastCheckpoint = true, bool undoableReset = false)
    {
        if (History.Count < 1)
            return null;
        
        int resetIndex = 0;
        if (toLastCheckpoint)
        {
            // The loop stops before index 0, so with no checkpoint after the first entry,
            // resetIndex stays 0. With entries 0 to 4 and a checkpoint at 2, it returns entry 2.
            for (int i = History.Count - 1; i > 0; i--)
            {
                if (History[i].IsCheckpoint)
                {
                    resetIndex = i;
                    break;
                }
            }
        }

        // Already at the reset point, for example with a single entry or a newest-entry
        // checkpoint: nothing changes and null is returned.
        if (resetIndex == History.Count - 1)
            return null;

        var result = History[resetIndex].State;
        if (undoableReset)
        {
            // Commits the reset state again instead of cutting history, so undo returns to the
            // pre-reset state; the new entry takes the next ActionCount.
            Commit(result, History[resetIndex].IsCheckpoint);
            return result;
        }
        // In the example with entries 0 to 4 and a checkpoint at 2, this is RemoveRange(3, 2),
        // which drops entries 3 and 4.
        History.RemoveRange(resetIndex + 1, History.Count - (resetIndex + 1));
        return result;
    }
}
