/*
 * Acts as one clickable move arrow for a character: a flat collider on the UI layer, placed on the
 * destination of one direction. The level's change event repositions it and enables its collider
 * only when the character is selected, mouse movement is on and the move is allowed. A click then
 * asks the character's Mover to make the move. Hovering reports the arrow's direction to the
 * owning UIRayClickableSelectCharacter, which highlights the matching arrow.
 */
using UnityEngine;
using CalmeTec;

public class UIRayClickableMoveCharacter : CalmeTec.Grid3Object, CalmeTec.IUIRayClickable
{
    private Character Character;
    private BoxCollider Collider;
    Vector2Int TopDownMoveDirection = Vector2Int.up;
    UIRayClickableSelectCharacter MoveArrowOwner;
    private bool _Clickable = true;

    public bool ClickOnPointerDown { get { return true; } }
    /// <summary>
    /// Toggling the collider keeps raycasts from hitting arrows that cannot be used. Initialize
    /// must run first, because it creates the collider.
    /// </summary>
    public bool Clickable { get { return _Clickable; } set { _Clickable= value; Collider.enabled=value; } }

    /// <summary>
    /// Returns 2 for the selected character's arrows, above the 1 that
    /// UIRayClickableSelectCharacter reports for the same character, and -1 otherwise.
    /// </summary>
    public int ClickPriority { get { return Character != null && Character.Level != null && Character.Level.SelectedCharacter == Character ? 2 : -1; } }

    public void OnClick(CalmeTec.Pointer pointer, object clickMetadata, CalmeTec.CameraClickHandler clickHandler)
    {
        // Clicks are ignored while a move is in progress and when the click carries metadata.
        if (Character.IsSelected && !Character.MoveInProgress && clickMetadata == null)
        {
            Character.Mover.TryPlayerMove(Character.Level, Character.Level.CurrentState, TopDownMoveDirection);
        }
    }

    public void Initialize(Character character, Vector2Int topDownMoveDirection, UIRayClickableSelectCharacter moveArrowOwner)
    {
        Character = character;
        character.Level.OnGameplayStateOrSelectedCharacterOrOptionsChanged += UpdateArrowsFromGameState;
        TopDownMoveDirection = topDownMoveDirection;
        MoveArrowOwner = moveArrowOwner;
        Collider =  gameObject.AddComponent<BoxCollider>();
        // A 1 by 1 square only 0.01 thick, lying flat on the tile.
        Collider.size = new Vector3(1, 0.01f, 1);
        gameObject.layer = LayerMask.NameToLayer("UI");

        // Starting position one gameplay step out; UpdateArrowsFromGameState later moves it to the
        // real destination.
        transform.position = Grid.GetWorldPositionFromGridCoordinates(Character.GridPivot + (topDownMoveDirection.FromTopDownToWorldSpace() * Level.GamePlayStepLength));
    }
    public void UpdateArrowsFromGameState()
    {
        if (!Character.IsSelected || !GameManager.instance.MouseMovementEnabled)
        {
            Clickable = false;
        }
        else if (Character.CanMove(TopDownMoveDirection) == DisallowMoveReason.Allowed)
        {
            Vector3Int destination = Character.GetMoveDestinationCoordinates(TopDownMoveDirection);
            transform.position = Grid.GetWorldPositionFromGridCoordinates(destination);
            transform.rotation = Quaternion.identity;
            Clickable = true;
        }
        else
        {
            Clickable = false;
        }
    }

    public void OnPrimaryPointerOver(Pointer pointer)
    {
        if (GameManager.instance.MouseMovementEnabled)
        {
            MoveArrowOwner.HoveredClickableMoveArrowDirection = TopDownMoveDirection;
        }
    }
    public void OnPrimaryPointerOut()
    {
        // Zero means no arrow is hovered, so the owner's highlight clears.
        MoveArrowOwner.HoveredClickableMoveArrowDirection = Vector2Int.zero;
    }
}
