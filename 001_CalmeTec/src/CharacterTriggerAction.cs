/*
 * Sequence item that sets the character's TriggerSet flag when started and is complete straight
 * away; SkipToEnd only returns true.
 */
using CalmeTec;
using UnityEngine;

public class CharacterTriggerAction : SequenceableAction, SequenceItem
{
    Character Character;

    public bool IsComplete { get; private set; }

    public CharacterTriggerAction(Character ch)
    {
        Character = ch;
    }

    public bool SkipToEnd()
    {
        return true;
    }

    public void StartAction(bool calledAtSkip)
    {
        Character.TriggerSet = true;
        IsComplete = true;
    }
}
