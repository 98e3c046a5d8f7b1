/*
 * Turns two analog axes of a Rewired player into discrete up, down, left and right events with
 * hysteresis, firing one start and one end callback per change. The owner must call Update each
 * frame. Vertical and horizontal are tracked separately, so a diagonal can hold two directions at
 * once.
 */
using Rewired;
using UnityEngine;
using UnityEngine.Events;

namespace CalmeTec
{
// Takes a continuous vertical and horizontal input axis and
// discretizes it into a state with only up, down, left, or right with a debounce.
public class InputAxisDiscretizer
{
    private Player Player;
    private string VerticalAxisName = "Vertical";
    private string HorizontalAxisName = "Horizontal";
    private float RegisterThreshold = 0.6f;
    private float DeregisterThreshold = 0.5f;

    [System.NonSerialized]
    public UnityAction<Vector2Int> OnDirectionInput;
    [System.NonSerialized]
    public UnityAction<Vector2Int> OnDirectionInputEnd;

    /// <summary>
    /// The field defaults are always replaced here.
    /// </summary>
    public InputAxisDiscretizer( Player player, string verticalAxisName, string horizontalAxisName, float registerThreshold, float deregisterThreshold )
    {
        VerticalAxisName = verticalAxisName;
        HorizontalAxisName = horizontalAxisName;
        RegisterThreshold = registerThreshold;
        DeregisterThreshold = deregisterThreshold;
        Player = player;
    }

    private int GetSign( string axisName, float threshold )
    {
        float value = Player.GetAxis( axisName );
        int sign = 0;
        // The comparisons are strict, so a value exactly at the threshold gives 0.
        if (value > threshold)
            sign = 1;
        if (value < -threshold)
            sign = -1;
        return sign;
    }

    private Vector2Int VerticalDirectionFromSign( int sign ) =>
        sign == 1 ? Vector2Int.up : (sign == -1 ? Vector2Int.down : Vector2Int.zero);

    private Vector2Int HorizontalDirectionFromSign( int sign ) =>
        sign == 1 ? Vector2Int.right : (sign == -1 ? Vector2Int.left : Vector2Int.zero);

    private int lastVerticalSign = 0;
    private int lastHorizontalSign = 0;

    public void Update()
    {
        // vertical
        float verticalThreshold = lastVerticalSign == 0 ? RegisterThreshold : DeregisterThreshold;
        // Starting a direction needs RegisterThreshold, and holding it needs only
        // DeregisterThreshold. With 0.6 and 0.5, a push to 0.55 from rest does nothing, but after
        // reaching 0.7 the direction holds at 0.55 and ends at 0.45.
        int newVerticalSign = GetSign( VerticalAxisName, verticalThreshold );
        // A jump straight from one side to the other sends the end of the old direction before the
        // start of the new one.
        if (newVerticalSign != lastVerticalSign)
        {
            if (lastVerticalSign != 0)
                OnDirectionInputEnd?.Invoke( VerticalDirectionFromSign( lastVerticalSign ) );
            lastVerticalSign = newVerticalSign;
            if (newVerticalSign != 0)
                OnDirectionInput?.Invoke( VerticalDirectionFromSign( newVerticalSign ) );
        }

        // horizontal
        float horizontalThreshold = lastHorizontalSign == 0 ? RegisterThreshold : DeregisterThreshold;
        int newHorizontalSign = GetSign( HorizontalAxisName, horizontalThreshold );
        if (newHorizontalSign != lastHorizontalSign)
        {
            if (lastHorizontalSign != 0)
                OnDirectionInputEnd?.Invoke( HorizontalDirectionFromSign( lastHorizontalSign ) );
            lastHorizontalSign = newHorizontalSign;
            if (newHorizontalSign != 0)
                OnDirectionInput?.Invoke( HorizontalDirectionFromSign( newHorizontalSign ) );
        }
    }
}

}
