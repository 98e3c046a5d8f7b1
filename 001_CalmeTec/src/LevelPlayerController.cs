/*
 * Turns one Rewired player's input into actions on a Level: undo with accelerating auto-repeat,
 * character switching and picking, reset, a developer skip, and grid moves. Update must run each
 * frame; it polls the discretizer, whose OnDirectionInput and OnDirectionInputEnd events deliver
 * movement, and then reads the buttons. A direction press records the held horizontal or vertical
 * input and, while a move is still animating, either skips to the end of the turn or queues the
 * direction. TryContinueMove later plays the queue first, then the held inputs. The undo, reset
 * and character commands clear queued and held directions before acting, unless they return early.
 */
using CalmeTec;
using Rewired;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

public class LevelPlayerController
{
    public Player Player { get; private set; }
    private Level Level;

    //
    // Game variables
    //

    [NonSerialized]
    public Character HoverCharacter;

    //
    // Continuous movement variables
    //

    private Vector2Int CurrentHorizontalMoveInput;
    private Vector2Int CurrentVerticalMoveInput;
    /// <summary>
    /// True when the latest press was horizontal; decides which axis TryContinueMove uses when both
    /// axes are held.
    /// </summary>
    private bool PrioritizeHorizontalMove;

    /// <summary>
    /// Directions pressed while a move was still animating, kept in press order; TryContinueMove
    /// consumes them from the front, and OnDirectionInput stops adding at MaxQueuedInputs.
    /// </summary>
    private List<Vector2Int> QueuedInputs;
    
    private InputAxisDiscretizer Discretizer;

    //
    // Configurable values
    //

    private float MinMoveProgressToSkipToNextMove = 0.8f;
    /// <summary>
    /// Thresholds on the current move's progress: above MinMoveProgressToSkipToNextMove a new press
    /// ends the turn at once, and above MinMoveProgressToQueueInput (but not above the skip
    /// threshold) it is queued. The constructor overwrites both defaults; with these defaults, any
    /// non-negative progress up to 0.8 would queue.
    /// </summary>
    private float MinMoveProgressToQueueInput = -0.1F;
    private int MaxQueuedInputs;

    public bool UndoRepeatEnabled = true;

    // Internal realtime undo state
    private float UndoTimer;
    /// <summary>
    /// UndoTimer counts seconds the Undo button has been held since its press; NextUndoTime is the
    /// timer value at which the next repeated undo fires.
    /// </summary>
    private float NextUndoTime;

    public LevelPlayerController(Player player, Level level, float minMoveProgressToSkipToNextMove, float minMoveProgressToQueueInput, int maxQueuedInputs)
    {
        this.Player = player;
        QueuedInputs = new List<Vector2Int>();

        this.Level = level;
        this.MinMoveProgressToSkipToNextMove = minMoveProgressToSkipToNextMove;
        this.MinMoveProgressToQueueInput = minMoveProgressToQueueInput;
        this.MaxQueuedInputs = maxQueuedInputs;
        
        // Movement arrives only through these two events; the discretizer reads the MoveVertical
        // and MoveHorizontal axes of the same player.
        Discretizer = new InputAxisDiscretizer(Player, "MoveVertical", "MoveHorizontal", 0.6f, 0.5f);
        Discretizer.OnDirectionInput += OnDirectionInput;
        Discretizer.OnDirectionInputEnd += OnDirectionInputEnd;
    }
    
