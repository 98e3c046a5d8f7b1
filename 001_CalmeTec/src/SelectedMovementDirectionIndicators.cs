/*
 * Shows movement arrows around the selected character, one per cardinal direction. Awake clones
 * the serialized right arrow into the other three directions and wraps each arrow in a
 * DirectionIndicator. SetCharacter subscribes UpdateIndicatorsCanMove to the level's change event,
 * which computes each arrow's destination and whether that move is allowed. LateUpdate then
 * positions, tilts, fades and scales the arrows every frame, using those cached results and the
 * SelectedIndicator on the same object.
 */
using System.Collections.Generic;
using UnityEngine;
using CalmeTec;

[RequireComponent(typeof(SelectedIndicator))]
public class SelectedMovementDirectionIndicators : MonoBehaviour
{
    [SerializeField]
    private Transform MoveRightIndicator;
    [SerializeField]
    private Transform MinHeightObject;

    class DirectionIndicator {
        private Vector3Int _MoveMiddleCoordinates;

        public DirectionIndicator(Vector2Int direction, Transform tr)
        {
            Direction = direction;
            Transform = tr;
            Transform.gameObject.name = direction.DirectionName() + "Indicator";
            Renderer = Transform.GetComponentInChildren<Renderer>();

            // Each arrow gets its own Material, so the per-arrow alpha set in LateUpdate does not
            // affect the others.
            Renderer.material = new Material(Renderer.material);

        }

        public void UpdateDestinationAndCanMove(Character ch)
        {
            float distance;
            // Both coordinates come from the level for the character's applied grid pivot. The
            // middle point places the arrow, and the destination sets its tilt.
            DestinationCoordinates = ch.Level.GetMoveDestinationCoordinates(ch.AppliedGridPivot, Direction, out distance, out _MoveMiddleCoordinates);
            CanMove = ch.CanMove(Direction) == DisallowMoveReason.Allowed;
        }

        public Vector2Int Direction { get; private set; }
        public Transform Transform { get; private set; }
        public Vector3 MoveMiddleCoordinates { get { return _MoveMiddleCoordinates; } }
        public Vector3Int DestinationCoordinates { get; private set; }
        public float Scale = 1.0f;
        public Renderer Renderer;
        public bool CanMove { get; private set; }
    }

    SelectedIndicator SelectedIndicator;

    List<DirectionIndicator> MoveIndicators;

    Character Character;

    Vector2Int HighlightedDirection;

    /// <summary>
    /// Foot marker position at the time destinations were last computed. LateUpdate offsets arrows
    /// from it so they follow the marker's later motion.
    /// </summary>
    Vector3 PositionAtIndicatorUpdate;

    public Vector2Int HilightedMoveArrowDirection { get; set; }
    
    public void SetCharacter(Character ch)
    {
        Character = ch;
        ch.Level.OnGameplayStateOrSelectedCharacterOrOptionsChanged += UpdateIndicatorsCanMove;
    }

    /// <summary>
    /// Yaw in degrees that turns the right-pointing arrow toward the given direction. Right, and
    /// any other value, gives 0.
    /// </summary>
    private float GetRotationFromDirection(Vector2Int direction)
    {
        if (direction == Vector2Int.left)
        {
            return 180;
        }
        if (direction == Vector2Int.up)
        {
            return -90;
        }
        if (direction == Vector2Int.down)
        {
            return 90;
        }
        return 0;
    }

    private void Awake()
    {
        SelectedIndicator = GetComponent<SelectedIndicator>();

        MoveIndicators = new List<DirectionIndicator>
        {
            new DirectionIndicator(Vector2Int.right, MoveRightIndicator)
        };

        foreach (Vector2Int extraDirection in new Vector2Int[] { Vector2Int.left, Vector2Int.up, Vector2Int.down })
        {
            var extraIndicatorGo = Instantiate(MoveRightIndicator.gameObject, MoveRightIndicator.position, Quaternion.identity, MoveRightIndicator.parent);
            DirectionIndicator extraIndicator = new DirectionIndicator(extraDirection, extraIndicatorGo.transform);
            // Clones start at the right arrow's position and are swung around this object's
            // position, so each sits on its matching side at the same distance.
            extraIndicator.Transform.RotateAround(this.transform.position, Vector3.up, GetRotationFromDirection(extraIndicator.Direction));
            MoveIndicators.Add(extraIndicator);
        }
    }
    
    public void UpdateIndicatorsCanMove()
    {
        // Unselected characters keep their last results. The arrows are refreshed the next time
        // the event fires while the character is selected.
        if (!Character.IsSelected)
        {
            return;
        }
        Character.UpdateSelectedIndicatorPosition();
        PositionAtIndicatorUpdate = SelectedIndicator.AtFootOffsetPosition;
        foreach (DirectionIndicator indicator in MoveIndicators) { indicator.UpdateDestinationAndCanMove(Character); }
    }

    private void LateUpdate()
    {
        // Character must be set through SetCharacter before the first frame runs this method.
        Character.UpdateSelectedIndicatorPosition();
        foreach (DirectionIndicator indicator in MoveIndicators)
        {
            // Alpha peaks at 0.4 when the marker is fully selected and visible.
            indicator.Renderer.material.SetColor("_BaseColor", new Color(1.0f, 1.0f, 1.0f, SelectedIndicator.SmoothSelectedValue * SelectedIndicator.AlphaMultiplier * 0.4f));
            indicator.Transform.gameObject.SetActive(indicator.CanMove);
            Vector3 pos = Character.Grid.GetWorldPositionFromGridCoordinates(indicator.MoveMiddleCoordinates);
            float yOffset = Mathf.Max(MinHeightObject.localPosition.y, LevelObject.GetYOffsetFromVerticalLayer(Character.Level.CurrentState.VerticalLayerMap.GetNewTopLayer(indicator.DestinationCoordinates)));
            Vector3 endPos = new Vector3(pos.x, pos.y + yOffset, pos.z);
            // Example: foot at (0,0,0) at update time, endPos (1,0.5,0) and foot now at (0,0.1,0)
            // put the arrow at (1,0.6,0).
            indicator.Transform.position = SelectedIndicator.AtFootOffsetPosition + (endPos - PositionAtIndicatorUpdate);
            Vector3 rotationReferencePoint = Character.Grid.GetWorldPositionFromGridCoordinates(indicator.DestinationCoordinates) - pos;
            // Pitch in degrees from the middle point to the destination; a rise of 1 over a
            // horizontal distance of 1 gives 45.
            float slope = Mathf.Rad2Deg * Mathf.Atan2(rotationReferencePoint.y, rotationReferencePoint.ToTopDownSpace().magnitude);
            indicator.Transform.rotation = Quaternion.Euler(0, GetRotationFromDirection(indicator.Direction), 0)
                * Quaternion.Euler(0, 0, slope);
            // The highlighted arrow grows to double size. At 25 units per second, a change between
            // 1 and 2 takes 0.04 s.
            indicator.Scale = Mathf.MoveTowards(indicator.Scale, HilightedMoveArrowDirection == indicator.Direction ? 2.0f : 1.0f, (1 / 0.04f) * Time.deltaTime);
            indicator.Transform.localScale = new Vector3(indicator.Scale, indicator.Scale, indicator.Scale);
        }
    }
}
