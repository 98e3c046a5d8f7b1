/*
 * Sequence item that makes a character glance at the main camera through its HeadTurner component,
 * and can keep the glance in place.
 */
using CalmeTec;

public class CharacterGlanceAtCameraAction : SequenceableAction, SequenceItem
{
    Character Character;
    bool KeepGlance;

    bool _IsComplete;

    public CharacterGlanceAtCameraAction(Character ch, bool keepGlance = false)
    {
        Character = ch;
        KeepGlance = keepGlance;
    }

    public bool IsComplete
    {
        // Done once the HeadTurner's glance state is anything other than In, or at once when
        // StartAction found no HeadTurner.
        get { return _IsComplete || Character.GetComponent<HeadTurner>().CurrentGlanceState != HeadTurner.GlanceState.In; }
    }

    public bool SkipToEnd()
    {
        return true;
    }

    public void StartAction(bool calledAtSkip)
    {
        HeadTurner hTurner = Character.GetComponent<HeadTurner>();
        if (hTurner != null)
        {
            hTurner.GlanceAt(UnityEngine.Camera.main.transform, KeepGlance);
        }
        else
            _IsComplete = true;
    }
}
