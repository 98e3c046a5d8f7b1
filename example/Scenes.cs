/*
 * Registers each menu, backdrop and level scene with the engine host under its file name, pairing
 * the path with a builder delegate. The menu builders share a pattern: they make a scene root and
 * canvas and the scene's controller, wire texts and buttons to that controller's methods, set its
 * serialized fields by name, and finish with a Window call that names the first selected object.
 * RegisterAll has to run before scenes are built, and tests call it again after each engine reset.
 * Each call makes a new GameAssets, which builders read from Assets when they run.
 */
using System.Collections.Generic;
using CalmeTec;
using UnityEngine;
using static Example.Kit;

namespace Example
{
    /// <summary>
    /// The scenes the code loads, registered with the engine stand-in by name and path. Each is
    /// built from the project's own components with their serialized fields set as the scene file
    /// would set them. Tests reuse these builders.
    /// </summary>
    public static partial class Scenes
    {
        /// <summary>
        /// Each path's file name is also its registered name, so TitleScreen registers as
        /// "TitleScreen"; controllers receive these full paths in their scene fields.
        /// </summary>
        public const string TitleScreen = "Assets/Scenes/TitleScreen.unity";
        public const string TitleBackground = "Assets/Scenes/TitleBackground.unity";
        public const string GameManagerScene = "Assets/Scenes/GameManager.unity";
        public const string SaveSlots = "Assets/Scenes/SaveSlots.unity";
        public const string OptionsSaveSlots = "Assets/Scenes/OptionsSaveSlots.unity";
        public const string Options = "Assets/Scenes/Options.unity";
        public const string GameplayOptions = "Assets/Scenes/GameplayOptions.unity";
        public const string GraphicsOptions = "Assets/Scenes/GraphicsOptions.unity";
        public const string Controls = "Assets/Scenes/Controls.unity";
        public const string Credits = "Assets/Scenes/Credits.unity";
        public const string Intro = "Assets/Scenes/Intro.unity";
        /// <summary>
        /// No Register call uses this constant directly. The same string is
        /// Levels.PathOf("Tutorial"), the Tutorial level's Path, which the Levels.All loop
        /// registers.
        /// </summary>
        public const string Tutorial = "Assets/Scenes/Levels/Tutorial.unity";
        public const string LevelSelect = "Assets/Scenes/LevelSelect.unity";
        public const string World1Background = "Assets/Scenes/World1Background.unity";
        public const string World2Background = "Assets/Scenes/World2Background.unity";

        /// <summary>The project's assets (unlock conditions, sounds, configs), made once per registration.</summary>
        public static GameAssets Assets { get; private set; }

        /// <summary>The build's analytics switch (GameManager's serialized flag): off unless the start is run with --analytics.</summary>
        public static bool AnalyticsEnabled;

        /// <summary>
        /// Drops the folder and the extension, so Assets/Scenes/Levels/Level1-2.unity gives
        /// Level1-2.
        /// </summary>
        public static string NameOf(string path) => System.IO.Path.GetFileNameWithoutExtension(path);

        static void Register(string path, System.Action build)
        {
            EngineHost.RegisterScene(NameOf(path), path, build);
        }

        /// <summary>Registers every scene; call after EngineHost.Reset in tests.</summary>
        public static void RegisterAll()
        {
            // Hook returns early after its first call, so running RegisterAll again after a reset
            // does not add a second frame handler.
            PlatformLog.Hook();
            // Builders read Assets when they run, not when they are registered, so a scene built
            // after a later RegisterAll uses the newer instance.
            Assets = new GameAssets();
            Register(TitleScreen, BuildTitleScreen);
            Register(TitleBackground, () => BuildBackground("TitleBackground"));
            Register(GameManagerScene, BuildGameManager);
            // One builder serves both slot scenes. The flag chooses between playing the chosen
            // slot and only loading it, and it makes the Options variant modal.
            Register(SaveSlots, () => BuildSaveSlots(play: true));
            Register(OptionsSaveSlots, () => BuildSaveSlots(play: false));
            Register(Options, BuildOptions);
            Register(GameplayOptions, BuildGameplayOptions);
            Register(GraphicsOptions, BuildGraphicsOptions);
            Register(Controls, BuildControls);
            Register(Credits, BuildCredits);
            Register(Intro, BuildIntro);
            Register(LevelSelect, BuildLevelSelect);
            Register(World1Background, () => BuildBackground("World1Background"));
            Register(World2Background, () => BuildBackground("World2Background"));
            foreach (var level in Levels.All)
            {
                var l = level;
                // Path is PathOf(Name), so each level registers under its own Name, such as
                // Level2-3, with a builder bound to its own Def.
                Register(l.Path, () => Levels.Build(l));
            }
        }

