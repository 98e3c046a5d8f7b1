/*
 * A goal that checks after each move whether a qualifying character stands in its pivot cell. A
 * character qualifies if it has a PlayMusicWhenGoalReached component or carries any tag in
 * CharacterTags. On a match, the character's state and the level state are marked reached, and a
 * GoalReachedAction is returned; it unlocks UnlockOnReached and asks the Level to celebrate with
 * the director and music. IsReached runs the same search with a null state, so nothing is written.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using CalmeTec;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Playables;

public class Goal : LevelObject, AfterMoveReaction
{
    [SerializeField, ReorderableList] List<GameplayTag> CharacterTags;
    [SerializeField] UnlockCondition UnlockOnReached;
    [SerializeField] PlayableDirector CelebrationDirector;

    protected override void Awake()
    {
        base.Awake();

        // An unset list becomes empty, so only characters with the music component can trigger the
        // goal.
        if (CharacterTags == null)
            CharacterTags = new List<GameplayTag>();
    }

    public static bool IsGoal(Grid3IntBox obj)
    {
        return obj.GetComponent<Goal>() != null;
    }
    
    bool CharacterTriggersGoal(Grid3IntBox obj)
    {
        var character = obj as Character;
        if (character == null)
            return false;

        // The music component alone qualifies, whatever the character's tags.
        if (character.GetComponent<PlayMusicWhenGoalReached>())
            return true;
            
        foreach (var tag in CharacterTags)
        {
            if (character.GameplayTags.Contains(tag))
                return true;
        }
        return false;
    }

    public bool IsReached()
    {
        PlayMusicWhenGoalReached dummy;
        return MarkReachedInState(null, out dummy);
    }

    public bool MarkReachedInState(LevelState state, out PlayMusicWhenGoalReached musicToPlay)
    {
        // Only the first matching object is used; the method returns inside the loop.
        foreach (var gridBox in Level.GetObjectsContainingInclusive(GridPivot, CharacterTriggersGoal))
        {
            if (state != null)
            {
                (state.GetStateForObject(gridBox as Character) as CharacterState).GoalReached = true;
                // Stores the Goal object itself on the level state, alongside the character's bool
                // flag.
                state.GoalReached = this;
            }

            musicToPlay = gridBox.GetComponent<PlayMusicWhenGoalReached>();
            return true;
        }

        musicToPlay = null;
        return false;
    }

    class GoalReachedAction : SequenceableAction
    {
        Goal Goal;
        PlayMusicWhenGoalReached MusicToPlay;
        public bool IsComplete { get; private set; }
        
        public GoalReachedAction(Goal goal, PlayMusicWhenGoalReached musicToPlay)
        {
            this.Goal = goal;
            MusicToPlay = musicToPlay;
        }
        
        public void StartAction(bool calledAtSkip)
        {
            // The unlock runs before the celebration starts.
            UnlockManager.Unlock(Goal.UnlockOnReached);
            Goal.Level.ReachedGoal(Goal.CelebrationDirector, MusicToPlay);
            IsComplete = true;
        }

        public bool SkipToEnd()
        {
            // Skipping does nothing, so the unlock and the celebration happen only in StartAction.
            return true;
        }
    }

    public SequenceableAction ComputeAfterMoveAction(LevelState startState, LevelState endState)
    {
        PlayMusicWhenGoalReached musicToPlay;
        if (MarkReachedInState(endState, out musicToPlay))
            return new GoalReachedAction(this, musicToPlay);
        return null;
    }
}
