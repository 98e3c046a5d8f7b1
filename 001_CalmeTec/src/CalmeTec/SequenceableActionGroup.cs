/*
 * Runs several actions together as one sequencer item: starting it starts them all, and it
 * completes when all are complete. Skipping tries every unfinished action and reports false if any
 * refused. An empty list is complete at once.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CalmeTec
{

public class SequenceableActionGroup : SequenceableAction, SequenceItem
{
    public SequenceableActionGroup( List<SequenceableAction> actions )
    {
        Actions = actions;
    }

    private List<SequenceableAction> Actions;

    public bool IsComplete
    {
        get
        {
            foreach (SequenceableAction action in Actions)
                if (!action.IsComplete)
                    return false;
            return true;
        }
    }

    public void StartAction( bool calledAtSkip )
    {
        foreach (SequenceableAction action in Actions)
            action.StartAction( calledAtSkip );
    }

    /// <summary>
    /// The loop keeps going after a refusal so the remaining actions still skip.
    /// </summary>
    public bool SkipToEnd()
    {
        bool allSkippable = true;
        foreach (SequenceableAction action in Actions)
            if (!action.IsComplete && !action.SkipToEnd())
                allSkippable = false;
        return allSkippable;
    }
}

}
