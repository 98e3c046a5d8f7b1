/*
 * Asset of tuning values for character moves, read through getter-only properties. It holds the
 * move duration, a move sound time limited to 0 to 1, animation trigger names for hops, refused
 * steps and loss of balance, a horizontal step-offset curve, and flags for U-turn rotation, head
 * glances and cape fade speed.
 */
using CalmeTec;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Serialization;

[CreateAssetMenu(fileName = "CharacterMoveConfig", menuName = "Puddle Knights/Character move config")]
public class CharacterMoveConfig : ScriptableObject
{
    /// <summary>
    /// CharacterMover adds Time.deltaTime divided by this to a move's Progress each frame; with
    /// 0.25 at 60 fps that is about 0.067 per frame, roughly 15 frames. At 0, Progress becomes
    /// infinite and the move ends on the next Update.
    /// </summary>
    public float MoveDuration
    {
        get { return _MoveDuration; }
    }


    public float MoveSoundTime
    {
        get { return _MoveSoundTime; }
    }


    public string HopAnimationTrigger
    {
        get { return _HopAnimationTrigger; }
    }

    public string RefuseStepAnimationTrigger
    {
        get { return _RefuseStepAnimationTrigger; }
    }

    public string RefuseDirtyStepAnimationTrigger
    {
        get { return _RefuseDirtyStepAnimationTrigger; }
    }

    public string LoseBalanceSidewaysAnimationTrigger
    {
        get { return _LoseBalanceSidewaysAnimationTrigger; }
    }

    public string LoseBalanceForwardAnimationTrigger
    {
        get { return _LoseBalanceForwardAnimationTrigger; }
    }

    public AnimationCurve StepHorizontalOffset
    {
        get { return _StepHorizontalOffset; }
    }

    public bool InterpolateUTurnRotation
    {
        get { return _InterpolateUTurnRotation; }
    }

    public bool KeepGlanceOnSelect
    {
        get { return _KeepGlanceOnSelect; }
    }

    public bool TurnHeadOnFailedMove
    {
        get { return _TurnHeadOnFailedMove; }
    }
    
    public float CapeDisappearSpeed
    {
        get { return _CapeDisappearSpeed; }
    }

    [SerializeField]
    float _MoveDuration;

    /// <summary>
    /// Range only limits the inspector field; values stored in an asset or set from code are not
    /// clamped.
    /// </summary>
    [Range(0.0f, 1.0f)]
    [SerializeField]
    float _MoveSoundTime = 0.5f;


    [SerializeField]
    string _HopAnimationTrigger = null;
    [SerializeField]
    string _RefuseStepAnimationTrigger = null;
    [SerializeField]
    string _RefuseDirtyStepAnimationTrigger = null;

    /// <summary>
    /// FormerlySerializedAs lets asset data stored under the listed name load into this field.
    /// </summary>
    [SerializeField]
    [FormerlySerializedAs("_MoveFailedOnCapePulledUnderAnimationTrigger")]
    string _LoseBalanceSidewaysAnimationTrigger = null;

    [SerializeField]
    [FormerlySerializedAs("_CharacterSupportingTriedToMoveAnimationTrigger")]
    string _LoseBalanceForwardAnimationTrigger = null;

    [SerializeField]
    AnimationCurve _StepHorizontalOffset;

    [SerializeField]
    bool _InterpolateUTurnRotation = true;

    [SerializeField]
    bool _KeepGlanceOnSelect = false;

    [SerializeField]
    bool _TurnHeadOnFailedMove = true;

    [SerializeField]
    private float _CapeDisappearSpeed = 3f;
}
