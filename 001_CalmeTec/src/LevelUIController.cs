/*
 * Drives the in-level interface of one level scene: the level-name intro, pause menu, level end
 * screen, undo notification and the mixer snapshots that go with them. OnLevelStart binds the
 * level and fills texts, and Update polls pause and submit input and toggles the pointer UI. Undo,
 * reset and pause reach the level through PlayerController, which resolves LastInitializedLevel
 * and returns null once the level is won. PauseMenuActive, LevelEndMenuActive and the easers'
 * transition flags are shared state that blocks re-entry and makes up LevelControlsBlocked.
 * Leaving goes through GameManager.TransitionOutFromLevelScene, whose callback resets the menus.
 */
using CalmeTec;
using System.Collections;
using System.Collections.Generic;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

[RequireComponent(typeof(UIContainer))]
public class LevelUIController : MonoBehaviour
{
    //
    // Inspector variables
    //
    
    [SerializeField] UIFaderController InLevelMenuFader;
    [SerializeField] UIFullscreenEaser PauseMenu;
    [SerializeField] UISelectable SelectOnMenuEnter;
    [SerializeField] AudioMixerSnapshot MixerWhenInMenu;
    [SerializeField] AudioMixerSnapshot MixerDefault;
    [SerializeField] UIFullscreenEaser _LevelEndUI;
    [SerializeField] bool LevelEndUIIsForAnalytics = true;
    /// <summary>
    /// The current level's OverrideLevelEndUI takes precedence over the serialized end screen;
    /// every level-end path reads this property.
    /// </summary>
    UIFullscreenEaser LevelEndUI
    {
        get
        {
            if (CurrentLevel != null && CurrentLevel.OverrideLevelEndUI != null)
            {
                return CurrentLevel.OverrideLevelEndUI;
            }

            return _LevelEndUI;
        }
    }
    [SerializeField] SceneReference Options;
    [SerializeField] SceneReference Controls;
    [SerializeField] UIFullscreenEaser LevelIntroEaser;
    [SerializeField] UIFullscreenEaser UndoNotifyEaser;
    [SerializeField] GameObject InLevelPointerUI;
    
    [SerializeField] SoundVariants LevelEndSound;
    AudioSourcePlayer.PlayingSound PlayingLevelEndSound;
    
    LazyInitRewiredPlayer _Player;
    
    LazyInitComponent<UIContainer> _UIContainer;
    
    bool ExitWithButtonPressAllowed = false;
    
    [SerializeField] GameObject DebugOnlyMenu;

    /// <summary>
    /// Parents are searched including inactive ones, so the windows are still found after being
    /// switched off.
    /// </summary>
    UIWindow PauseMenuUIWindow => PauseMenu == null ? null : PauseMenu.GetComponentInParent<UIWindow>(true);
    UIWindow LevelEndUIWindow => LevelEndUI == null ? null : LevelEndUI.GetComponentInParent<UIWindow>(true);

    Player Player => _Player.Get(0);
    UIContainer UIContainer => _UIContainer.Get(this);
    public bool PauseMenuActive { get; private set; } = false;
    public bool LevelEndMenuActive { get; private set; } = false;
    /// <summary>
    /// True while either easer is animating; pause toggling and the pause-menu button handlers
    /// refuse input while it holds.
    /// </summary>
    public bool MenuTransitionInProgress
    {
        get
        {
            return (LevelEndUI != null && LevelEndUI.TransitionInProgress) ||
                   (PauseMenu != null && PauseMenu.TransitionInProgress);
        }
    }

    /// <summary>
    /// Added in Awake on this object; Update skips it ahead to its next SkippableEnd sync marker on
    /// submit.
    /// </summary>
    ActionSequencer UIActionSequencer;

    public bool IntroInProgress { get; private set; }

    Level CurrentLevel;

    //
    // Level flow
    //

    void Awake()
    {
        // The debug-only menu is shown only when Debug.isDebugBuild is true.
        DebugOnlyMenu?.SetActive(UnityEngine.Debug.isDebugBuild);
        UIActionSequencer = gameObject.AddComponent<ActionSequencer>();
    }

    public void OnLevelStart(Level level, LevelMetadata metadata)
    {
        CurrentLevel = level;

        // Text is "number name" from the metadata and stays empty without it; the intro plays only
        // for non-blank text, so a level without metadata gets no intro.
        string text = "";
        if(metadata != null)
        {
            text = metadata.VisibleLevelNumber + " " + metadata.VisibleName;
        }

        UIContainer.SetText("LevelName", text);
        UIContainer.SetText("LevelNameInIntro", text);

        string sceneName = "";
        if (level != null)
        {
            sceneName = level.gameObject.scene.name;
        }

        UIContainer.SetText("SceneName", sceneName);

        // The level end window starts switched off; EnterLevelEndUI switches it on.
        if (LevelEndUIWindow != null)
        {
            LevelEndUIWindow.gameObject.SetActive(false);
        }

        UndoNotifyEaser?.SetEasedOut();

        if (string.IsNullOrWhiteSpace(text) == false) StartCoroutine(LevelIntro());
    }

