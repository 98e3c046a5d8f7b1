/*
 * Drives the selection marker shown around a character. Setting Selected, Hover or Disabled
 * toggles the child objects that belong to each state. Update eases an animator float toward a
 * per-state target and spins an optional transform, and LateUpdate fades the marker out while its
 * Character moves or the level is won. Other components read SmoothSelectedValue and
 * AlphaMultiplier to fade in step with it, and place the marker through SetPositions and
 * UpdateSlopeInclination.
 */
using System.Collections.Generic;
using UnityEngine;
using CalmeTec;

public class SelectedIndicator : MonoBehaviour
{
    [SerializeField]
    private Animator Animator;
    [SerializeField]
    private string _ParameterName = "Selected";
    [SerializeField]
    private float FloatUpDuration = 0.15f;
    [SerializeField]
    private float FloatDownDuration = 0.2f;
    [SerializeField]
    private Transform _AtFootOffset;
    [SerializeField]
    private Transform _AtHeadOffset;

    /// <summary>
    /// Hash of _ParameterName, computed once in Awake so Update can set the animator float without
    /// hashing the string every frame.
    /// </summary>
    private int AnimatorParameterNameHash;

    private CalmeTec.AnimatorSmoothParameterUpdater HoverParameter;

    /// <summary>
    /// Time of the last frame in which the Character was moving. The -1 start means no reappear
    /// delay is pending at first.
    /// </summary>
    private float LastMoveInProgressTime = -1.0f;
    private float MoveInProgressAlpha = 0.0f;

    private bool _Disabled = false;
    private bool _Selected = false;
    private bool _Hover = false;
    
    [SerializeField]
    private float RotateWhenSelected = 90;

    private float Rotation;
    [SerializeField]
    private float MoveInProgressAlphaTransitionDuration = 0.15f;
    [SerializeField]
    private GameObject ActiveWhenSelected;
    [SerializeField]
    private List<GameObject> ActiveWhenHovering;
    [SerializeField]
    private List<GameObject> ActiveWhenNotHovering;
    [SerializeField]
    private float RotateWhenHovering;
    [SerializeField]
    private Transform RotatedTransform;
    [SerializeField]
    private float IndicatorAppearDelay = 1.0f;
    /// <summary>
    /// Delay before the marker reappears after a move. It is set on each moving frame and cleared
    /// whenever the character is not selected.
    /// </summary>
    private float CurrentIndicatorAppearDelay = 0.0f;

    [System.NonSerialized] public Character Character;
    [SerializeField]
    private Renderer AlphaRenderer;

    public string ParameterName { get { return _ParameterName; } }
    /// <summary>
    /// A character with an AIBehaviour always yields 0, which hides the marker however far
    /// MoveInProgressAlpha has faded in.
    /// </summary>
    public float AlphaMultiplier { get { return MoveInProgressAlpha * (Character != null && Character.AIBehaviour != null ? 0.0f : 1.0f); } }
    public bool Disabled { get {
        return _Disabled;
      }
      set {
            _Disabled = value;
            UpdateObjectsActive();
      }
    }

    public void UpdateSlopeInclination(float inclination, Quaternion facingRotation)
    {
        if (_AtFootOffset != null)
        {
            // Conjugating by the facing rotation turns the pitch about world X into a pitch about
            // the facing's own sideways axis, so the foot marker tilts along the slope the
            // character faces.
            _AtFootOffset.rotation = facingRotation * Quaternion.Euler(Level.SlopeInclinationToAngle(inclination), 0.0f, 0.0f) * Quaternion.Inverse(facingRotation);
        }
    }

    public Vector3 AtFootOffsetPosition {
        get {
            if (_AtFootOffset != null) {
                return _AtFootOffset.position;
            }
            return new Vector3(0.0f, 0.0f, 0.0f);
        }
    }
    public bool Selected {
        get { return _Selected; }
        set {
            _Selected = value;
            UpdateObjectsActive();
        }
    }
    public bool Hover {
        get { return _Hover; }
        set {
            _Hover= value;
            UpdateObjectsActive();
        }
    }