    public void Update()
    {
        Discretizer.Update();
        
        // A fresh press undoes once and schedules the first repeat 0.6 s later; holding the button
        // then repeats.
        if (Player.GetButtonDown("Undo"))
        {
            CursorManager.MarkNonPointerInputUsed(false);
            Undo();
            UndoTimer = 0;
            NextUndoTime = UndoTimer + 0.6F;
        }
        else if (Player.GetButton("Undo"))
        {
            UndoTimer += Time.deltaTime;
            
            // Repeats every 0.2 s of hold, every 0.1 s after 3 s, and every 1/15 s after 7 s,
            // which at 60 fps is about every fourth frame. Clearing UndoRepeatEnabled stops only
            // the repeats, not the first undo.
            if (UndoTimer > NextUndoTime && UndoRepeatEnabled)
            {
                Undo();
                
                float repeatInterval = 0.2F;
                
                if (UndoTimer > 3.0F) { repeatInterval = 0.1F; }
                
                if (UndoTimer > 7.0F) { repeatInterval = 1.0F / 15.0F; }
                
                // Advancing from the previous deadline keeps the spacing even; the max keeps a
                // long frame from leaving the deadline behind the timer. For example, with the
                // timer at 1.5 and the old deadline at 0.8, 0.8 + 0.2 = 1.0 is already past, so
                // the next deadline becomes 1.5 + half a frame instead of firing on every
                // following frame.
                NextUndoTime = Mathf.Max(NextUndoTime + repeatInterval, UndoTimer + Time.deltaTime * 0.5F);
            }
        }

        if (Player.GetButtonDown("NextCharacter"))
            SwitchCharacter(+1);

        if (Player.GetButtonDown("PreviousCharacter"))
            SwitchCharacter(-1);

        // Buttons PickCharacter1 to PickCharacter5 map to indexes 0 to 4.
        for (int i = 1; i <= 5; ++i)
        {
            if (Player.GetButtonDown("PickCharacter" + i))
                PickCharacterByIndex(i - 1);
        }

        if (Player.GetButtonDown("ResetLevel"))
        {
            CursorManager.MarkNonPointerInputUsed(false);
            ResetLevel();
        }

        if (Singleton<GameManager>.instance != null && Singleton<GameManager>.instance.DeveloperControlsEnabled)
        {
            // Shift+U finishes the level as a developer skip, only with a GameManager whose
            // developer controls are enabled.
            if (Input.GetKeyDown(KeyCode.U) && Input.GetKey(KeyCode.LeftShift))
                Level.ReachedGoal(null, null, isDeveloperSkip: true); // Developer Mode Only
        }
    }

    //
    // Callbacks for normal button input
    //

    public void SwitchCharacter(int deltaIndex)
    {
        // Does nothing after a win; otherwise deltaIndex is passed to Level unchanged.
        if (Level.Win == true) return;

        StopContinuousMovement();
        Level.SwitchCharacter(deltaIndex);
    }

    public bool SwitchCharacter(Character ch)
    {
        // Returns false without clearing movement when the character is already selected or the
        // level is won; otherwise returns Level's result.
        if (Level.SelectedCharacter == ch || Level.Win == true) return false;

        StopContinuousMovement();
        return Level.SwitchCharacter(ch);
    }

    public bool PickCharacterByIndex(int index)
    {
        if (Level.Win == true) return false;

        StopContinuousMovement();
        return Level.PickCharacterByIndex(index);
    }

    public void Undo()
    {
        StopContinuousMovement();
        Level.Undo();
    }

    public void ResetLevel()
    {
        StopContinuousMovement();
        Level.ResetToInitial(true);
    }

    //
    // Callbacks for continuous movement input
    //

    private void TryMove(Vector2Int topDownDirection, bool continuePreviousMove)
    {
        // Moves are ignored without a selected character or after a win.
        if (Level.SelectedCharacter != null && Level.Win == false)
        {
            Level.SelectedCharacter.Mover.TryPlayerMove(Level, Level.CurrentState, topDownDirection, continuePreviousMove);
        }
    }

    public void TryContinueMove()
    {
        // Queued presses come before held directions, so taps made during an animation replay in
        // order before a held direction resumes.
        if (QueuedInputs.Count > 0)
        {
            Vector2Int topDownDirection = GetWorldDirectionFromInput(QueuedInputs[0]).ToTopDownSpace();
            TryMove(topDownDirection, continuePreviousMove: true);
            QueuedInputs.RemoveAt(0);
        }
        else if (CurrentHorizontalMoveInput != Vector2Int.zero && CurrentVerticalMoveInput != Vector2Int.zero)
        {
            // With both axes held, the axis pressed most recently wins.
            if (PrioritizeHorizontalMove)
            {
                Vector2Int topDownDirection = GetWorldDirectionFromInput(CurrentHorizontalMoveInput).ToTopDownSpace();
                TryMove(topDownDirection, continuePreviousMove: true);
            }
            else
            {
                Vector2Int topDownDirection = GetWorldDirectionFromInput(CurrentVerticalMoveInput).ToTopDownSpace();
                TryMove(topDownDirection, continuePreviousMove: true);
            }
        }
        else if (CurrentHorizontalMoveInput != Vector2Int.zero)
        {
            Vector2Int topDownDirection = GetWorldDirectionFromInput(CurrentHorizontalMoveInput).ToTopDownSpace();
            TryMove(topDownDirection, continuePreviousMove: true);
        }
        else if (CurrentVerticalMoveInput != Vector2Int.zero)
        {
            Vector2Int topDownDirection = GetWorldDirectionFromInput(CurrentVerticalMoveInput).ToTopDownSpace();
            TryMove(topDownDirection, continuePreviousMove: true);
        }
    }