    /// <summary>
    /// Realtime waits keep this independent of Time.timeScale: after two frames the intro shows for
    /// 3 s, eases out over 0.7 s, and IntroInProgress clears about 3.7 s after the start.
    /// </summary>
    public IEnumerator LevelIntro()
    {
        IntroInProgress = true;

        LevelIntroEaser?.SetEasedIn();
        
        // Wait for UI container
        yield return null;
        
        // Wait for needed layout setup
        yield return null;
        
        yield return new WaitForSecondsRealtime(3.0F);
        LevelIntroEaser?.AnimateEaseOut(0.7F);

        yield return new WaitForSecondsRealtime(0.7F);

        IntroInProgress = false;
    }

    public void ShowUndoNotification()
    {
        UndoNotifyEaser?.AnimateEaseIn(0.5F);
    }

    public void HideUndoNotification()
    {
        UndoNotifyEaser?.AnimateEaseOut(0.5F);
    }

    public void OnReset()
    {
        PlayerController?.ResetLevel();
    }

    public void OnUndo()
    {
        PlayerController?.Undo();
    }

    //
    // Top Bar Button Handling
    //
    
    public void OnOptions()
    {
        if (SceneStack.Instance == null || Options == null) return;

        SceneStack.Instance.PushSceneOnTop(Options);
    }

    public void OnControls()
    {
        if (SceneStack.Instance == null || Controls == null) return;

        SceneStack.Instance.PushSceneOnTop(Controls);
    }

    public void OnTogglePauseMenu(bool pressedInPauseMenu)
    {
        // Input is ignored mid-transition, from a pause-menu button while the menu is closed, and
        // when there is no controller (no level, or the level already won).
        if (MenuTransitionInProgress) return;
        if (PauseMenuActive == false && pressedInPauseMenu) return;
        if (PlayerController == null) return;

        if (PauseMenuActive == false)
        {
            EnterPauseMenu();
        }
        else
        {
            ExitPauseMenu(false);
        }
    }

    void EnterPauseMenu()
    {
        if (PauseMenuActive || MenuTransitionInProgress) return;

        // The menu is switched off after a level end; its buttons can be selected only when active.
        if (PauseMenu != null) PauseMenu.gameObject.SetActive(true);
        // Acknowledge selection of buttons
        UISelectable.Select(SelectOnMenuEnter, UISelectable.SelectReason.UserAction);

        // Apply current transition state
        if (PauseMenu != null)
        {
            if (InLevelMenuFader != null)
            {
                InLevelMenuFader.RequestShowFader(0.6F, PauseMenu);
            }

            PauseMenu.gameObject.SetActive(true);
            // Menu, fader and mixer snapshot all use the same 0.6 s, so they change together.
            PauseMenu.AnimateEaseIn(0.6F);
        }

        TransitionToMixerSnapshot(MixerWhenInMenu, 0.6F);
        PauseMenuActive = true;
    }

    void TransitionToMixerSnapshot(AudioMixerSnapshot snapshot, float time)
    {
        MusicPlayer.FirstInstance?.TransitionToMixerSnapshot(snapshot, time);
    }

    void ExitPauseMenu(bool instant)
    {
        // An instant exit skips the transition check, so EnterLevelEndUI can close the menu even
        // while it is easing.
        if (PauseMenuActive == false || (instant == false && MenuTransitionInProgress)) return;

        // Apply current transition state
        if (PauseMenu != null)
        {
            if (InLevelMenuFader != null)
            {
                InLevelMenuFader.RequestHideFader(instant ? 0.0F : 0.6F, PauseMenu);
            }

            if (instant == true)
            {
                PauseMenu.SetEasedOut();
            }
            else
            {
                PauseMenu.AnimateEaseOut(0.6F);
            }
        }

        TransitionToMixerSnapshot(MixerDefault, instant ? 0.1F : 0.6F); // Mixer uses "set value to current value" trick with 0.1s to not allow instant switches
        PauseMenuActive = false;

        // Notifies the level's listeners once gameplay is unpaused.
        CurrentLevel?.OnGameplayStateOrSelectedCharacterOrOptionsChanged.Invoke();
    }

