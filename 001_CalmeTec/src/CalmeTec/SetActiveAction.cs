/*
 * Activates the object and completes as soon as it starts, even when started during a skip;
 * skipping always succeeds.
 */
using UnityEngine;

namespace CalmeTec
{
public class SetActiveAction : SequenceableAction, SequenceItem
{
    private GameObject ObjToActivate;

    public SetActiveAction( GameObject objToActivate )
    {
        ObjToActivate = objToActivate;
    }

    public bool IsComplete { get; private set; }

    public bool SkipToEnd()
        => true;

    public void StartAction( bool calledAtSkip )
    {
        IsComplete = true;
        ObjToActivate.SetActive( true );
    }
}

}
