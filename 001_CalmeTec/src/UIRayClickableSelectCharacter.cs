/*
 * Makes a character's body clickable for selection and optional swipe moves. Awake creates four
 * UIRayClickableMoveCharacter arrows under the character. A click switches the player to this
 * character and, with swipes enabled, records the press; Update then follows that pointer until
 * release, turning the drag into a move or re-sending the click with this object's priority
 * lowered. Hover state goes to the level's PlayerController, and the arrow highlight goes to
 * SelectedMovementDirectionIndicators once that has been set.
 */
using UnityEngine;
using CalmeTec;
using System.Collections.Generic;

public class UIRayClickableSelectCharacter : MonoBehaviour, CalmeTec.IUIRayClickable
{

    private bool LowerClickPriority;
    public bool EnableSwipeControls;
    private Pointer PointerDown;
    private Vector3 PointerDownScreenPosition;
    /// <summary>
    /// True when the press switched character, so its release does not re-send the click.
    /// </summary>
    private bool SwitchedCharacterOnPointerDown;
    private Character Character;
    private CameraClickHandler ClickHandler;
    private List<UIRayClickableMoveCharacter> DirectionClickables;
    private SelectedMovementDirectionIndicators SelectedMovementDirectionIndicators;

    public int ClickPriority { get {
            if (LowerClickPriority) {
                return -1;
            }
            // Returns -1 while lowered, which is below the 0 and 1 given otherwise; the selected
            // character ranks 1 and all others rank 0.
            return Character.Level.SelectedCharacter == Character ? 1 : 0;
        } }

    public bool ClickOnPointerDown { get { return true; } }

    void Awake()
    {
        Character = GetComponentInParent<Character>();
        DirectionClickables = new List<UIRayClickableMoveCharacter>();
        // Starts at up and steps with RotateClockwise after each arrow. Each object is named from
        // its direction, e.g. move0-1 for up.
        Vector2Int dir = Vector2Int.up;
        for (int i = 0; i < 4; ++i)
        {
            GameObject go = new GameObject($"move{dir.x}-{dir.y}");
            var comp = go.AddComponent<UIRayClickableMoveCharacter>();
            go.transform.SetParent(Character.transform, false);
            comp.Initialize(Character, dir, this);
            DirectionClickables.Add(comp);
            dir.RotateClockwise();
        }
    }

    private void OnDisable()
    {
        // Clears the hover only if it still points at this character, so another character's hover
        // is not lost.
        if (Character.Level.PlayerController != null && Character.Level.PlayerController.HoverCharacter == Character)
        {
            Character.Level.PlayerController.HoverCharacter = null;
        }
    }

    public void SetMoveArrowsUnclickable()
    {
        foreach (UIRayClickableMoveCharacter clickable in DirectionClickables)
        {
            clickable.Clickable = false;
        }
    }

    public Vector2Int HoveredClickableMoveArrowDirection = Vector2Int.zero;

    public void OnClick(CalmeTec.Pointer pointer, object clickMetadata, CalmeTec.CameraClickHandler clickHandler)
    {
        if (Character != null && Character.IsPlayerControlled && Character.Level.PlayerController != null)
        {
            bool switchedChar = Character.Level.PlayerController.SwitchCharacter(Character);
            ClickHandler = clickHandler;
            if (pointer.IsDown() && clickMetadata==null && EnableSwipeControls)
            {
                // Storing the pointer hands it to Update, which watches it until release.
                PointerDown = pointer;
                PointerDownScreenPosition = pointer.position;
                SwitchedCharacterOnPointerDown = switchedChar;
            }
        }
    }

    public void OnPrimaryPointerOver(Pointer pointer)
    {
        if (Character.Level.PlayerController != null)
        {
            Character.Level.PlayerController.HoverCharacter = Character;
        }
    }
    public void OnPrimaryPointerOut()
    {
        if (Character.Level.PlayerController != null && Character.Level.PlayerController.HoverCharacter == Character)
        {
            Character.Level.PlayerController.HoverCharacter = null;
        }
    }

    private Vector2Int GetCharacterMoveDirection(Pointer pointer)
    {
        Vector3 delta = pointer.position - PointerDownScreenPosition;
        // Drags shorter than 2% of width plus height count as taps, e.g. under 60 px on a 1920 by
        // 1080 screen.
        if (delta.magnitude / (Screen.width + Screen.height) < 0.02)
        {
            return Vector2Int.zero;
        }
        // Screen x and y become ground x and z, and the camera then maps that vector to a world
        // cardinal direction.
        return GroundPlane.CameraRelativeDirectionToWorldCardinalDirection(new Vector3(delta.x, 0, delta.y), GameManager.instance.Camera).ToTopDownSpace();
    }

    private void OnPointerUp(Pointer pointer)
    {
        Vector2Int dir = GetCharacterMoveDirection(pointer);
        if (dir != Vector2Int.zero)
        {
            Character.Mover.TryPlayerMove(Character.Level, Character.Level.CurrentState, dir);
        }
        else if (ClickHandler != null && !SwitchedCharacterOnPointerDown) {
            // Priority drops to -1 only for the duration of the re-sent click, then returns to
            // normal.
            LowerClickPriority = true;
            ClickHandler.TriggerClick(pointer, true);
            LowerClickPriority = false;
        }
    }

    private void Update()
    {
        if (!EnableSwipeControls)
        {
            // Without swipes, the body ranks -1 whenever its character is selected.
            LowerClickPriority = Character.IsSelected;
        }

        if (PointerDown != null)
        {
            if (!PointerDown.IsDown())
            {
                OnPointerUp(PointerDown);
                PointerDown = null;
            }
            else if (SelectedMovementDirectionIndicators != null)
            {
                Vector2Int dir = GetCharacterMoveDirection(PointerDown);
                // While the pointer is held, the arrow for the current drag direction is
                // highlighted; a drag too short to count as a swipe gives zero, which highlights
                // none.
                SelectedMovementDirectionIndicators.HilightedMoveArrowDirection = dir;
            }
        }

        if (PointerDown == null)
        {
            if (SelectedMovementDirectionIndicators != null)
            {
                // With no press in progress, the highlight follows the move arrow under the
                // pointer.
                SelectedMovementDirectionIndicators.HilightedMoveArrowDirection = HoveredClickableMoveArrowDirection;
            }
            return;
        }
    }

    internal void SetMovementDirectionIndicators(SelectedMovementDirectionIndicators selectedMovementDirectionIndicators)
    {
        SelectedMovementDirectionIndicators = selectedMovementDirectionIndicators;
    }
}