    static void SetMenuDrawerPosition(RectTransform menuFullscreenRect, float fadeOutT, Vector2Int direction)
    {
        if (menuFullscreenRect == null) return;

        menuFullscreenRect.anchorMin = new Vector2(0.0F + (fadeOutT * direction.x), 0.0F + (fadeOutT * direction.y));
        menuFullscreenRect.anchorMax = new Vector2(1.0F + (fadeOutT * direction.x), 1.0F + (fadeOutT * direction.y));
    }

    public void OnExitToLevelSelect(bool pressedInPauseMenu)
    {
        // The guard applies only to pause-menu buttons; calls from code or the level end screen
        // pass false and exit whenever a GameManager exists.
        if ((MenuTransitionInProgress || PauseMenuActive == false) && pressedInPauseMenu) return;
        if (Singleton<GameManager>.instance == null) return;

        // Stops later submit presses from calling this again while the transition runs.
        ExitWithButtonPressAllowed = false;
        
        Singleton<GameManager>.instance.TransitionOutFromLevelScene(CurrentLevel, OnExitCallback);

        // Stop level end sound
        if(PlayingLevelEndSound != null)
        {
            PlayingLevelEndSound.FadeOutAndStop(0.5F, null);
        }

        // Runs on every exit; the checks inside decide whether anything is sent.
        SubmitUnfinishedLevelAnalytics();
    }

    /// <summary>
    /// Passed as the callback of TransitionOutFromLevelScene; resets menu flags, easers, fader,
    /// mixer and end window so the UI ends up closed.
    /// </summary>
    void OnExitCallback()
    {
        TransitionToMixerSnapshot(MixerDefault, 0.1F);
        PauseMenuActive = false;
        LevelEndMenuActive = false;

        // Reset UIs for nicer transition
        PauseMenu.SetEasedOut();
        // A level may have no end screen, and then leaves straight away.
        if (LevelEndUI != null)
        {
            LevelEndUI.SetEasedOut();
        }
        
        if (InLevelMenuFader != null)
        {
            InLevelMenuFader.HideOverride();
        }

        if (LevelEndUIWindow != null)
        {
            LevelEndUIWindow.gameObject.SetActive(false);
        }
    }

    public void OnClearPlayerData(bool pressedInPauseMenu)
    {
        // Same guard as OnExitToLevelSelect: a pause-menu button works only while the menu is open
        // and not easing.
        if ((MenuTransitionInProgress || PauseMenuActive == false) && pressedInPauseMenu) return;
        if (Singleton<GameManager>.instance == null) return;

        Singleton<GameManager>.instance.ClearCurrentSaveSlot();
    }

    public void SetMoveCounter(int moves)
    {
        UIContainer.SetText("MoveCounter", "Moves used: " + moves);
    }

    //
    // Input
    //

    void Update()
    {
        // Input is skipped while an options or controls window is open, or without a player or
        // GameManager.
        if(Player != null && Singleton<GameManager>.instance != null && Singleton<GameManager>.instance.OptionsOrControlsWindowActive == false)
        {
            if (Player.GetButtonDown("Pause"))
            {
                OnTogglePauseMenu(false);
            }

            // Submit or a pointer press first skips the UI sequence to its next SkippableEnd
            // marker, and only then leaves the level if the end screen allows it.
            if (Player.GetButtonDown("UISubmit") || Pointer.CreateOnPointerDown() != null)
            {
                // Find next pause and skip until then
                UIActionSequencer.SkipToNextSyncMarker(0, "SkippableEnd");
                
                if (ExitWithButtonPressAllowed == true)
                {
                    OnExitToLevelSelect(false);
                }
            }

            UpdateInLevelPointerUIShown();
        }
    }

    void UpdateInLevelPointerUIShown()
    {
        // Re-evaluated on every Update and when the end screen opens.
        bool shouldShow = LevelEndMenuActive == false && PauseMenuActive == false && CursorManager.CursorEnabled;

        InLevelPointerUI.SetActive(shouldShow);
    }

    //
    // Level End UI
    //

