/*
 * Tuning asset read by HeadTurner. It holds the durations in seconds of the In, Keep and Out
 * glance phases and the curves that shape the In and Out blends. It also holds turn limits in
 * degrees for the head and its rotated parent, the speed of the head position offset, and whether
 * the grandparent is turned instead of the parent.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "HeadTurnerConfig", menuName = "HeadTurnerConfig", order = 0)]
public class HeadTurnerConfig : ScriptableObject
{
    [SerializeField]
    private float _GlanceInDuration = 0.2f;
    public float GlanceInDuration
    {
        get { return this._GlanceInDuration; }
    }
    
    [SerializeField]
    private AnimationCurve _GlanceIn;
    public AnimationCurve GlanceIn
    {
        get { return this._GlanceIn; }
    }
    
    [SerializeField]
    private float _GlanceKeepDuration = 0.5f;
    public float GlanceKeepDuration
    {
        get { return this._GlanceKeepDuration; }
    }
    
    [SerializeField]
    private float _GlanceOutDuration = 0.2f;
    public float GlanceOutDuration
    {
        get { return this._GlanceOutDuration; }
    }

    [SerializeField]
    private AnimationCurve _GlanceOut;
    public AnimationCurve GlanceOut
    {
        get { return this._GlanceOut; }
    }

    [SerializeField]
    private float _MaxTurnAngle = 70f;

    public float MaxTurnAngle
    {
        get { return this._MaxTurnAngle; }
    }
    
    /// <summary>
    /// Caps the parent at this fraction of the way from its current to its target rotation, on top
    /// of MaxParentTurnAngle; with 0.3 it never goes more than 30% of the way.
    /// </summary>
    [SerializeField]
    private float _MaxParentTurnMultiplier = 0.3f;

    public float MaxParentTurnMultiplier
    {
        get { return this._MaxParentTurnMultiplier; }
    }
    
    [SerializeField]
    private float _MaxParentTurnAngle = 20f;
    
    public float MaxParentTurnAngle
    {
        get { return this._MaxParentTurnAngle; }
    }
    
    [SerializeField]
    private float _OffsetMoveSpeed = 0.2f;
    public float OffsetMoveSpeed
    {
        get { return this._OffsetMoveSpeed; }
    }

    [SerializeField]
    private bool _UseGrandparentInsteadOfParent = false;
    public bool UseGrandparentInsteadOfParent
    {
        get { return this._UseGrandparentInsteadOfParent; }
    }
}