    public SequenceableAction GetContinueMoveAction()
    {
        return new ContinueMoveAction(this);
    }

    //
    // Movement input
    //

    private Vector3Int GetWorldDirectionFromInput(Vector2Int inputDirection)
    {
        // The 2D input is laid on the XZ plane (y becomes z) and turned into a world cardinal
        // direction relative to the GameManager camera, so a GameManager instance must be present
        // here.
        return GroundPlane.CameraRelativeDirectionToWorldCardinalDirection(new Vector3(inputDirection.x, 0.0F, inputDirection.y), Singleton<GameManager>.instance.Camera);
    }
    
    void OnDirectionInput(Vector2Int direction)
    {
        CursorManager.MarkNonPointerInputUsed(Singleton<GameManager>.instance != null && !Singleton<GameManager>.instance.MouseUIAlwaysOn);
        
        // A direction with y == 0 counts as horizontal, any other as vertical; the press replaces
        // the stored input of its axis and gives that axis priority.
        if (direction.y == 0)
        {
            CurrentHorizontalMoveInput = direction;
            PrioritizeHorizontalMove = true;
        }
        else
        {
            CurrentVerticalMoveInput = direction;
            PrioritizeHorizontalMove = false;
        }

        if (Level.IsTurnInProgress == true && Level.LastSuccessfulPlayerMoveAction != null && Level.LastSuccessfulPlayerMoveAction.Progress < 1.0F)
        {
            // Go to the end of the turn, then continue moving from there

            if (Level.LastSuccessfulPlayerMoveAction.Progress > MinMoveProgressToSkipToNextMove)
            {
                // Late in the animation the turn is finished at once; if presses are already
                // queued, the oldest plays now and this one goes to the back, keeping press order.
                Level.SkipToEndOfTurn();

                if (QueuedInputs.Count > 0)
                {
                    TryContinueMove();
                    QueuedInputs.Add(direction);
                    return;
                }
            }
            else if (Level.LastSuccessfulPlayerMoveAction.Progress > MinMoveProgressToQueueInput)
            {
                // Earlier in the animation the press is queued, and dropped once the queue is
                // full; at or below both thresholds nothing is queued.
                if (QueuedInputs.Count < MaxQueuedInputs)
                    QueuedInputs.Add(direction);
            }
        }
        
        // Also reached after a skip with an empty queue; if the skip ended the turn, the press is
        // tried below as a fresh move rather than a continuation.
        if (Level.IsTurnInProgress == true)
        {
            // If still not ready for next turn, then don't attempt to move
            return;
        }

        Vector2Int topDownDirection = GetWorldDirectionFromInput(direction).ToTopDownSpace();
        TryMove(topDownDirection, continuePreviousMove: false);
    }

    void OnDirectionInputEnd(Vector2Int direction)
    {
        // Clears an axis only if the released direction is the one stored for it: press left, then
        // right, release left, and right stays held.
        if (direction == CurrentHorizontalMoveInput)
        {
            CurrentHorizontalMoveInput = Vector2Int.zero;
        }

        if (direction == CurrentVerticalMoveInput)
        {
            CurrentVerticalMoveInput = Vector2Int.zero;
        }
    }

    void StopContinuousMovement()
    {
        // Drops queued and held directions so a command that changes the level or the selected
        // character does not replay them afterwards.
        QueuedInputs.Clear();
        
        CurrentHorizontalMoveInput = Vector2Int.zero;
        CurrentVerticalMoveInput = Vector2Int.zero;
    }

}
