/*
 * Drives one world page of the level select. It gathers the level and node components under its
 * parent RectTransform, colours and labels them, and works out whether the world is unlocked and
 * complete. It queues unlock, reveal and completion animations onto the owning LevelSelect's
 * UnlockActionSequencer. Per-world "animation played" flags live in dictionaries on
 * GameManager.instance keyed by WorldIndex, so they outlast this object. The expected order is
 * Init, then UpdateState, then the scheduling methods, because UpdateState seeds those entries and
 * computes AllLevelsComplete.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using UnityEngine;
using CalmeTec;

[ExecuteAlways]
public class LevelSelectWorld : MonoBehaviour
{
    LazyInitComponentInParent<LevelSelect> _LevelSelect;
    public LevelSelect LevelSelect => _LevelSelect.Get(this);

    [NonSerialized]
    public int WorldIndex = -1;

    private LazyInitReference<RectTransform> _TransformRoot;
    /// <summary>
    /// The root is this object's parent, not the object itself. Levels and nodes are searched under
    /// it, and SetTransformOffset moves it.
    /// </summary>
    public RectTransform TransformRoot => _TransformRoot.Get(() =>
    {
        return transform.parent as RectTransform;
    });

    public bool Unlocked { get; private set; }

    /// <summary>
    /// Reads false when GameManager.instance is missing or has no entry for WorldIndex. The setter
    /// writes the entry directly and needs GameManager.instance.
    /// </summary>
    public bool HasUnlockAnimationPlayed
    {
        get => GameManager.instance != null && GameManager.instance.HasWorldUnlockAnimationPlayed.ContainsKey(WorldIndex) && GameManager.instance.HasWorldUnlockAnimationPlayed[WorldIndex];
        private set => GameManager.instance.HasWorldUnlockAnimationPlayed[WorldIndex] = value;
    }

    [SerializeField] SceneReference _BackgroundScene;
    public SceneReference BackgroundScene => _BackgroundScene;

    [SerializeField] LevelSelectLevel _FirstLevel;
    [SerializeField] GameObject ActivateWhenUnhidingSpecialLevels;
    [SerializeField] string _WorldName;
    [SerializeField] Color _ButtonBackgroundColor;
    [SerializeField] TMPro.TMP_Text WorldNameObject;
    [SerializeField] TMPro.TMP_Text WorldNumberObject;
    [SerializeField] LevelSelectWorldButton SelectWorldButton;

    bool AllLevelsComplete;

    [NonSerialized] List<LevelSelectLevel> _Levels;
    [NonSerialized] List<LevelSelectNode> _Nodes;

    internal void ScheduleUnlockAnimations()
    {
        foreach (LevelSelectNode node in Nodes)
        {
            node.ScheduleUnlockAnimations();
        }
    }

    /// <summary>
    /// Sequencer step that marks the world's unlock animation as played and starts the select-world
    /// button's unlock effect. It reports complete once started and either the button's two-second
    /// fade has finished or there is no button.
    /// </summary>
    class ShowSelectWorldButtonAction : SequenceableAction
    {
        LevelSelectWorld World;
        bool IsStarted;

        public ShowSelectWorldButtonAction(LevelSelectWorld world)
        {
            World = world;
        }

        public bool IsComplete => IsStarted && (World.SelectWorldButton == null || World.SelectWorldButton.HasUnlockAnimationCompleted);

        public bool SkipToEnd()
        {
            return true;
        }

        public void StartAction(bool calledAtSkip)
        {
            // The flag is set before the effect starts, so a later ScheduleBecomeUnlocked does not
            // queue it again.
            World.HasUnlockAnimationPlayed = true;
            if (World.SelectWorldButton != null)
            {
                World.SelectWorldButton.PlayUnlockAnimation();
            }
            IsStarted = true;
        }
    }

    /// <summary>
    /// Bundles a show action for every node whose visible animation has not played, plus activation
    /// of the optional object, into one group queued at 0. Nothing is queued when the group would
    /// be empty.
    /// </summary>
    internal void ScheduleUnhideSpecialLevels()
    {
        List<SequenceableAction> actions = new List<SequenceableAction>();
        foreach (LevelSelectNode node in Nodes)
        {
            if (!node.HasBecomeVisibleAnimationPlayed)
            {
                actions.Add(new LevelSelectNode.LevelNodeShowAction(node));
            }
        }
        if (ActivateWhenUnhidingSpecialLevels != null)
        {
            actions.Add(new SetActiveAction(ActivateWhenUnhidingSpecialLevels));
        }
        if (actions.Count > 0)
        {
            LevelSelect.UnlockActionSequencer.QueueAction(0, new SequenceableActionGroup(actions));
        }
    }

    /// <summary>
    /// With selectLastLevelButton, returns the button of the first node in hierarchy order that
    /// unlocks a level in the next world. Otherwise, or when no such node exists, it returns the
    /// first level's button, or null without a first level.
    /// </summary>
    public GameObject GetSelectedButtonOnWorldEnter(bool selectLastLevelButton = false)
    {
        if (selectLastLevelButton)
        {
            foreach (LevelSelectNode node in Nodes)
            {
                if (node.UnlocksLevelInNextWorld)
                {
                    return node.GetComponentInChildren<UnityEngine.UI.Button>().gameObject;
                }
            }
        }
        return _FirstLevel?.GetComponentInChildren<UnityEngine.UI.Button>().gameObject;
    }

    /// <summary>
    /// Picks the unlocked level with the lowest LevelNumber whose on-complete condition is still
    /// Locked. For qualifying levels numbered 4 and 2 it returns level 2, and it returns null when
    /// none qualify. On a tie the earlier level is kept, because the comparison is strict.
    /// </summary>
    public LevelSelectLevel FirstUnlockedUncompletedLevel
    {
        get
        {
            int minNumber = int.MaxValue;
            LevelSelectLevel firstUnlockedUncompletedLevel = null;
            foreach (var level in Levels)
            {
                int number = level.LevelNumber;
                if (level.IsUnlocked &&
                    level.UnlockOnCompleteState == UnlockCondition.State.Locked &&
                    number < minNumber)
                {
                    minNumber = number;
                    firstUnlockedUncompletedLevel = level;
                }
            }
            return firstUnlockedUncompletedLevel;
        }
    }

    /// <summary>
    /// Includes inactive children. Before Init, each access searches the hierarchy again and
    /// returns a new list.
    /// </summary>
    public List<LevelSelectLevel> Levels
    {
        get => _Levels ?? TransformRoot.GetComponentsInChildren<LevelSelectLevel>(true).ToList();
    }

    public List<LevelSelectNode> Nodes
    {
        get => _Nodes ?? TransformRoot.GetComponentsInChildren<LevelSelectNode>(true).ToList();
    }

    void Update()
    {
        if (!Application.IsPlaying(this))
        {
            if (SelectWorldButton != null)
            {
                SelectWorldButton.SetBackgroundColor(_ButtonBackgroundColor);
            }
        }
    }

    /// <summary>
    /// WorldIndex must be set first, since it feeds both the button number and the label.
    /// </summary>
    public void Init()
    {
        _Levels = TransformRoot.GetComponentsInChildren<LevelSelectLevel>(true).ToList();
        _Nodes = TransformRoot.GetComponentsInChildren<LevelSelectNode>(true).ToList();
        foreach (LevelSelectNode node in _Nodes)
        {
            node.SetBackgroundColor(_ButtonBackgroundColor);
        }
        if (SelectWorldButton != null)
        {
            SelectWorldButton.SetBackgroundColor(_ButtonBackgroundColor);
            SelectWorldButton.SetWorldNumber(LevelSelect, WorldIndex + 1);
        }
        WorldNameObject.SetText(_WorldName);
        WorldNumberObject.SetText($"World {(WorldIndex + 1)}");
    }

    public void UpdateState()
    {
        // A world without a first level counts as unlocked.
        bool unlocked = true;
        if (_FirstLevel != null)
        {
            if (!_FirstLevel.IsUnlocked)
            {
                unlocked = false;
            }
        }
        Unlocked = unlocked;
        // Seeded only once per index. A world already unlocked when first seen counts as having
        // played its animation. A world seen while locked gets false, so ScheduleBecomeUnlocked
        // animates it once it unlocks.
        if (!GameManager.instance.HasWorldUnlockAnimationPlayed.ContainsKey(WorldIndex))
        {
            GameManager.instance.HasWorldUnlockAnimationPlayed[WorldIndex] = Unlocked;
        }

        UnlockGraphNode.UpdateGraphState(Nodes);

        // Handle unlocking special levels
        bool unlockedSpecialLevel = false;
        foreach (var level in Levels)
        {
            // Any such level in the PreviouslyUnlocked or ReUnlocked state makes the reveal below
            // instant, instead of the animated path in ScheduleUnhideSpecialLevels.
            if (level.UnlocksLevelInNextWorld || level.UnhidesSpecialLevels)
            {
                if (level.UnlockOnCompleteState == UnlockCondition.State.PreviouslyUnlocked ||
                    level.UnlockOnCompleteState == UnlockCondition.State.ReUnlocked)
                {
                    unlockedSpecialLevel = true;
                }
            }
        }
        if (unlockedSpecialLevel)
        {
            // Super set nodes become visible and actual levels become enabled if we unlocked them
            // on the previous play session.
            foreach (var node in Nodes)
            {
                if (!node.HasBecomeVisibleAnimationPlayed)
                {
                    node.BecomeVisibleInstant();
                }
            }
            if (ActivateWhenUnhidingSpecialLevels != null)
            {
                ActivateWhenUnhidingSpecialLevels.SetActive(true);
            }
        }

        // Handle select world button
        AllLevelsComplete = true;
        // Any level still Locked clears the flag, so a world with no levels counts as complete.
        foreach (var level in Levels)
        {
            if (level.UnlockOnCompleteState == UnlockCondition.State.Locked)
            {
                AllLevelsComplete = false;
            }
        }
        if (SelectWorldButton != null)
        {
            // The button's unlocked look follows the played flag rather than Unlocked. A newly
            // unlocked world therefore looks locked until its queued action starts.
            SelectWorldButton.SetUnlocked(HasUnlockAnimationPlayed);
            SelectWorldButton.UpdateState(WorldIndex, AllLevelsComplete);
        }
    }

    public void ScheduleBecomeUnlocked()
    {
        if (this.Unlocked && !HasUnlockAnimationPlayed)
        {
            LevelSelect.UnlockActionSequencer.QueueAction(0, new ShowSelectWorldButtonAction(this));
        }
    }

    /// <summary>
    /// Reads AllLevelsComplete and the dictionary entry seeded through the button's UpdateState, so
    /// UpdateState must run first. The flag is set before queuing, so the effect and its two-second
    /// wait are queued once per world.
    /// </summary>
    public void TryScheduleCompleteAnimation()
    {
        if (SelectWorldButton != null && AllLevelsComplete && !GameManager.instance.HasWorldCompleteAnimationPlayed[WorldIndex])
        {
            GameManager.instance.HasWorldCompleteAnimationPlayed[WorldIndex] = true;
            LevelSelect.UnlockActionSequencer.QueueAction(0, new LevelSelectWorldButton.WorldCompleteAction(SelectWorldButton));
            LevelSelect.UnlockActionSequencer.QueueWaitWithDuration(0, 2.0f, true);
        }
    }

    public void PreviousWorld()
    {
        LevelSelect.PreviousWorld();
    }

    public void NextWorld()
    {
        LevelSelect.NextWorld();
    }

    /// <summary>
    /// Shifts the anchors by whole parent sizes. An offset of (1, 0) gives anchorMin (1, 0) and
    /// anchorMax (2, 1), placing the page one width to the right.
    /// </summary>
    public void SetTransformOffset(Vector2 offset)
    {
        if (TransformRoot != null)
        {
            TransformRoot.anchorMin = new Vector2(0 + offset.x, 0 + offset.y);
            TransformRoot.anchorMax = new Vector2(1 + offset.x, 1 + offset.y);
        }
    }

    /// <summary>
    /// Unlocks each level's on-complete condition. This world's own state reflects it only after
    /// the next UpdateState.
    /// </summary>
    public void MarkAllLevelsComplete()
    {
        foreach (var level in Levels)
        {
            UnlockManager.Unlock(level._UnlockOnComplete);
        }
    }
}
