/*
 * Drives the menus end to end through Play, typing command lines such as "click Play" or "wait 3"
 * and asserting on the text the host printed during those lines, on engine objects found in the
 * scene, or on game statics. Each test builds a fresh Play, so state starts over per test; tests
 * that need persistence pass the first Play's DataFolder to a second one, which reads the same
 * save folder. Output lines are matched by prefix: "[scene] +" and "[scene] -" for scenes added
 * and removed, "[text]" for label contents, "[value]" for control values, and "[selected]" for the
 * focused element.
 */
using System.Linq;
using System.Reflection;
using CalmeTec;
using Example;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Events;
using UnityEngine.Rendering;
using UnityEngine.Rendering.LWRP;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

public class MenuTests
{
    /// <summary>
    /// Shared command sequence: Play, the second slot, Continue past the intro, then two "up" moves
    /// and a submit that win the tutorial, which the later tests show by landing on LevelSelect
    /// with TutorialDone unlocked.
    /// </summary>
    static readonly string[] IntoTutorialAndWin = { "click Play", "click Slot2", "click Continue", "up", "up", "press UISubmit" };

    // ------------------------------------------------------------------ title menu

    [Fact]
    public void TitleMenuPushesOptionsControlsAndCreditsOverTheTitleAndPopsThemBack()
    {
        var play = new Play();
        // Each submenu is pushed over the title: the title is never removed, and Back removes only
        // the submenu, so the next pass of the loop starts from the title again.
        foreach (var menu in new[] { "Options", "Controls", "Credits" })
        {
            string opened = play.Run("click " + menu);
            Assert.Contains("[scene] + " + menu, opened);
            Assert.DoesNotContain("[scene] - TitleScreen", opened);
            Assert.Contains("[scene] - " + menu, play.Run("click Back"));
        }
        // Output.ToString() holds everything printed since this Play began, not only the last Run,
        // so the Controls screen's default QWERTY prompt (W) is found here.
        Assert.Contains("[text] MoveVerticalPrompt: W", play.Output.ToString());
        // Besides the Back button, the Back input action also closes Options.
        Assert.Contains("[scene] - Options", play.Run("click Options", "press Back"));
    }

    // ------------------------------------------------------------------ save slots

    [Fact]
    public void EachSlotShowsItsOwnCompletionAndTheChosenSlotIsRememberedAcrossARestart()
    {
        var first = new Play();
        // Opening the slots replaces the title rather than pushing over it, and a fresh folder
        // reports the first slot as the one in use.
        string slots = first.Run("click Play");
        Assert.Contains("[scene] - TitleScreen", slots);
        Assert.Contains("[text] CurrentSlot: Currently in use: Save 1", slots);
        first.Run(IntoTutorialAndWin);

        // A second Play over the same data folder resets the engine and statics but keeps the save
        // file, so what it shows came from disk: Slot2, chosen earlier, is reported as current.
        var again = new Play(dataFolder: first.DataFolder);
        string shown = again.Run("click Play");
        Assert.Contains("[text] CurrentSlot: Currently in use: Save 2", shown);
        // The expected percentage is read from UnlockManager after the reload rather than written
        // out; the NotEqual check makes sure the tutorial win counted, so the slot checks below
        // are not 0.0% matched against 0.0%.
        string done = UnlockManager.GetCompletedPercentageString();
        Assert.NotEqual("0.0%", done);
        Assert.Contains("[text] CurrentSlotCompleted: Completed: " + done, shown);
        // Slot1 was never played, so it stays at 0.0% while Slot2 shows the same value as the
        // current slot.
        Assert.Contains("[text] Slot1Completed: 0.0%", shown);
        Assert.Contains("[text] Slot2Completed: " + done, shown);
    }

    [Fact]
    public void DeletingAsksForConfirmationThenClearsOnlyThatSlot()
    {
        var play = new Play();
        play.Run(IntoTutorialAndWin);
        play.Run("press Back", "click Play");
        Assert.Contains("[text] DialogText: Delete this save?", play.Run("click Delete"));
        // Cancelling must leave the slot's tutorial unlock in place.
        play.Run("click CancelDelete", "wait 1");
        Assert.True(UnlockManager.IsUnlocked(Scenes.Assets.TutorialDone));

        // Confirming resets Slot2 to 0.0% and removes its unlocks from UnlockManager, since it is
        // the slot in use.
        string cleared = play.Run("click Delete", "click ConfirmDelete", "wait 1");
        Assert.Contains("[text] Slot2Completed: 0.0%", cleared);
        Assert.False(UnlockManager.IsUnlocked(Scenes.Assets.TutorialDone));
        Assert.Contains("[scene] - SaveSlots", play.Run("click BackFromSlots"));
    }

