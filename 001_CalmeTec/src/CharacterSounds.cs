/*
 * Asset of sound variant sets for one character: failed move, selected and idle sounds, plus step
 * sounds chosen by support tile type, cape and mud. GetStepSound picks the set for one step and
 * often falls back on the stone step sound.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "CharacterSounds", menuName = "Puddle Knights/Character sounds")]
public class CharacterSounds : ScriptableObject
{
    public CalmeTec.SoundVariants FailedMoveSound
    {
        get { return _FailedMoveSound; }
    }

    public CalmeTec.SoundVariants SelectedSound
    {
        get { return _SelectedSound; }
    }

    public CalmeTec.SoundVariants IdleAnimationSound
    {
        get { return _IdleAnimationSound; }
    }

    public CalmeTec.SoundVariants GetStepSound(Level.SupportTileType tileType, bool hasCape, bool capeCoversMud)
    {
        // Stone is the result for any tile type no case handles.
        CalmeTec.SoundVariants soundVariants = StoneStepSound;

        switch(tileType)
        {
            case Level.SupportTileType.Mud:
                // Only capeCoversMud matters here, not hasCape. Covered mud uses the cape-on-mud
                // set or stone; uncovered mud returns MudStepSound as it is, with no stone
                // fallback.
                if (capeCoversMud)
                {
                    soundVariants = (CapeOnMudStepSound != null) ? CapeOnMudStepSound : StoneStepSound;
                }
                else
                {
                    soundVariants = MudStepSound;
                }
                break;
            case Level.SupportTileType.KnightsHead:
                // The cape set is used only with a cape and when it is assigned; if the chosen set
                // is still null, stone follows, so no cape and no knights-head sound gives stone.
                soundVariants = (hasCape && CapeOnKnightsHeadStepSound != null) ? CapeOnKnightsHeadStepSound : KnightsHeadStepSound;
                if (soundVariants == null)
                    soundVariants = StoneStepSound;
                break;
            case Level.SupportTileType.Scaffold:
            case Level.SupportTileType.Drawbridge:
            case Level.SupportTileType.Ramp: // ramps are double sided scaffolds
                // Scaffold, drawbridge and ramp share the scaffold sounds and the same fallback as
                // the knights-head case.
                soundVariants = (hasCape && CapeOnScaffoldStepSound != null) ? CapeOnScaffoldStepSound : ScaffoldStepSound;
                if (soundVariants == null)
                    soundVariants = StoneStepSound;
                break;
            case Level.SupportTileType.Floor:
                soundVariants = hasCape && CapeOnStoneStepSound != null ? CapeOnStoneStepSound : StoneStepSound;
                break;
        }
        return soundVariants;
    }

    [SerializeField] private CalmeTec.SoundVariants _FailedMoveSound;
    [SerializeField] private CalmeTec.SoundVariants _SelectedSound;
    [SerializeField] private CalmeTec.SoundVariants _IdleAnimationSound;
    [SerializeField] CalmeTec.SoundVariants MudStepSound;
    [SerializeField] CalmeTec.SoundVariants StoneStepSound;
    [SerializeField] CalmeTec.SoundVariants ScaffoldStepSound;
    [SerializeField] CalmeTec.SoundVariants KnightsHeadStepSound;
    [SerializeField] CalmeTec.SoundVariants CapeOnMudStepSound;
    [SerializeField] CalmeTec.SoundVariants CapeOnStoneStepSound;
    [SerializeField] CalmeTec.SoundVariants CapeOnScaffoldStepSound;
    [SerializeField] CalmeTec.SoundVariants CapeOnKnightsHeadStepSound;
}