        // ------------------------------------------------------------------ title

        static void BuildTitleScreen()
        {
            var scene = SceneRoot("TitleScreen", SceneInStack.SceneTypeType.Menu, setActive: true, secondaryLoading: true);
            scene.gameObject.Add<PersistentSceneLoader>();
            // The controller receives the full paths of the scenes its buttons open and of the
            // backdrop scene.
            var title = scene.gameObject.Add<TitleScreenController>(
                "Options", Options, "Controls", Controls, "Credits", Credits,
                "ChooseSaveSlot", SaveSlots, "BackgroundScene", TitleBackground);

            var canvas = Canvas("TitleCanvas");
            Text("Title", canvas.transform, "The Knights' Puzzle", 300);
            var play = Button("Play", canvas.transform, 100, title.OnPlay);
            Button("Options", canvas.transform, 50, title.OnOptions);
            Button("Controls", canvas.transform, 0, title.OnControls);
            Button("Credits", canvas.transform, -50, title.OnCredits);
            Button("Follow", canvas.transform, -100, title.OnFollow);
            Button("Quit", canvas.transform, -150, title.OnQuit);
            // Play is the first selection, and the auto-test actor presses that same button.
            Window(canvas, play.gameObject, scene);
            canvas.Add<AutoTestActorPressButton>("Button", play);
        }

        /// <summary>A backdrop scene: a camera looking at the scenery (nothing else to show).</summary>
        static void BuildBackground(string name)
        {
            var root = Obj(name);
            // Placed ten units up and ten back with a 45 degree downward pitch, the camera's view
            // axis meets the ground at the origin.
            var cam = Obj("Main Camera", root.transform).At(0, 10, -10);
            cam.tag = "MainCamera";
            cam.transform.rotation = Quaternion.Euler(45, 0, 0);
            cam.Add<Camera>();
        }

        // ------------------------------------------------------------------ save slots

        /// <summary>The title's slot screen plays the chosen slot; the one Options pushes only chooses it.</summary>
        static void BuildSaveSlots(bool play)
        {
            // Both slot variants build a root named SaveSlots, whichever path registered them.
            var scene = SceneRoot("SaveSlots", SceneInStack.SceneTypeType.Menu, setActive: true);
            var canvas = Canvas("SaveSlotsCanvas");
            var controller = canvas.Add<SaveSlotController>();
            var inUse = Text("CurrentSlot", canvas.transform, "", 300);
            var completed = Text("CurrentSlotCompleted", canvas.transform, "", 260);
            var slotTexts = new List<TMPro.TMP_Text>();
            UnityEngine.UI.Button first = null;
            for (int i = 0; i < 3; i++)
            {
                // Copied per pass because the for variable is shared; capturing i directly would
                // make every button use 3, one past the last slot.
                int slot = i;
                // Slots 0 to 2 are labelled Save 1 to 3 at heights 150, 90 and 30, and each
                // completion text sits 20 lower, at 130, 70 and 10.
                var b = Button("Slot" + (i + 1), canvas.transform, 150 - i * 60, () => { if (play) controller.LoadSaveSlotAndPlay(slot); else controller.LoadSaveSlot(slot); }, "Save " + (i + 1));
                slotTexts.Add(Text("Slot" + (i + 1) + "Completed", canvas.transform, "", 130 - i * 60));
                // The ?? operator assigns only while first is null, so first keeps Slot1 for the
                // initial selection and the auto-test actor.
                first = first ?? b;
            }
            Button("Delete", canvas.transform, -60, controller.ShowDeleteDialog, "Delete current save");
            // The back behaviour goes on its own child object here, while the other menu builders
            // add it to the canvas; the cancel flag and the title-screen fallback match theirs.
            var back = Obj("BackButtonBehaviour", canvas.transform).Add<PopSceneButton>("TransitionOnCancel", true, "TransitionToIfNothingBelow", TitleScreen);
            Button("BackFromSlots", canvas.transform, -120, back.OnPopScene, "Back");
            // The window is modal only when play is false, which is the variant Options pushes.
            Window(canvas, first.gameObject, scene, modal: !play);
            canvas.Add<AutoTestActorPressButton>("Button", first);

            // The confirmation dialog: a modal window, hidden until asked for.
            var fader = Fader("DialogFader", canvas.transform);
            // Created inactive. The controller gets the panel's easer and the fader, through
            // _DialogUI and DialogFader, rather than this object.
            var dialog = Obj("DeleteDialog", canvas.transform, ui: true, active: false);
            var panel = Obj("DialogPanel", dialog.transform, ui: true);
            var eased = Eased(panel);
            Text("DialogText", panel.transform, "Delete this save? This can't be undone.", 40);
            var cancel = Button("CancelDelete", panel.transform, 0, controller.CancelDeleteDialog, "Cancel");
            Button("ConfirmDelete", panel.transform, -40, controller.ClearCurrentSaveSlot, "Delete");
            // Cancel, not Delete, is the dialog's first selection.
            Window(dialog, cancel.gameObject, scene, modal: true);

            // The fields are set last, after the texts and easer they point to exist.
            // SaveSlotCompleteTexts holds the three slot texts in slot order.
            Set(controller, "CurrentSlotText", inUse);
            Set(controller, "CurrentSlotUnlockedText", completed);
            Set(controller, "SaveSlotCompleteTexts", slotTexts);
            Set(controller, "_DialogUI", eased);
            Set(controller, "DialogFader", fader);
        }