    // ------------------------------------------------------------------ into the game

    [Fact]
    public void ASlotChosenFromOptionsIsUsedWithoutLeavingTheOptions()
    {
        var play = new Play();
        // Picking Slot2 from inside Options switches the current slot without starting the game:
        // no Intro scene appears in the output.
        string chosen = play.Run("click Options", "click SaveSlots", "click Slot2");
        Assert.Contains("[text] CurrentSlot: Currently in use: Save 2", chosen);
        Assert.DoesNotContain("Intro", chosen);
    }

    [Fact]
    public void ANewSlotGoesToTheIntroAndTutorialAndAPlayedOneToTheLevelSelect()
    {
        var play = new Play();
        // A slot with no progress goes through Intro and Tutorial; once the tutorial is won,
        // choosing the same slot goes straight to LevelSelect and the Intro is skipped.
        Assert.Contains("[scene] + Intro", play.Run("click Play", "click Slot2"));
        Assert.Contains("[scene] + Tutorial", play.Run("click Continue"));
        Assert.Contains("[scene] + LevelSelect", play.Run("up", "up", "press UISubmit"));
        string again = play.Run("press Back", "click Play", "click Slot2");
        Assert.Contains("[scene] + LevelSelect", again);
        Assert.DoesNotContain("Intro", again);
    }

    // ------------------------------------------------------------------ credits

    [Fact]
    public void CreditsScrollByThemselvesAndWithTheStickAndReturnToTheTitle()
    {
        var play = new Play();
        play.Run("click Credits");
        // The credits view starts at the top, where ScrollRect's verticalNormalizedPosition is 1
        // (0 is the bottom).
        var scroll = Object.FindObjectOfType<ScrollRect>();
        Assert.Equal(1f, scroll.verticalNormalizedPosition);
        play.Run("wait 3");
        // After three seconds with no input the position has dropped below 1 on its own.
        float auto = scroll.verticalNormalizedPosition;
        Assert.True(auto < 1f);
        play.Run("down");
        // One "down" step has to move more than 0.03 past where the auto-scroll alone had reached,
        // so the stick adds to the scroll.
        Assert.True(scroll.verticalNormalizedPosition < auto - 0.03f);
        // Holding UIVertical at -1 drives the view to the bottom, which the scroller reports as
        // 100 %.
        Assert.Contains("[scroll] Scroller: 100 %", play.Run("axis UIVertical -1 4"));
        // Leaving pops Credits and puts focus back on the title's Credits button.
        string back = play.Run("click Back");
        Assert.Contains("[scene] - Credits", back);
        Assert.Contains("[selected] Credits", back);
    }

    [Fact]
    public void CreditsWithNothingBelowReturnToTheLevelSelect()
    {
        var play = new Play();
        play.Run("click Play", "click Slot1", "click Continue", "up", "up", "press UISubmit");
        // Here Credits replaces LevelSelect through a transition instead of being pushed over the
        // title, so no layer sits below it; Back must then load LevelSelect.
        Assert.True(SceneStack.Instance.TransitionToScene(Scenes.Credits));
        play.Host.Settle();
        Assert.Contains("[scene] + LevelSelect", play.Run("click Back"));
    }

    // ------------------------------------------------------------------ options

    [Fact]
    public void VolumesSetTheMixerInDecibels()
    {
        var play = new Play();
        // The sliders take perceptual values from 0 to 1; the mixer must hold the decibel value
        // AudioSettingsHelper.ConvertPerceptualToDB gives for each, compared to three decimal
        // places.
        play.Run("click Options", "set MusicVolume 0.5", "set SFXVolume 0.25", "click Back");
        var mixer = (AudioMixer)Kit.Get(GameManager.instance, "Mixer");
        Assert.True(mixer.GetFloat("MusicVolume", out float db));
        Assert.Equal(AudioSettingsHelper.ConvertPerceptualToDB(0.5f), db, 3);
        Assert.True(mixer.GetFloat("SFXVolume", out db));
        Assert.Equal(AudioSettingsHelper.ConvertPerceptualToDB(0.25f), db, 3);
    }

