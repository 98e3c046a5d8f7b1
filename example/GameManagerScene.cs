/*
 * Builds the persistent manager scene: an audio mixer with SFX and Music groups and two snapshots,
 * a black fade image and the level UI, one GameManager object carrying the scene stack, unlock,
 * game, global audio and achievement components, a music player, the audio listener, and an
 * EventSystem with its input modules. Rewired's actions and maps are defined first through
 * InputData.Define. There the action IDs are the indexes in the Actions array, and every map entry
 * turns an action name into that index. Components are added with their field names and values
 * alternating.
 */
using System;
using System.Collections.Generic;
using CalmeTec;
using Rewired;
using Rewired.Integration.UnityUI;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using static Example.Kit;

namespace Example
{
    public static partial class Scenes
    {
        /// <summary>The managers' scene, loaded additively by PersistentSceneLoader.</summary>
        static void BuildGameManager()
        {
            var a = Assets;
            // Input actions are defined before any component that reads them is added. Define
            // returns at once if they already exist.
            InputData.Define();

            var scene = SceneRoot("GameManagerScene", SceneInStack.SceneTypeType.PersistentManager);
            var mixer = new AudioMixer("MainMixer");
            var sfxGroup = mixer.AddGroup("SFX");
            var musicGroup = mixer.AddGroup("Music");
            // Both snapshots go to LevelUI.Build below, and the mixer itself goes to GameManager.
            var menuSnapshot = mixer.AddSnapshot("InMenu");
            var defaultSnapshot = mixer.AddSnapshot("Default");

            // The black fade over everything, and the level UI.
            var overlay = Canvas("Overlay");
            var black = Image("BlackFade", overlay.transform);
            var levelUI = LevelUI.Build(a, menuSnapshot, defaultSnapshot);

            var manager = Obj("GameManager");
            // The fade image is the one created under the overlay canvas above.
            manager.Add<SceneStack>("_BlackFade", black);
            // This is the list of all 15 conditions built in GameAssets.
            manager.Add<UnlockManager>("AllUnlockConditions", a.AllConditions);
            // The tutorial-done condition is passed as _GoToTutorialIfNotUnlocked. The scene and
            // flag values come from the Scenes class.
            manager.Add<GameManager>("_GoToTutorialIfNotUnlocked", a.TutorialDone, "_LevelSelectScene", LevelSelect,
                "_GameIntroScene", Intro, "_TutorialScene", Tutorial, "_AnalyticsEnabled", AnalyticsEnabled, "_DeveloperControlsEnabled", DeveloperControls, "_RunAutoTest", RunAutoTest,
                "_InLevelUI", levelUI, "_UndoSound", a.UndoSound, "_ResetSound", a.ResetSound, "Mixer", mixer);
            // The global sound player outputs to the SFX group, while the music player below uses
            // the Music group.
            manager.Add<AudioSourcePlayer>("IsGlobalPlayer", true, "Output", sfxGroup);
            // These IDs match the two achievement IDs given to conditions in GameAssets, so an
            // achievement added there would be listed here too.
            manager.Add<SteamAchievementManager>("AllAchievements", new[]
            {
                new SteamAchievementManager.Achievement { Id = "ACH_FIRST_STEPS" },
                new SteamAchievementManager.Achievement { Id = "ACH_WORLD_2" },
            });

            var music = Obj("MusicPlayer");
            var tracks = new List<Sound>();
            // Makes five looped tracks, each a 1 s stereo clip (44100 samples at 44100 Hz) created
            // as a stream. The clip name carries a "music_" prefix, while the Sound's Name is the
            // bare ID.
            foreach (var id in new[] { "titlescreen", "intro", "levelselect", "inlevel_1", "inlevel_2" })
            {
                var s = new Sound { Name = id };
                SerializerDefaults(s, 0);
                Set(s, "Clip", AudioClip.Create("music_" + id, 44100, 2, 44100, true));
                Set(s, "Loop", true);
                tracks.Add(s);
            }
            music.Add<MusicPlayer>("Music", tracks, "Output", musicGroup);

            var listener = Obj("AudioListener");
            listener.Add<AudioListener>();
            listener.Add<AudioListenerManager>();

            var events = Obj("EventSystem");
            events.Add<EventSystem>();
            events.Add<RewiredStandaloneInputModule>();
            // The configurable module is kept in a variable so the cursor manager can be given it.
            var inputModule = events.Add<ConfigurableInputModule>();
            events.Add<CursorManager>("InputModule", inputModule);
            // Keypad Enter presses UI buttons in addition to the Rewired submit bindings.
            events.Add<PressUIButtonsWithKeys>("Keys", new List<KeyCode> { KeyCode.KeypadEnter });
        }
    }

    /// <summary>
    /// Rewired's editor data: the actions and the keyboard (QWERTY, AZERTY) and joystick maps.
    /// </summary>
    public static class InputData
    {
        /// <summary>
        /// Action IDs are positions in this array: MoveHorizontal is 0, MoveVertical is 1, and so
        /// on up to CameraVertical at 18. Inserting a name in the middle shifts every later ID.
        /// </summary>
        public static readonly string[] Actions =
        {
            "MoveHorizontal", "MoveVertical", "Undo", "ResetLevel", "NextCharacter", "PreviousCharacter",
            "PickCharacter1", "PickCharacter2", "PickCharacter3", "PickCharacter4", "PickCharacter5",
            "Pause", "UISubmit", "UICancel", "UIHorizontal", "UIVertical", "Back", "CameraHorizontal", "CameraVertical",
        };

        /// <summary>
        /// The joystick Define registers with Rewired under this GUID.
        /// </summary>
        public static readonly Guid GamepadGuid = new Guid("d74a350e-fe8b-4e9e-bbcd-efff16d34115");

