/*
 * Keeps one persistent game controller that loads player settings and the chosen save slot at
 * startup, tracks each frame whether a level is on top of the scene stack, and routes menu and
 * level exits to the right scenes. Awake loads shared settings from PlayerPrefs first, then reads
 * the remembered slot number from FileBasedPrefs and installs that slot's unlock state in the
 * UnlockManager. Update derives InLevel from the SceneStack, and its setter switches level music
 * and shows or hides the in-level UI. Unlock progress is saved per slot as a scrambled string
 * under a key ending in the slot number, while keyboard layout, analytics records and display
 * options are shared by all slots in PlayerPrefs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CalmeTec;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using UnityEngine.Audio;
using UnityEngine.Rendering;
using Rewired;

/// <summary>
/// Awake fetches this SceneStack with GetComponent, so the attribute keeps that lookup from coming
/// back empty.
/// </summary>
[RequireComponent(typeof(SceneStack))]
public class GameManager : Singleton<GameManager>
{

    [SerializeField]
    private UnlockCondition _GoToTutorialIfNotUnlocked;
    /// <summary>
    /// TransitionFromMenuToGameScene sends the player to the level select scene once this condition
    /// is unlocked, and to the intro scene otherwise.
    /// </summary>
    public UnlockCondition GoToTutorialIfNotUnlocked => _GoToTutorialIfNotUnlocked;

    [SerializeField][FormerlySerializedAs("LevelSelectScene")]
    private SceneReference _LevelSelectScene;
    public SceneReference LevelSelectScene { get { return _LevelSelectScene; } set { _LevelSelectScene = value; } }

    [SerializeField]
    private SceneReference _GameIntroScene;
    public SceneReference GameIntroScene => _GameIntroScene;

    [SerializeField][FormerlySerializedAs("AnalyticsEnabled")]
    private bool _AnalyticsEnabled = true;
    [SerializeField] bool _DeveloperControlsEnabled = true;
	[SerializeField]
    private SceneReference _TutorialScene;
	public SceneReference TutorialScene => _TutorialScene;

    private Level _InLevel;
    public Level InLevel
    {
        get { return _InLevel; }
        // Update assigns this every frame, so the reference check stops music and OnLevelStart
        // from restarting on each frame the level stays the same.
        private set
        {
            if (ReferenceEquals(value, _InLevel)) return;
            _InLevel = value;
			UpdateInLevelUIActive();

            // Uses Unity's bool conversion, so a destroyed Level counts as no level here even
            // though the reference check above saw a new value.
            if (_InLevel)
			{
				var levelMusic = value.GetLevelMusicId();
				MusicPlayer.FirstInstance?.Play(levelMusic);
				// Passes Level.LastInitializedLevel rather than value; on the Update path these
				// are the same object.
				InLevelUI?.OnLevelStart(Level.LastInitializedLevel, Level.LastInitializedLevel.Metadata);
			}
        }
    }

	public SceneStack SceneStack { get; private set; }

    [NonSerialized] public Camera Camera;

    [SerializeField] private float _TestTimeScale = 20f;

    [SerializeField] private LevelUIController _InLevelUI; public LevelUIController InLevelUI => _InLevelUI;

    [NonSerialized] public UnityAction<Scene> OnSceneLoadedAction;

    [NonSerialized] public UnlockCondition UnlockOnLevelWin;
    LazyInitComponent<UnlockManager> _UnlockManager = new LazyInitComponent<UnlockManager>();
    public UnlockManager UnlockManager => _UnlockManager.Get(this);

    /// <summary>
    /// Reports false whenever the auto test runs, whatever the serialized flag says.
    /// </summary>
    public bool AnalyticsEnabled => _AnalyticsEnabled && !RunAutoTest;
    public bool DeveloperControlsEnabled => _DeveloperControlsEnabled;

    [SerializeField]
    private bool _RunAutoTest;
    public bool RunAutoTest => _RunAutoTest;
    AutoTestPlayer AutoTestPlayer;

    [SerializeField]
    private SoundVariants _UndoSound;
    public SoundVariants UndoSound => _UndoSound;
    [SerializeField]
    private SoundVariants _ResetSound;
    public SoundVariants ResetSound => _ResetSound;

    [SerializeField] private AudioMixer Mixer;
    public AudioSettingsHelper AudioHelper;

    /// <summary>
    /// -1 means no world is selected; loading or clearing a save slot resets it and empties both
    /// animation dictionaries below.
    /// </summary>
    [NonSerialized] public int CurrentLevelSelectWorld = -1;
    [NonSerialized] public Dictionary<int, bool> HasWorldUnlockAnimationPlayed = new Dictionary<int, bool>();
    [NonSerialized] public Dictionary<int, bool> HasWorldCompleteAnimationPlayed = new Dictionary<int, bool>();

    /// <summary>
    /// Holds scene names of levels whose analytics were sent, stored as one comma-joined string.
    /// Parsing an empty string gives a list with one empty entry, which joins back to an empty
    /// string.
    /// </summary>
    private List<string> AnalyticsSentLevels;

    public int CurrentSaveSlot { get; private set; }

    public bool OptionsOrControlsWindowActive
    {
        get
        {
            // True when Options, Controls or SaveSlots is the top scene, or GameplayOptions or
            // GraphicsOptions is anywhere in the stack; while true, Update leaves InLevel
            // unchanged.
            return (SceneStack.HasTopSceneWithName("Options") || SceneStack.HasTopSceneWithName("Controls") || SceneStack.HasTopSceneWithName("SaveSlots") || SceneStack.HasSceneWithName("GameplayOptions") || SceneStack.HasSceneWithName("GraphicsOptions"));
        }
    }

    static string[] KeyboardLayoutNames = new string[] { "QWERTY", "AZERTY" };

    /// <summary>
    /// -1 means no layout has been applied yet, so no maps need disabling on the first switch and
    /// the name reads "Default".
    /// </summary>
    int KeyboardLayoutIndex = -1;
    public string CurrentKeyboardLayoutName
    {
        get
        {
            if (KeyboardLayoutIndex < 0) return "Default";
            return KeyboardLayoutNames[KeyboardLayoutIndex];
        }
    }

    bool _InLevelUIEnabled = true;
    public bool InLevelUIEnabled
    {
        get
        {
            return _InLevelUIEnabled;
        }
        set
        {
            if (_InLevelUIEnabled == value) return;
            _InLevelUIEnabled = value;
            UpdateInLevelUIActive(); 
        }
    }

    bool _MouseUIAlwaysOn = false;
    public bool MouseUIAlwaysOn
    {
        get
        {
            return _MouseUIAlwaysOn;
        }
        set
        {
            // Both mouse setters write PlayerPrefs at once but do not call PlayerPrefs.Save.
            _MouseUIAlwaysOn = value;
            PlayerPrefs.SetInt(MouseUIAlwaysOnKey, _MouseUIAlwaysOn ? 1 : 0);
        }
    }

    bool _MouseMovementEnabled = false;
    public bool MouseMovementEnabled {
        get {
            return _MouseMovementEnabled;
        }
        set {
            _MouseMovementEnabled = value;
            PlayerPrefs.SetInt (MouseMovementEnabledKey, _MouseMovementEnabled ? 1 : 0);
        }
    }

    [SerializeField]
    bool _SkipFailedMovesInReplays = false;

    public bool SkipFailedMovesInReplays => _SkipFailedMovesInReplays;

	void Awake()
	{
		// A duplicate instance returns here and skips all loading below.
		if (!EnforceSingletonInScene(nameof(GameManager)))
		{
			return;
		}

        Input.simulateMouseWithTouches = false;
        AudioHelper = new AudioSettingsHelper(Mixer);

        SceneStack = gameObject.GetComponent<SceneStack>();

        if (gameObject.scene == SceneManager.GetActiveScene())
        {
            Debug.LogError("GameManager was the active scene. Set another scene active before pressing play.");
        }

        LoadSharedPlayerData();

		const int defaultSaveSlot = 0;
        // The last chosen slot number lives in FileBasedPrefs, not PlayerPrefs, and defaults to
        // slot 0.
        int saveSlot = FileBasedPrefs.GetInt(SaveSlotKey, defaultSaveSlot);
        LoadAndUseSaveSlotData(saveSlot);

        if (AnalyticsEnabled)
        {
			AnalyticsHelper.InitializeIfNeeded(this, GATrackingID: "UA-000000000-0", offlineCacheFileName: "GUA-offline-queue.dat");
        }
    }

    void Start()
    {
        // Runs in Start, after Awake has created AudioHelper from the mixer.
        AudioHelper.LoadVolumeFromPlayerPrefs("SFXVolume");
        AudioHelper.LoadVolumeFromPlayerPrefs("MusicVolume");
    }

    public float RenderScale
    {
        get
        {
            return PlayerPrefs.GetFloat(RenderScaleKey, 1);
        }
        set
        {
            // Applies the scale to the active lightweight pipeline asset before storing it, so the
            // stored value matches what is shown.
            var currentRenderPipeline = GraphicsSettings.renderPipelineAsset as UnityEngine.Rendering.LWRP.LightweightRenderPipelineAsset;
            currentRenderPipeline.renderScale = value;
            PlayerPrefs.SetFloat(RenderScaleKey, value);
        }
    }

    public Vector2Int ScreenResolution
    {
        get
        {
            return new Vector2Int(Screen.width, Screen.height);
        }
        set
        {
            // Calls SetResolution only on a real change and keeps the current fullscreen mode; the
            // size is stored either way.
            if (value.x != Screen.width || value.y != Screen.height)
            {
                Screen.SetResolution(value.x, value.y, Screen.fullScreen);
            }

            PlayerPrefs.SetInt(ScreenWidthKey, value.x);
            PlayerPrefs.SetInt(ScreenHeightKey, value.y);
        }
    }

    public void NextKeyboardLayout()
    {
        SetKeyboardLayoutIndex(KeyboardLayoutIndex + 1);
        PlayerPrefs.Save();
    }

    public void SetKeyboardLayoutIndex(int index)
    {
        // index is passed by ref, so the value returned by WrapIndex is the one saved and applied.
        ArrayUtil.WrapIndex(ref index, KeyboardLayoutNames);

        // The preference is stored even before Rewired is ready; the deferred call stores it
        // again.
        PlayerPrefs.SetInt(KeyboardLayoutIndexKey, index);

        if (!ReInput.isReady)
        {
            // Rewired may not be ready yet during startup;
            // give it frames to finish before applying the layout.
            StartCoroutine(SetKeyboardLayoutIndexWhenReady(index));
        }
        else
        {
            Rewired.Player player = ReInput.players.GetPlayer(0);

            // Turns off the previous layout's keyboard maps before loading the new one, so two
            // layouts are never enabled together.
            if (KeyboardLayoutIndex >= 0)
            {
                var unloadName = KeyboardLayoutNames[KeyboardLayoutIndex];
                player.controllers.maps.SetMapsEnabled(false, "Default", unloadName);
            }

            KeyboardLayoutIndex = index;
            var loadName = KeyboardLayoutNames[KeyboardLayoutIndex];
            player.controllers.maps.LoadMap(ControllerType.Keyboard, 0, "Default", loadName);
            player.controllers.maps.SetMapsEnabled(true, "Default", loadName);
        }
    }

    /// <summary>
    /// Polls once per frame until Rewired is ready, then calls SetKeyboardLayoutIndex again, which
    /// now takes the branch that applies the maps.
    /// </summary>
    IEnumerator SetKeyboardLayoutIndexWhenReady(int index)
    {
        while (!ReInput.isReady)
        {
            yield return null;
        }
        SetKeyboardLayoutIndex(index);
    }

    public void TransitionFromMenuToGameScene()
    {
        // instance is the singleton reference, the same object as this one.
        if (UnlockManager.IsUnlocked(instance.GoToTutorialIfNotUnlocked))
        {
            SceneStack.Instance.TransitionToScene(instance.LevelSelectScene, true);
        }
        else
        {
            SceneStack.Instance.TransitionToScene(instance.GameIntroScene, true);
        }
    }

    void Update()
    {
        Camera = Camera.main;

        // While a scene loads or an options window is open, InLevel keeps its last value, so level
        // music and UI are not switched off under the menu.
        if (!SceneStack.IsAnySceneLoading && !OptionsOrControlsWindowActive)
        {
            // Counts as in a level only when a Level scene is on top and no Menu scene is on top
            // as well.
            if (SceneStack.HasTopSceneWithType(SceneInStack.SceneTypeType.Level) && !SceneStack.HasTopSceneWithType(SceneInStack.SceneTypeType.Menu))
            {
                InLevel = Level.LastInitializedLevel;
            }
            else
            {
                InLevel = null;
            }
        }

        // Creates or stops the AutoTestPlayer whenever RunAutoTest changes, so toggling the flag
        // at runtime takes effect on the next frame.
        if (RunAutoTest && AutoTestPlayer == null) AutoTestPlayer = new AutoTestPlayer();
        if (!RunAutoTest && AutoTestPlayer != null)
        {
            AutoTestPlayer.Stop();
            AutoTestPlayer = null;
        }
        if (AutoTestPlayer != null)
        {
            AutoTestPlayer.Update();
        }

        // Set every frame; with the default _TestTimeScale of 20 the auto test runs twenty times
        // faster.
        Time.timeScale = RunAutoTest ? _TestTimeScale : 1f;
    }

    void OnDestroy()
    {
        // Puts time back to normal speed so a scale of 20 does not outlive this object.
        Time.timeScale = 1.0f;
    }

    void UpdateInLevelUIActive()
    {
        if (InLevelUI == null) return;
        // The UI shows only when a level is active and InLevelUIEnabled is true.
        InLevelUI.gameObject.SetActive(InLevel != null && _InLevelUIEnabled);

    }

    public void OnLevelWin()
    {
        // Nulling the condition after unlocking means a later win does not unlock it again unless
        // a new condition is assigned; the slot is then saved.
        UnlockManager.Unlock(UnlockOnLevelWin);
        UnlockOnLevelWin = null;

        SaveCurrentSaveSlot();
    }

    public void TransitionOutFromLevelScene(Level level, Action onUnloadCallback)
    {
        // A level naming its own next scene uses its own music fade flag; otherwise the player
        // goes to level select with the flag set to true.
        if (!string.IsNullOrEmpty(level.TransitionToSceneAfterFinished))
        {
            SceneStack.TransitionToScene(level.TransitionToSceneAfterFinished, level.FadeOutMusicAfterFinished, onUnloadCallback);
        }
        else
        {
            SceneStack.TransitionToScene(LevelSelectScene, true, onUnloadCallback);
        }
    }

    string GetAnalyticsSentString()
    {
        return string.Join(",", AnalyticsSentLevels);
    }

    void ParseAnalyticsSentString(string analyticsList)
    {
        AnalyticsSentLevels = analyticsList.Split(',').ToList();
    }


    public bool HasSentAnalyticsFor(Level level)
    {
        // Records are kept by scene name, so any two Level objects in the same scene share one
        // record.
        return AnalyticsSentLevels.Contains(level.gameObject.scene.name);
    }

    public void MarkAnalyticsSent(Level level)
    {
        var levelName = level.gameObject.scene.name;
        // Duplicates are skipped, and PlayerPrefs are written only when a new name is added.
        if (!AnalyticsSentLevels.Contains(levelName))
        {
            AnalyticsSentLevels.Add(levelName);
            SaveSharedPlayerData();
        }
    }


    #region Persistence
    const string SaveVersionKey = "saveVersion";
    const string SaveSlotKey = "chosenSaveSlot";
    const int SaveVersion = 1;
    const string LegacyUnlocksCompleteKey = "unlocksComplete";
    const string UnlocksCompleteKey = "scrambledUnlocksComplete";
    const string KeyboardLayoutIndexKey = "keyboardLayout";
    const string AnalyticsSentKey = "analyticsSent";
    // Laziness: do not secure. Later, we might use per-platform-installation scrambling, but for now we just want to keep people 
    // from guessing what to edit it to, to save time...
    const string ScrambleCodeword = "LOCKPICKLE"; 
    const string RenderScaleKey = "renderScale";
    const string ScreenWidthKey = "screenWidth";
    const string ScreenHeightKey = "screenHeight";
    const string MouseUIAlwaysOnKey = "mouseUIAlwaysOn";
    const string MouseMovementEnabledKey = "mouseMovementEnabled";
    
    void SaveSharedPlayerData()
    {
        PlayerPrefs.SetString(AnalyticsSentKey, GetAnalyticsSentString());
        PlayerPrefs.Save();
    }

    public void SaveCurrentSaveSlot()
    {
        // For slot 2 this writes the key "scrambledUnlocksComplete2" and sets "saveVersion2" to 1;
        // loading applies the same Scramble call with the same codeword to read it back.
        FileBasedPrefs.SetString($"{UnlocksCompleteKey}{CurrentSaveSlot}", UnlockManager.GetUnlocksCompleteString().Scramble(ScrambleCodeword));
        FileBasedPrefs.SetInt($"{SaveVersionKey}{CurrentSaveSlot}", SaveVersion);
        FileBasedPrefs.Save();
    }

    public void LoadSharedPlayerData()
    {
        // At startup KeyboardLayoutIndex is still -1, so layout 0 is loaded without disabling
        // anything.
        SetKeyboardLayoutIndex(PlayerPrefs.GetInt(KeyboardLayoutIndexKey, 0));
        ParseAnalyticsSentString(PlayerPrefs.GetString(AnalyticsSentKey, ""));

        // Going through the setter applies the scale to the pipeline and writes the value back.
        RenderScale = PlayerPrefs.GetFloat(RenderScaleKey, 1f);

        MouseUIAlwaysOn = PlayerPrefs.GetInt(MouseUIAlwaysOnKey, 0) != 0;
        // Mouse movement defaults to on here, though its field starts false.
        MouseMovementEnabled = PlayerPrefs.GetInt (MouseMovementEnabledKey, 1) != 0;

        int screenWidth = PlayerPrefs.GetInt(ScreenWidthKey, Screen.width);
        int screenHeight = PlayerPrefs.GetInt(ScreenHeightKey, Screen.height);
        // If the saved size is not among the display's listed resolutions, the current screen size
        // is kept instead.
        if (Screen.resolutions.Where((res) => res.width == screenWidth && res.height == screenHeight).Count() == 0)
        {
            // Fix user changing resolution then playing on an unsupported monitor.
            screenWidth = Screen.width;
            screenHeight = Screen.height;
        }
        ScreenResolution = new Vector2Int(screenWidth, screenHeight);
    }

    /// <summary>
    /// Slot 0 reads the unscrambled PlayerPrefs string if one exists, then the unsuffixed
    /// FileBasedPrefs key when slot 0 has no version entry; every other case reads the slot's
    /// suffixed key, and a missing key parses as an empty string.
    /// </summary>
    public UnlockManagerState LoadSaveSlotData(int saveSlot)
    {
        string legacyUnlocksString = PlayerPrefs.GetString(LegacyUnlocksCompleteKey, "");
        if (saveSlot == 0 && legacyUnlocksString != "")
        {
            return UnlockManager.ParseUnlocksCompleteString(legacyUnlocksString);
        }
        else if (saveSlot == 0 && FileBasedPrefs.GetInt($"{SaveVersionKey}{saveSlot}", -1) == -1)
        {
            return UnlockManager.ParseUnlocksCompleteString(FileBasedPrefs.GetString(UnlocksCompleteKey, "").Scramble(ScrambleCodeword));
        }
        else
        {
            return UnlockManager.ParseUnlocksCompleteString(FileBasedPrefs.GetString($"{UnlocksCompleteKey}{saveSlot}", "").Scramble(ScrambleCodeword));
        }
    }

    public void LoadAndUseSaveSlotData(int saveSlot)
    {
        // CurrentSaveSlot must be set before the migration below, because SaveCurrentSaveSlot
        // writes under that slot's keys.
        UnlockManager.SetCurrentState(LoadSaveSlotData(saveSlot));

        CurrentSaveSlot = saveSlot;

        // Migrate legacy save data on first launch
        if (CurrentSaveSlot == 0)
        {
            // Both branches write slot 0 with a version entry, so later launches take the
            // suffixed-key path in LoadSaveSlotData.
            if (PlayerPrefs.GetString(LegacyUnlocksCompleteKey, "") != "")
            {
                SaveCurrentSaveSlot();
                PlayerPrefs.DeleteKey(LegacyUnlocksCompleteKey);
                PlayerPrefs.Save();
            }
            else if (FileBasedPrefs.GetInt($"{SaveVersionKey}{CurrentSaveSlot}", -1) == -1)
            {
                SaveCurrentSaveSlot();
                FileBasedPrefs.DeleteKey(UnlocksCompleteKey);
            }
        }

        CurrentLevelSelectWorld = -1;
        HasWorldUnlockAnimationPlayed.Clear();
        HasWorldCompleteAnimationPlayed.Clear();

        // Remembers this slot so the next Awake loads it.
        FileBasedPrefs.SetInt(SaveSlotKey, CurrentSaveSlot);
        FileBasedPrefs.Save();
    }

    public void ClearCurrentSaveSlot()
    {
        // Only the unlock string is deleted; the version entry stays, so a later load of this slot
        // reads an empty suffixed key instead of the unsuffixed one.
        FileBasedPrefs.DeleteKey($"{UnlocksCompleteKey}{CurrentSaveSlot}");
        FileBasedPrefs.Save();

        // CurrentSaveSlot stays the same, so the next save writes the cleared state back to this
        // slot.
        UnlockManager.ClearUnlocked();

        CurrentLevelSelectWorld = -1;
        HasWorldUnlockAnimationPlayed.Clear();
        HasWorldCompleteAnimationPlayed.Clear();
    }
    #endregion

}
