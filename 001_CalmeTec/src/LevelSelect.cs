/*
 * Drives the level-select screen, a row of worlds the player pages through one at a time. Start
 * adds an ActionSequencer, waits for the game manager and scene stack if needed, then Init numbers
 * and lays out the worlds, initializes every node and world, refreshes unlock state and enters the
 * saved or last unlocked world. TrySelectWorld moves all world offsets, switches the visible root,
 * fixes up selection and queues unlock animations on track 0 ending at an "UnlocksComplete"
 * marker. A separate coroutine swaps the background scene behind a fader when the current world's
 * background differs from the loaded one.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using CalmeTec;
using NaughtyAttributes;
using Rewired;

public class LevelSelect : UnlockGraph
{
    [SerializeField]
    private SceneReference TitleScreen;

    [SerializeField]
    [ReorderableList]
    private List<LevelSelectWorld> _Worlds;

    [SerializeField]
    private UIFaderController BackgroundBlackCover;

    private LazyInitComponent<UIWindow> _UIWindow;
    /// <summary>
    /// The UIWindow component is looked up lazily on first use through the wrapper.
    /// </summary>
    private UIWindow UIWindow => _UIWindow.Get(this);

    /// <summary>
    /// Returns null when the list is missing or the index lies past its end.
    /// </summary>
    public LevelSelectWorld CurrentWorld
    {
        get
        {
            if(_Worlds == null || _Worlds.Count <= CurrentWorldIndex)
            {
                return null;
            }

            return _Worlds[CurrentWorldIndex];
        }
    }

    private int CurrentWorldIndex;
    private string CurrentBackgroundScene;

    private LazyInitRewiredPlayer _Player;
    private Player Player => _Player.Get();

    public void Start()
    {
        // The sequencer must exist before Init, because Init calls OnEnter and TrySelectWorld,
        // which use it.
        UnlockActionSequencer = gameObject.AddComponent<ActionSequencer>();

        if (Singleton<GameManager>.instance == null)
        {
            StartCoroutine(InitOnGameManagerInit());
        }
        else
        {
            Init();
        }
    }

    public ActionSequencer UnlockActionSequencer { get; private set; }

    public void OnEnter()
    {
        int selectOnEnter = Singleton<GameManager>.instance.CurrentLevelSelectWorld;

        // A stored value of -1 means no world was remembered; the loop keeps overwriting, so the
        // last unlocked world wins (worlds 0 and 1 unlocked and 2 locked gives 1).
        if (selectOnEnter == -1)
        {
            int iter = 0;
            foreach (var candidate in _Worlds)
            {
                if (candidate.Unlocked)
                {
                    selectOnEnter = iter;
                }

                ++iter;
            }
        }

        // If the chosen world is locked or out of range, CurrentWorldIndex keeps its prior value,
        // which is 0 on first entry.
        TrySelectWorld(selectOnEnter, selectLastLevelButton:false);

        var world = _Worlds[CurrentWorldIndex];
        bool selectedLevelInProgress = false;

        // The level whose scene matches the most recently played level gets focus; otherwise the
        // world's default entry button does.
        foreach (var level in world.Levels)
        {
            if(level.Scene.ScenePath == LevelSceneInStack.LatestLevelScenePath)
            {
                UIWindow.Select(level.gameObject, UISelectable.SelectReason.Default);
                selectedLevelInProgress = true;
            }
        }

        if(!selectedLevelInProgress)
        {
            UIWindow.Select(world.GetSelectedButtonOnWorldEnter(), UISelectable.SelectReason.Default);
        }

        // Records this scene's path in the game manager.
        Singleton<GameManager>.instance.LevelSelectScene.ScenePath = gameObject.scene.path;
        MusicPlayer.FirstInstance?.Play("levelselect");
    }

    /// <summary>
    /// Queue order on track 0: an optional 0.8 second wait, the current world's unlock animations,
    /// completion animations of all worlds, then their become-unlocked animations, closed by the
    /// "UnlocksComplete" sync marker.
    /// </summary>
    private void ScheduleUnlockAnimations(bool waitFirst = true)
    {
        if(waitFirst)
        {
            UnlockActionSequencer.QueueWaitWithDuration(0, 0.8f, true);
        }

        _Worlds[CurrentWorldIndex].ScheduleUnlockAnimations();
        foreach (var world in _Worlds)
        {
            world.TryScheduleCompleteAnimation();
        }

        foreach (var world in _Worlds)
        {
            world.ScheduleBecomeUnlocked();
        }

        UnlockActionSequencer.SyncTrack(0, "UnlocksComplete");
    }

    private IEnumerator InitOnGameManagerInit()
    {
        // Both the game manager and the scene stack must exist before Init.
        while (Singleton<GameManager>.instance == null || SceneStack.Instance == null)
        {
            yield return null;
        }

        Init();
    }

    private void Init()
    {
        int worldIndex = 0;
        foreach (var world in _Worlds)
        {
            world.WorldIndex = worldIndex;
            // The world at index i starts offset by i along x, and all roots start hidden until a
            // world is selected.
            world.SetTransformOffset(new Vector2(worldIndex, 0));
            world.TransformRoot.gameObject.SetActive(false);

            ++worldIndex;
        }

        // Passing true includes nodes on inactive objects, which matters because the world roots
        // were just deactivated.
        LevelSelectNode[] allNodes = GetComponentsInChildren<LevelSelectNode>(true);
        foreach (var node in allNodes)
        {
            node.Init();
        }

        foreach (var world in _Worlds)
        {
            world.Init();
        }
  
        UpdateState();
        OnEnter();

        // Background swapping is skipped during automated tests.
        if(!Singleton<GameManager>.instance.RunAutoTest)
        {
            StartCoroutine(ReplaceBackgroundWhenNeeded());
        }
    }

    private void UpdateState()
    {
        foreach(var world in _Worlds)
        {
            world.UpdateState();
        }
    }

    public bool NextWorld()
    {
        return TrySelectWorld(CurrentWorldIndex + 1, selectLastLevelButton: false);
    }

    public bool PreviousWorld()
    {
        return TrySelectWorld(CurrentWorldIndex - 1, selectLastLevelButton: true);
    }

    public bool TrySelectWorld(int newIndex, bool selectLastLevelButton = false)
    {
        if (newIndex < 0 || newIndex >= _Worlds.Count)
        {
            return false;
        }

        if (!_Worlds[newIndex].Unlocked)
        {
            return false;
        }

        // Pending unlock animations are fast-forwarded to the marker before the view changes.
        UnlockActionSequencer.SkipToNextSyncMarker(0, "UnlocksComplete");
        _Worlds[CurrentWorldIndex].TransformRoot.gameObject.SetActive(false);

        CurrentWorldIndex = newIndex;
        Singleton<GameManager>.instance.CurrentLevelSelectWorld = CurrentWorldIndex;

        int iter = 0;
        foreach (var otherWorld in _Worlds)
        {
            // Offsets are relative to the selected world: with world 2 selected, world 0 sits at
            // -2, world 2 at 0 and world 3 at 1.
            otherWorld.SetTransformOffset(new Vector2(iter - CurrentWorldIndex, 0));
            ++iter;
        }

        var world = _Worlds[CurrentWorldIndex];
        world.TransformRoot.gameObject.SetActive(true);

        // The current selection is kept unless nothing is selected or the selected object was
        // hidden with the old world's root; going back selects the last level button.
        if(EventSystem.current.currentSelectedGameObject == null || !EventSystem.current.currentSelectedGameObject.activeInHierarchy)
        {
            var obj = world.GetSelectedButtonOnWorldEnter(selectLastLevelButton);
            if (obj != null)
            {
                UISelectable.Select(obj, UISelectable.SelectReason.UserAction);
            }
        }

        ScheduleUnlockAnimations();

        // Only the first background is loaded here; later changes are handled by
        // ReplaceBackgroundWhenNeeded.
        if (CalmeTec.SceneStack.Instance != null && !string.IsNullOrEmpty(CurrentWorld.BackgroundScene) &&
            string.IsNullOrEmpty(CurrentBackgroundScene))
        {
            CalmeTec.SceneStack.Instance.LoadSceneAtTop(CurrentWorld.BackgroundScene);
            CurrentBackgroundScene = CurrentWorld.BackgroundScene;
        }

        return true;
    }

    private IEnumerator ReplaceBackgroundWhenNeeded()
    {
        while (true)
        {
            // This idles until a background is loaded and differs from the current world's.
            while (string.IsNullOrEmpty(this.CurrentBackgroundScene) || CurrentWorld == null || this.CurrentBackgroundScene == CurrentWorld.BackgroundScene)
            {
                yield return null;
            }

            if (BackgroundBlackCover != null)
            {
                BackgroundBlackCover.RequestShowFader(0.8f, this);
                // The replacement waits for the black cover to be fully opaque, so the swap is
                // hidden.
                while (BackgroundBlackCover.FadeT < 1.0f)
                {
                    yield return null;
                }
            }

            while (SceneStack.Instance.IsAnySceneLoading)
            {
                yield return null;
            }

            // The loop re-checks against the latest CurrentWorld, so a world change during the
            // swap triggers another replace before the fade out.
            while (this.CurrentBackgroundScene != CurrentWorld.BackgroundScene)
            {
                while (SceneStack.Instance.IsAnySceneLoading)
                {
                    yield return null;
                }

                if (SceneStack.Instance.ReplaceScene(this.CurrentBackgroundScene, CurrentWorld.BackgroundScene))
                {
                    this.CurrentBackgroundScene = CurrentWorld.BackgroundScene;
                }

                yield return null;
                while (SceneStack.Instance.IsAnySceneLoading)
                {
                    yield return null;
                }
            }

            if (BackgroundBlackCover != null)
            {
                BackgroundBlackCover.RequestHideFader(0.8f, this);
            }
        }
    }

    public void ExitToTitle()
    {
        if(TitleScreen != null)
        {
            SceneStack.Instance?.TransitionToScene(TitleScreen);
        }
    }

    private void Update()
    {
        if(Player != null && Player.GetButtonDown("Back"))
        {
            ExitToTitle();
        }

        // Developer shortcut Ctrl+U unlocks the focused level's completion target, or marks every
        // level in the current world complete and jumps the animation track to its end.
        if (Singleton<GameManager>.instance != null && Singleton<GameManager>.instance.DeveloperControlsEnabled && Input.GetKeyDown(KeyCode.U) && Input.GetKey(KeyCode.LeftControl))
        {
            if(EventSystem.current.currentSelectedGameObject != null && EventSystem.current.currentSelectedGameObject.GetComponentInParent<LevelSelectLevel>())
            {
                UnlockManager.Unlock(EventSystem.current.currentSelectedGameObject.GetComponentInParent<LevelSelectLevel>()._UnlockOnComplete);
                UpdateState();
                ScheduleUnlockAnimations(waitFirst: false);
            }
            else
            {
                _Worlds[CurrentWorldIndex].MarkAllLevelsComplete();
                UpdateState();
                ScheduleUnlockAnimations(waitFirst: false);
                UnlockActionSequencer.SkipToEnd(0);
            }
        }
    }
}
