/*
 * A sequencer item that completes once sequencer time passes its start time plus Duration. Started
 * at time 10 with Duration 2, it completes on the first frame after time 12. A skippable wait
 * skips by moving its end time into the past.
 */
using UnityEngine;

namespace CalmeTec
{
public class SequenceableWait : SequenceableAction, SequenceItem
{
    private ActionSequencer Sequencer;
    private float Duration;
    private bool IsStarted;
    private float CompleteTime;
    private bool Skippable;

    public SequenceableWait( ActionSequencer sequencer, float duration, bool skippable )
    {
        Sequencer = sequencer;
        Duration = duration;
        Skippable = skippable;
        IsStarted = false;
    }

    public bool IsComplete =>
        IsStarted && Sequencer.Time > CompleteTime;

    public bool SkipToEnd()
    {
        if (Skippable)
            CompleteTime = Sequencer.Time - 1;
        return Skippable;
    }

    public void StartAction( bool calledAtSkip )
    {
        IsStarted = true;
        CompleteTime = Sequencer.Time + Duration;
    }
}

}