    public void EnterLevelEndUI()
    {
        // Closes the pause menu instantly and switches off its window so only the end screen can
        // take focus.
        ExitPauseMenu(true);

        // Don't want two windows active at once
        if (PauseMenuUIWindow != null)
        {
            PauseMenuUIWindow.gameObject.SetActive(false);
        }
        
        // Auto-test runs leave at once with no end screen.
        if (Singleton<GameManager>.instance.RunAutoTest == true)
        {
            // Skip menu
            Singleton<GameManager>.instance.TransitionOutFromLevelScene(CurrentLevel, OnExitCallback);
            
            return;
        }

        //
        // Offer cookie!
        //

        bool skipPostLevelMenu = Singleton<GameManager>.instance.AnalyticsEnabled == false || CurrentLevel.MoveCounter == 0 || Singleton<GameManager>.instance.HasSentAnalyticsFor(CurrentLevel);

        // Skipped when there is no screen, or when it serves analytics and analytics are off, the
        // level took 0 moves, or data for this level was already sent; a non-analytics screen is
        // shown whenever it exists.
        if (LevelEndUI == null || (skipPostLevelMenu == true && LevelEndUIIsForAnalytics == true))
        {
            // No UI, exit straightaway
            Singleton<GameManager>.instance.TransitionOutFromLevelScene(CurrentLevel, OnExitCallback);
            
            return;
        }
        
        if (LevelEndUIWindow != null)
        {
            LevelEndUIWindow.gameObject.SetActive(true);
        }
        
        LevelEndMenuActive = true;
        UpdateInLevelPointerUIShown();
        
        // Acknowledge selection of buttons
        
        Button SelectedButton = null;
        
        // With a default selected Button, the player leaves by pressing that button.
        if (LevelEndUIWindow != null && LevelEndUIWindow.DefaultSelectedObject != null)
        {
            UISelectable.Select(LevelEndUIWindow.DefaultSelectedObject, UISelectable.SelectReason.UserAction);
            SelectedButton = LevelEndUIWindow.DefaultSelectedObject.GetComponent<Button>();
            
            if(SelectedButton != null)
            {
                // Listener is added each time this screen opens and is never removed.
                SelectedButton.onClick.AddListener(() => OnExitToLevelSelect(false));
            }
        }
        
        // Apply current transition state

        if (InLevelMenuFader != null)
        {
            InLevelMenuFader.RequestShowFader(0.6F, LevelEndUI);
        }

        LevelEndUI.AnimateEaseIn(0.6F);
        
        // Without such a button the screen leaves by itself after 0.6 + 1.7 = 2.3 s of scaled
        // time, a submit press can exit from 0.3 s on, and the end sound is kept so the exit can
        // fade it.
        if(SelectedButton == null)
        {
            StartCoroutine(ExitLevelEndUI(0.6F));
            StartCoroutine(AllowExitWithButtonPress(0.3F));
            PlayingLevelEndSound = AudioSourcePlayer.GlobalPlayer.Play(LevelEndSound, -1);
        }
    }
    
    IEnumerator ExitLevelEndUI(float appearDelay)
    {
        yield return new WaitForSeconds(appearDelay + 1.7F);
        OnExitToLevelSelect(false);
    }

    IEnumerator AllowExitWithButtonPress(float afterDelay)
    {
        yield return new WaitForSeconds(afterDelay);
        ExitWithButtonPressAllowed = true;
    }
    
    //
    // Level analytics
    //

    void SubmitUnfinishedLevelAnalytics()
    {
        // Skipped after a win, since PlayerController is then null; finished levels report through
        // OnFinishedLevelFeedback instead.
        if (PlayerController == null) return;

        if (Singleton<GameManager>.instance.AnalyticsEnabled == false) return;
        
        Level level = LevelSceneInStack.LastInitializedLevel;
        
        if (Singleton<GameManager>.instance.HasSentAnalyticsFor(level)) return;
        
        // Needs at least 60 s in the level and 10 or more moves plus distinct undos: 90 s with 6
        // moves and 3 undos gives 9, so nothing is sent.
        if (Time.time - level.StartTime < 60 || level.MoveCounter + level.DistinctUndoCounter < 10) return;

        // Seriously struggled for 60s or more, surely interesting data
        AnalyticsHelper.SubmitUnfinishedLevel(level);
    }

    public void OnFinishedLevelFeedback(int score)
    {
        // Sends the score for the last initialized level, then leaves without waiting for the end
        // screen's own exit.
        AnalyticsHelper.SubmitFinishedLevel(LevelSceneInStack.LastInitializedLevel, score);
        Singleton<GameManager>.instance.TransitionOutFromLevelScene(CurrentLevel, OnExitCallback); // Skip menu
    }
    
    LevelPlayerController PlayerController
    {
        get
        {
            // Null with no level or after a win, which turns undo, reset, pause and
            // unfinished-level analytics into no-ops.
            if (LevelSceneInStack.LastInitializedLevel == null) return null;
            if (LevelSceneInStack.LastInitializedLevel.Win) return null;

            return LevelSceneInStack.LastInitializedLevel.PlayerController;
        }
    }

    /// <summary>
    /// True while either menu is open or easing.
    /// </summary>
    public bool LevelControlsBlocked => PauseMenuActive || LevelEndMenuActive || MenuTransitionInProgress;
}
