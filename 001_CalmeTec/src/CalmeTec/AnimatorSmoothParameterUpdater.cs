/*
 * Drives one Animator parameter from the boolean State: either a bool set at once, or a float
 * eased toward 1 or 0 in Update over FloatUpDuration or FloatDownDuration seconds.
 */
using UnityEngine;

namespace CalmeTec
{

[RequireComponent(typeof(Animator))]
public class AnimatorSmoothParameterUpdater : MonoBehaviour
{
    [SerializeField]
    private string _ParameterName = "Selected";
    [SerializeField]
    private bool AnimatedByFloat = true;
    [SerializeField]
    private float FloatUpDuration = 0.5f;
    [SerializeField]
    private float FloatDownDuration = 0.5f;

    public string ParameterName => _ParameterName;
    private Animator Animator;
    private int AnimatorParameterNameHash;
    private bool _State;
    public bool State
    {
        get { return _State; }
        set
        {
            if (_State == value)
                return;
            _State = value;
            // only apply the instant toggle if we're not updating it in update() below.
            if (!AnimatedByFloat)
                Animator.SetBool( AnimatorParameterNameHash, _State );
        }
    }
    private float SmoothValue;

    private void Awake()
    {
        Animator = GetComponent<Animator>();
        // The hash is taken once, so changing the name after Awake has no effect.
        AnimatorParameterNameHash = Animator.StringToHash( _ParameterName );
    }

    private void Update()
    {
        // Each step is a fraction of the 0-to-1 range, so with 0.5 s and 1/60 s frames the value
        // moves about 0.033 per frame and goes from 0 to 1 in half a second.
        if (AnimatedByFloat)
        {
            // smooth transition
            if (State)
                SmoothValue = Mathf.MoveTowards( SmoothValue, 1, Time.deltaTime / FloatUpDuration );
            else
                SmoothValue = Mathf.MoveTowards( SmoothValue, 0, Time.deltaTime / FloatDownDuration );

            Animator.SetFloat( AnimatorParameterNameHash, SmoothValue );
        }
    }
}

}