        // ------------------------------------------------------------------ options

        static void BuildOptions()
        {
            var scene = SceneRoot("Options", SceneInStack.SceneTypeType.Menu);
            var canvas = Canvas("OptionsCanvas");
            // This controller is given the scenes to push for its gameplay, graphics and save-slot
            // pages.
            var options = canvas.Add<OptionsController>("GameplayMenuScene", GameplayOptions, "GraphicsMenuScene", GraphicsOptions, "SaveSlotsMenuScene", OptionsSaveSlots);
            Text("Heading", canvas.transform, "Options", 300);
            var sfx = Slider("SFXVolume", canvas.transform, 200, options.SetSFXVolume);
            var music = Slider("MusicVolume", canvas.transform, 150, options.SetMusicVolume);
            sfx.gameObject.Add<PlaySoundOnSliderRelease>("Sound", Assets.UIPressSound);
            music.gameObject.Add<PlaySoundOnSliderRelease>("Sound", Assets.UIPressSound);
            Button("Gameplay", canvas.transform, 100, options.OnOpenGameplayMenu);
            Button("Graphics", canvas.transform, 50, options.OnOpenGraphicsMenu);
            // The label starts empty. The controller receives the button's text through
            // KeyboardLayoutLabel, found with GetComponentInChildren(true), which also searches
            // inactive children.
            var layout = Button("KeyboardLayout", canvas.transform, 0, options.OnToggleKeyboardLayout, "");
            var saves = Button("SaveSlots", canvas.transform, -50, options.OnOpenSaveSlotsMenu, "Save slots");
            var back = canvas.Add<PopSceneButton>("TransitionOnCancel", true, "TransitionToIfNothingBelow", TitleScreen);
            Button("Back", canvas.transform, -100, back.OnPopScene);
            var privacy = canvas.Add<AnalyticsPrivacyInfo>("PrivacyInfoURL", "https://example.com/privacy");
            Button("Privacy", canvas.transform, -150, privacy.OpenPrivacyInfoPage, "Privacy info");
            Set(options, "SFXVolumeSlider", sfx);
            Set(options, "MusicVolumeSlider", music);
            Set(options, "KeyboardLayoutLabel", layout.GetComponentInChildren<TMPro.TMP_Text>(true));
            // Only the save-slot button is listed in DisableInLevel.
            Set(options, "DisableInLevel", new[] { saves.gameObject });
            // The window opens modal with the SFX slider selected.
            Window(canvas, sfx.gameObject, scene, modal: true);
        }

        /// <summary>
        /// Each pair names the OptionsController field that receives the control built beside it.
        /// </summary>
        static void BuildGameplayOptions() => BuildOptionsPage("Gameplay", t => new (string, Component)[] {
            ("MouseUIToggle", Toggle("MouseUI", t, 100)), ("MouseMovementToggle", Toggle("MouseMovement", t, 50)) });

        static void BuildGraphicsOptions() => BuildOptionsPage("Graphics", t => new (string, Component)[] {
            ("ResolutionDropdown", Dropdown("Resolution", t, 150)), ("RenderScaleDropdown", Dropdown("RenderScale", t, 100)),
            ("FullscreenToggle", Toggle("Fullscreen", t, 50)) });

