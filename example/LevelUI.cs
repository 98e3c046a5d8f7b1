/*
 * Builds the in-level UI under one inactive root that holds a Canvas, a UIContainer and a
 * LevelUIController, with the labels, intro, undo hint, pointer buttons, pause menu and end screen
 * beneath it. Buttons call the controller's handlers directly. After every object exists, the
 * controller gets its fader, easers, selectable, mixer snapshots, scene paths and sound through
 * named fields. The pause menu, end screen and undo hint are then anchored off screen, and the
 * controller is returned.
 */
using CalmeTec;
using UnityEngine;
using UnityEngine.Audio;
using static Example.Kit;

namespace Example
{
    /// <summary>
    /// The in-level UI in the managers' scene: level name, move counter, intro, undo hint, the
    /// pointer buttons, the pause menu and the end-of-level screen. Hidden until a level runs.
    /// </summary>
    public static class LevelUI
    {
        public static LevelUIController Build(GameAssets a, AudioMixerSnapshot menu, AudioMixerSnapshot normal)
        {
            var root = Obj("LevelUI", ui: true, active: false);
            root.Add<Canvas>();
            root.Add<UIContainer>();
            // The controller must exist before the buttons below, because method groups such as
            // ui.OnUndo bind to this instance when each button is made.
            var ui = root.Add<LevelUIController>();
            // While no menu is open the UI takes no navigation, submit or cancel: those keys steer the knights.
            root.Add<DisableUIInputOnCondition>("Disable", ConfigurableInputModule.MaskBits.Buttons, "Condition", root.Add<LevelUIMenuClosedCondition>());

            Text("LevelName", root.transform, "", 340);
            Text("SceneName", root.transform, "", 320);
            Text("MoveCounter", root.transform, "", 300);

            var intro = Obj("LevelIntro", root.transform, ui: true);
            Text("LevelNameInIntro", intro.transform, "");
            // These easers are kept only to pass to the controller as LevelIntroEaser and
            // UndoNotifyEaser.
            var introEaser = Eased(intro);

            var undo = Obj("UndoHint", root.transform, ui: true);
            Text("UndoHintText", undo.transform, "Stuck? Press Undo to take back moves.");
            var undoEaser = Eased(undo, dirY: -1);

            var pointer = Obj("InLevelPointerUI", root.transform, ui: true);
            Button("UndoButton", pointer.transform, -300, ui.OnUndo, "Undo", -200);
            Button("ResetButton", pointer.transform, -300, ui.OnReset, "Reset", 0);
            // The Menu button and the pause menu's Resume call the same toggle, Menu passing false
            // and Resume true.
            Button("PauseButton", pointer.transform, -300, () => ui.OnTogglePauseMenu(false), "Menu", 200);

            var fader = Fader("MenuFader", root.transform);

            var pause = Obj("PauseMenu", root.transform, ui: true);
            var pauseWindow = pause;
            var pauseEaser = Eased(pause, dirY: 1);
            Text("PauseTitle", pause.transform, "Paused", 150);
            var resume = Button("Resume", pause.transform, 100, () => ui.OnTogglePauseMenu(true));
            Button("PauseOptions", pause.transform, 50, ui.OnOptions, "Options");
            Button("PauseControls", pause.transform, 0, ui.OnControls, "Controls");
            Button("ExitToLevelSelect", pause.transform, -50, () => ui.OnExitToLevelSelect(true), "Exit to level select");
            Button("ClearPlayerData", pause.transform, -100, () => ui.OnClearPlayerData(true), "Clear player data");
            // The pause window gets no first selection here; the controller gets Resume's
            // selectable through SelectOnMenuEnter instead.
            Window(pauseWindow, null);

            var end = Obj("LevelEnd", root.transform, ui: true, active: false);
            var endWindow = end;
            var endEaser = Eased(end, dirY: -1);
            Text("LevelEndTitle", end.transform, "Well done!", 150);
            Text("FeedbackQuestion", end.transform, "How did you like this level?", 100);
            var cont = Button("Continue", end.transform, -100, null, "Continue");
            for (int i = 1; i <= 3; i++)
            {
                // A copy per pass is needed because the for variable is shared by all passes, so
                // lambdas capturing i would all see 4 after the loop.
                int score = i;
                // For i = 1, 2 and 3 this gives the labels *, ** and *** at offsets -100, 0 and
                // 100, each sending its own score of 1 to 3.
                Button("Feedback" + i, end.transform, 50, () => ui.OnFinishedLevelFeedback(score), new string('*', i), (i - 2) * 100);
            }
            // The end screen is created inactive and opens with Continue selected.
            Window(endWindow, cont.gameObject);

            Set(ui, "InLevelMenuFader", fader);
            Set(ui, "PauseMenu", pauseEaser);
            Set(ui, "SelectOnMenuEnter", resume.GetComponent<UISelectable>());
            Set(ui, "MixerWhenInMenu", menu);
            Set(ui, "MixerDefault", normal);
            Set(ui, "_LevelEndUI", endEaser);
            Set(ui, "LevelEndUIIsForAnalytics", false);
            Set(ui, "Options", Scenes.Options);
            Set(ui, "Controls", Scenes.Controls);
            Set(ui, "LevelIntroEaser", introEaser);
            Set(ui, "UndoNotifyEaser", undoEaser);
            Set(ui, "InLevelPointerUI", pointer);
            Set(ui, "LevelEndSound", a.LevelEndSound);

            // As saved in the scene: both menus start eased out (the pause menu active, off screen).
            pause.GetComponent<RectTransform>().anchorMin = new Vector2(0, 1);
            // Anchors are fractions of the parent rect, so y from 1 to 2 places the menu one full
            // height above the screen, the side its easer's dirY of 1 points to.
            pause.GetComponent<RectTransform>().anchorMax = new Vector2(1, 2);
            end.GetComponent<RectTransform>().anchorMin = new Vector2(0, -1);
            end.GetComponent<RectTransform>().anchorMax = new Vector2(1, 0);
            // The undo hint likewise waits one height below the screen, from y -1 to 0, matching
            // its easer's dirY of -1.
            undo.GetComponent<RectTransform>().anchorMin = new Vector2(0, -1);
            undo.GetComponent<RectTransform>().anchorMax = new Vector2(1, 0);
            return ui;
        }
    }
}
