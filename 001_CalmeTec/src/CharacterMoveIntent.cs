/*
 * Sequence item that only carries a top-down direction: it never reports completion, returns false
 * from SkipToEnd and does nothing when started.
 */
using CalmeTec;
using UnityEngine;

public class CharacterMoveIntent : SequenceableAction, SequenceItem
{
    public Vector2Int TopDownDirection { get; private set; }

    public bool IsComplete { get { return false; } }

    public CharacterMoveIntent(Vector2Int topDownDirection)
    {
        TopDownDirection = topDownDirection;
    }

    public bool SkipToEnd() { return false; }
    public void StartAction(bool calledAtSkip)
    {
    }
}