    /// <summary>
    /// Hover objects show only when hovered and not selected, and the not-hovering objects are
    /// their complement. A selected, hovered character therefore shows ActiveWhenSelected and
    /// ActiveWhenNotHovering; Disabled hides all three groups.
    /// </summary>
    private void UpdateObjectsActive() {
        if (ActiveWhenSelected != null)
        {
            ActiveWhenSelected.SetActive(_Selected && !Disabled);
        }
        if (ActiveWhenHovering != null)
        {
            foreach (GameObject go in ActiveWhenHovering)
            {
                go.SetActive(_Hover && !_Selected && !Disabled);
            }
        }
        if (ActiveWhenNotHovering != null)
        {
            foreach (GameObject go in ActiveWhenNotHovering)
            {
                go.SetActive((!_Hover || _Selected) && !Disabled);
            }
        }

    }

    public float SmoothSelectedValue { get; private set; }

    void Update()
    {
        // The target is 1 when selected, 0.85 when only hovered and 0 otherwise. A rate of
        // 1/duration means a full rise from 0 to 1 takes FloatUpDuration (0.15 s by default), and
        // a full fall takes FloatDownDuration.
        float target = 0.0f;
        if (_Selected)
        {
            target = 1.0f;
            // Rotation accumulates degrees at the per-state speed and keeps its angle when neither
            // state holds, so the spin resumes from where it stopped.
            Rotation += RotateWhenSelected * Time.deltaTime;
        }
        else if (_Hover)
        {
            target = 0.85f;
            Rotation += RotateWhenHovering * Time.deltaTime;
        }
        if (target > SmoothSelectedValue)
        {
            SmoothSelectedValue = Mathf.MoveTowards(SmoothSelectedValue, target, Time.deltaTime / FloatUpDuration);
        }
        else
        {
            SmoothSelectedValue = Mathf.MoveTowards(SmoothSelectedValue, target, Time.deltaTime / FloatDownDuration);
        }
        Animator.SetFloat(AnimatorParameterNameHash, SmoothSelectedValue);
        if (RotatedTransform != null)
        {
            RotatedTransform.rotation = Quaternion.Euler(0, Rotation, 0);
        }
    }

    void Awake()
    {
        AnimatorParameterNameHash = Animator.StringToHash(_ParameterName);

        // Starting fully visible means the marker does not fade in on its first frames.
        MoveInProgressAlpha = 1.0f;
    }

    private void Start()
    {
		// Keeps the first child updater whose parameter is named Hover.
		foreach (var parameter in GetComponentsInChildren<CalmeTec.AnimatorSmoothParameterUpdater>())
		{
            if (parameter.ParameterName == "Hover" && HoverParameter == null)
            {
                HoverParameter = parameter;
            }
        }
    }

    public void SetPositions(Vector3 footPosition, Vector3 headPosition)
    {
        if (_AtFootOffset != null)
        {
            _AtFootOffset.position = footPosition;
        }
        if (_AtHeadOffset != null)
        {
            _AtHeadOffset.position = headPosition;
        }
    }

    void LateUpdate()
    {
        if (Character == null)
        {
            return;
        }

        if (Character.MoveInProgress)
        {
            // Refreshed on every moving frame, so the reappear delay counts from the end of the
            // move. With the cursor enabled the delay is zero.
            LastMoveInProgressTime = Time.time;
            CurrentIndicatorAppearDelay = CalmeTec.CursorManager.CursorEnabled? 0.0f : IndicatorAppearDelay;
        }

        if (!Selected)
        {
            CurrentIndicatorAppearDelay = 0.0f;
        }

        // Example: a move ends at t=10 with a delay of 1, so the target stays 0 until t=11, and
        // the alpha then climbs to 1 over MoveInProgressAlphaTransitionDuration.
        float target = (Time.time < LastMoveInProgressTime + CurrentIndicatorAppearDelay || Character.Level.Win )? 0.0f : 1.0f;

        MoveInProgressAlpha = Mathf.MoveTowards(MoveInProgressAlpha, target, Time.deltaTime / MoveInProgressAlphaTransitionDuration);

        // AlphaRenderer must be assigned, because its material receives the combined fade every
        // frame.
        AlphaRenderer.material.SetFloat("_Alpha2", AlphaMultiplier);
    }
}