        /// <summary>A page Options opens: its controls (each set in the OptionsController field named with it, the first selected) and Back.</summary>
        static void BuildOptionsPage(string name, System.Func<Transform, (string field, Component control)[]> controls)
        {
            // For Graphics, the root is named GraphicsOptions and the canvas
            // GraphicsOptionsCanvas. This page's OptionsController gets no scene paths, only its
            // controls.
            var scene = SceneRoot(name + "Options", SceneInStack.SceneTypeType.Menu);
            var canvas = Canvas(name + "OptionsCanvas");
            var options = canvas.Add<OptionsController>();
            Text("Heading", canvas.transform, name, 300);
            var fields = controls(canvas.transform);
            var back = canvas.Add<PopSceneButton>("TransitionOnCancel", true, "TransitionToIfNothingBelow", TitleScreen);
            Button("BackFrom" + name, canvas.transform, -100, back.OnPopScene, "Back");
            foreach (var (field, control) in fields) Set(options, field, control);
            // fields[0] needs the delegate to return at least one control; an empty array would
            // throw IndexOutOfRangeException here.
            Window(canvas, fields[0].control.gameObject, scene, modal: true);
        }

        // ------------------------------------------------------------------ controls, credits, intro

        static void BuildControls()
        {
            var scene = SceneRoot("Controls", SceneInStack.SceneTypeType.Menu);
            var canvas = Canvas("ControlsCanvas");
            Text("Heading", canvas.transform, "Controls", 300);
            ControlHelp.Build(canvas.transform);
            var back = canvas.Add<PopSceneButton>("TransitionOnCancel", true, "TransitionToIfNothingBelow", TitleScreen);
            var backButton = Button("Back", canvas.transform, -250, back.OnPopScene);
            Window(canvas, backButton.gameObject, scene, modal: true);
        }

        static void BuildCredits()
        {
            var scene = SceneRoot("Credits", SceneInStack.SceneTypeType.Menu);
            var canvas = Canvas("CreditsCanvas");
            // Starts inactive; the controller receives it as BlackBG.
            var black = Image("BlackBackground", canvas.transform, active: false);
            var scrollGo = Obj("Scroller", canvas.transform, ui: true);
            var viewport = Obj("Viewport", scrollGo.transform, ui: true);
            var content = Obj("Content", viewport.transform, ui: true);
            var lines = new[] { "Credits", "Design and code: the studio", "Music: the composer", "Thanks for playing!" };
            // The lines step 80 down from 0, giving heights 0, -80, -160 and -240.
            for (int i = 0; i < lines.Length; i++) Text("Line" + (i + 1), content.transform, lines[i], -i * 80);
            var scroll = scrollGo.Add<UnityEngine.UI.ScrollRect>();
            scroll.viewport = viewport.GetComponent<RectTransform>();
            scroll.content = content.GetComponent<RectTransform>();
            // In a ScrollRect a vertical position of 1 is the top, so the credits start at their
            // first line.
            scroll.verticalNormalizedPosition = 1;
            scrollGo.Add<ScrollRectAutoScroller>();
            canvas.Add<CreditsController>("Scroller", scroll, "BlackBG", black);
            // Its fields give both return scenes and the GameComplete unlock condition under the
            // name ReturnToTitleIfUnlocked.
            var back = canvas.Add<ReturnFromCreditsButton>("TransitionOnCancel", true, "LevelSelectScene", LevelSelect,
                "TitleScreenScene", TitleScreen, "ReturnToTitleIfUnlocked", Assets.GameComplete);
            var backButton = Button("Back", canvas.transform, -250, back.OnPopScene);
            // Not modal, unlike Options and Controls; Back is the first selection.
            Window(canvas, backButton.gameObject, scene);
        }

        static void BuildIntro()
        {
            // Like the title and slot screens, Intro is rooted with setActive true; Options,
            // Controls and Credits are not.
            var scene = SceneRoot("Intro", SceneInStack.SceneTypeType.Menu, setActive: true);
            var canvas = Canvas("IntroCanvas");
            Text("Story", canvas.transform, "Four knights, one muddy kingdom, and capes that must stay clean.", 200);
            var go = canvas.Add<GoToSceneController>();
            canvas.Add<PlayMusicOnEnable>("MusicName", "intro");
            // Continue is the only button. It calls GoToTutorial and is the one the auto-test
            // actor presses.
            var cont = Button("Continue", canvas.transform, 0, go.GoToTutorial);
            Window(canvas, cont.gameObject, scene);
            canvas.Add<AutoTestActorPressButton>("Button", cont);
        }
    }
}