        /// <summary>
        /// Array.IndexOf gives -1 for a name not in the list, so a mistyped action in a map gets ID
        /// -1.
        /// </summary>
        public static int Id(string action) => Array.IndexOf(Actions, action);

        public static void Define()
        {
            // "Undo" stands for the whole set: once it is defined, later calls skip everything, so
            // the maps and the joystick are added only once.
            if (ReInput.mapping.GetAction("Undo") != null) return;
            // Each action is defined with its array index as its ID, which is what Id relies on.
            for (int i = 0; i < Actions.Length; i++) ReInput.HostDefineAction(i, Actions[i]);

            // Both keyboard layouts live in the "Default" category.
            ReInput.HostAddMapData(ControllerType.Keyboard, "Default", "QWERTY", Keyboard(azerty: false));
            ReInput.HostAddMapData(ControllerType.Keyboard, "Default", "AZERTY", Keyboard(azerty: true));
            ReInput.HostAddMapData(ControllerType.Joystick, "Default", "Default", Joystick());
            ReInput.HostAddJoystick(GamepadGuid);
        }

        /// <summary>
        /// The element name is the key's enum name, for example "Backspace".
        /// </summary>
        static ActionElementMap Key(string action, KeyboardKeyCode key, Pole pole = Pole.Positive) => new ActionElementMap
        {
            actionId = Id(action), keyboardKeyCode = key, axisContribution = pole, elementIdentifierName = key.ToString(),
        };

        /// <summary>
        /// Gamepad elements are given by numeric ID and display name. Unless stated otherwise, the
        /// contribution and the axis range are positive, as for buttons.
        /// </summary>
        static ActionElementMap Pad(string action, int element, string name, Pole pole = Pole.Positive, AxisRange range = AxisRange.Positive) => new ActionElementMap
        {
            actionId = Id(action), elementIdentifierId = element, elementIdentifierName = name, axisContribution = pole, axisRange = range,
        };

        static IEnumerable<ActionElementMap> Keyboard(bool azerty)
        {
            // On AZERTY, Z and W trade places and so do A and Q. Picking these keys per layout
            // keeps up, left and undo on the same physical keys, while S and D sit in the same
            // place on both layouts.
            var up = azerty ? KeyboardKeyCode.Z : KeyboardKeyCode.W;
            var left = azerty ? KeyboardKeyCode.Q : KeyboardKeyCode.A;
            var undo = azerty ? KeyboardKeyCode.W : KeyboardKeyCode.Z;
            // Arrow keys drive both the movement axes and the UI axes. Escape triggers Pause, Back
            // and UICancel together, and Return or Space submits. Negative-pole entries are the
            // down and left halves of each axis.
            return new[]
            {
                Key("MoveVertical", up), Key("MoveVertical", KeyboardKeyCode.S, Pole.Negative),
                Key("MoveHorizontal", KeyboardKeyCode.D), Key("MoveHorizontal", left, Pole.Negative),
                Key("MoveVertical", KeyboardKeyCode.UpArrow), Key("MoveVertical", KeyboardKeyCode.DownArrow, Pole.Negative),
                Key("MoveHorizontal", KeyboardKeyCode.RightArrow), Key("MoveHorizontal", KeyboardKeyCode.LeftArrow, Pole.Negative),
                Key("UIVertical", KeyboardKeyCode.UpArrow), Key("UIVertical", KeyboardKeyCode.DownArrow, Pole.Negative),
                Key("UIHorizontal", KeyboardKeyCode.RightArrow), Key("UIHorizontal", KeyboardKeyCode.LeftArrow, Pole.Negative),
                Key("Undo", undo), Key("Undo", KeyboardKeyCode.Backspace), Key("ResetLevel", KeyboardKeyCode.R),
                Key("NextCharacter", KeyboardKeyCode.Tab), Key("PreviousCharacter", KeyboardKeyCode.E),
                Key("PickCharacter1", KeyboardKeyCode.Alpha1), Key("PickCharacter2", KeyboardKeyCode.Alpha2),
                Key("PickCharacter3", KeyboardKeyCode.Alpha3), Key("PickCharacter4", KeyboardKeyCode.Alpha4),
                Key("PickCharacter5", KeyboardKeyCode.Alpha5),
                Key("Pause", KeyboardKeyCode.Escape), Key("Back", KeyboardKeyCode.Escape), Key("UICancel", KeyboardKeyCode.Escape),
                Key("UISubmit", KeyboardKeyCode.Return), Key("UISubmit", KeyboardKeyCode.Space),
            };
        }

        /// <summary>
        /// The sticks map to elements 0–3 over the full range. Button 7 (B) drives UICancel, Back
        /// and Undo at once. Character picking has only keyboard keys, and the camera axes only
        /// stick bindings.
        /// </summary>
        static IEnumerable<ActionElementMap> Joystick() => new[]
        {
            Pad("MoveHorizontal", 0, "Left Stick X", range: AxisRange.Full), Pad("MoveVertical", 1, "Left Stick Y", range: AxisRange.Full),
            Pad("UIHorizontal", 0, "Left Stick X", range: AxisRange.Full), Pad("UIVertical", 1, "Left Stick Y", range: AxisRange.Full),
            Pad("CameraHorizontal", 2, "Right Stick X", range: AxisRange.Full), Pad("CameraVertical", 3, "Right Stick Y", range: AxisRange.Full),
            Pad("UISubmit", 6, "A"), Pad("UICancel", 7, "B"), Pad("Back", 7, "B"), Pad("Undo", 7, "B"), Pad("ResetLevel", 9, "Y"),
            Pad("NextCharacter", 11, "Right Shoulder"), Pad("PreviousCharacter", 10, "Left Shoulder"), Pad("Pause", 13, "Start"),
        };
    }
}