    [Fact]
    public void ResolutionFullscreenAndRenderScaleApply()
    {
        // Two resolutions are offered and the screen starts windowed at 1280 x 720, so dropdown
        // index 1 is 1920 x 1080.
        Screen.resolutions = new[] { new Resolution { width = 1280, height = 720 }, new Resolution { width = 1920, height = 1080 } };
        Screen.SetResolution(1280, 720, false);
        try
        {
            var play = new Play();
            string graphics = play.Run("click Options", "click Graphics");
            Assert.Contains("[value] Resolution = 1280 x 720", graphics);
            // Resolution index 1 sets a 1920-wide screen, RenderScale index 0 gives the pipeline
            // asset a render scale of 0.5, and the toggle sets full screen.
            play.Run("set Resolution 1", "set RenderScale 0", "set Fullscreen on");
            Assert.Equal(1920, Screen.width);
            Assert.True(Screen.fullScreen);
            Assert.Equal(0.5f, ((LightweightRenderPipelineAsset)GraphicsSettings.renderPipelineAsset).renderScale);
            Assert.Contains("[scene] - GraphicsOptions", play.Run("click BackFromGraphics"));
        }
        finally
        {
            // Clearing the list in finally keeps a failed assertion from leaving the two-entry
            // list in place for later tests.
            Screen.resolutions = null;
        }
    }

    [Fact]
    public void ALayoutChangeRefillsTheOptionsWithoutPilingUpEntriesOrListeners()
    {
        var play = new Play();
        play.Run("click Options", "click Graphics");
        // The graphics menu's controller, run again as the layout button runs its own.
        var options = Object.FindObjectsOfType<OptionsController>().Single(o => Kit.Get(o, "RenderScaleDropdown") != null);
        // Two toggles bring the layout back to where it was while rebuilding the controls twice;
        // if entries or listeners were added without clearing, the counts below would grow.
        options.OnToggleKeyboardLayout();
        options.OnToggleKeyboardLayout();
        var renderScale = (TMP_Dropdown)Kit.Get(options, "RenderScaleDropdown");
        var resolution = (TMP_Dropdown)Kit.Get(options, "ResolutionDropdown");
        Assert.Equal(3, renderScale.options.Count);
        // Resolutions are listed once per width and height, so two modes that differ only in
        // refresh rate share one entry.
        Assert.Equal(Screen.resolutions.Select(r => (r.width, r.height)).Distinct().Count(), resolution.options.Count);
        // UnityEventBase keeps runtime listeners in its private listeners field, read here by
        // reflection; each event must hold exactly one after the rebuilds.
        var listeners = typeof(UnityEventBase).GetField("listeners", BindingFlags.NonPublic | BindingFlags.Instance);
        foreach (UnityEventBase e in new UnityEventBase[] { renderScale.onValueChanged, resolution.onValueChanged, ((Toggle)Kit.Get(options, "FullscreenToggle")).onValueChanged })
        {
            Assert.Single((System.Collections.IList)listeners.GetValue(e));
        }
    }

    [Fact]
    public void TheKeyboardLayoutTogglesTheMapsAndItsLabel()
    {
        var play = new Play();
        // Each click flips the layout: AZERTY makes vertical movement show Z on the Controls
        // screen, and the next click goes back to QWERTY.
        Assert.Contains("[text] KeyboardLayout: Layout: AZERTY", play.Run("click Options", "click KeyboardLayout"));
        Assert.Contains("[text] MoveVerticalPrompt: Z", play.Run("click Back", "click Controls"));
        Assert.Contains("[text] KeyboardLayout: Layout: QWERTY", play.Run("click Back", "click Options", "click KeyboardLayout"));
    }

    [Fact]
    public void TheMouseTogglesShowAndSetTheMouseOptions()
    {
        var play = new Play();
        // Defaults are mouse UI off and mouse movement on; after both are flipped and the menu is
        // left, GameManager reports the new values.
        string gameplay = play.Run("click Options", "click Gameplay");
        Assert.Contains("[value] MouseUI = off", gameplay);
        Assert.Contains("[value] MouseMovement = on", gameplay);
        play.Run("set MouseUI on", "set MouseMovement off");
        Assert.Contains("[scene] - GameplayOptions", play.Run("click BackFromGameplay"));
        Assert.True(GameManager.instance.MouseUIAlwaysOn);
        Assert.False(GameManager.instance.MouseMovementEnabled);
    }
}
