/*
 * Each test starts the game with its own Play and feeds it typed commands: clicks, presses, and
 * pad, mouse and key input. It then checks the tagged lines Run returns, such as [prompt],
 * [cursor], [ui input], [selected], [scroll] and [colour], along with the shared
 * AudioSource.HostLog.
 */
using UnityEngine;
using Xunit;

/// <summary>
/// Issue 13, jobs 1-3: control-help prompts that follow the keyboard layout and the last used
/// controller, the cursor and the UI input the level switches off, and UI focus (windows,
/// selection colours and sounds, a scroll view that follows the selection, a key pressing buttons).
/// </summary>
public class ControlAndFocusTests
{
    [Fact]
    public void PromptsFollowTheLastUsedControllerAndTheKeyboardLayout()
    {
        var play = new Play();
        string keys = play.Run("click Controls");
        Assert.Contains("[prompt] UndoPrompt: key_cap \"Z\", key_cap \"Backspace\"", keys);
        Assert.Contains("[prompt] PickCharacterPrompt: key_cap \"1\", key_cap \"2\", key_cap \"3\", key_cap \"4\", key_cap \"5\"", keys);
        // With the keyboard as the last used controller, no camera prompt is shown at all.
        Assert.DoesNotContain("CameraPrompt", keys);

        // A single pad input makes the pad the last used controller, so the prompts switch to pad
        // names and the camera prompt appears.
        string pad = play.Run("pad up");
        Assert.Contains("[prompt] UndoPrompt: pad_B", pad);
        Assert.Contains("[prompt] CameraPrompt: pad_RightStickX, pad_RightStickY", pad);
        Assert.Contains("[text] MoveVerticalPrompt: Left Stick Y", pad);

        // Toggling the keyboard layout in Options changes the first Undo key shown from Z to W,
        // while Backspace stays.
        play.Run("press Back", "click Options", "click KeyboardLayout", "press Back");
        Assert.Contains("[prompt] UndoPrompt: key_cap \"W\", key_cap \"Backspace\"", play.Run("click Controls"));
    }

    [Fact]
    public void TheCursorHidesOnAMoveAndShowsWithTheMouseAndTheLevelTakesUIButtonsWhileNoMenuIsOpen()
    {
        var play = new Play();
        // On entering a level the pointer is on and the UI buttons are off, leaving the buttons to
        // level input.
        Assert.Contains("[ui input] pointer on, buttons off", play.OpenLevel("Level1-1"));
        string moved = play.Run("up");
        Assert.Contains("[cursor] hidden", moved);
        Assert.Contains("[ui input] pointer off, buttons off", moved);
        string mouse = play.Run("mouse Knight");
        Assert.Contains("[cursor] shown", mouse);
        Assert.Contains("[ui input] pointer on, buttons off", mouse);
        // Opening the pause menu hands the buttons back to the UI.
        Assert.Contains("[ui input] pointer on, buttons on", play.Run("press Pause"));
    }

    [Fact]
    public void AMousePressOnTheLevelsUIClicksItAndIsOverTheEventSystemsUIForTheLevelsClickReceiver()
    {
        var play = new Play();
        play.OpenLevel("Level1-1");
        play.Run("up", "mouse Knight");
        Assert.False(new CalmeTec.Pointer().IsOverEventSystemGameObject());
        // The earlier up used one move, so the count falling back to 0 shows the click reached the
        // level's UndoButton.
        Assert.Contains("Moves used: 0", play.Run("mouse UndoButton"));
        // After that click the pointer counts as over an event-system object, unlike when it was
        // over the Knight.
        Assert.True(new CalmeTec.Pointer().IsOverEventSystemGameObject());
    }

    [Fact]
    public void AWindowSwitchedOffUnderAModalTakesFocusWhenSwitchedOnAfterTheModalClosed()
    {
        var play = new Play();
        play.Run("click Options");
        var title = GameObject.Find("TitleCanvas");
        // The title canvas is switched off while the Options modal is open and switched on again
        // only after Back has closed the modal.
        title.SetActive(false);
        play.Run("click Back");
        title.SetActive(true);
        Assert.Contains("[selected] Controls", play.Run("down")); // from Options, where it was left
    }

    [Fact]
    public void TheListScrollsToTheSelectedRowWhichLightsUpAndAKeyPressesBackRestoringTheTitlesSelection()
    {
        var play = new Play();
        // Two downs and a submit open Controls from the title; the selection returns there at the
        // end.
        play.Run("down", "down", "press UISubmit");
        string up = play.Run("up");
        Assert.Contains("[selected] RowPause", up);
        // Selecting RowPause scrolls the list fully, to 100 %. The row turns #FFCC33 until the
        // selection moves on, and then it returns to #FFFFFF.
        Assert.Contains("[scroll] ControlsList: 100 %", up);
        Assert.Contains("[colour] RowPause: #FFCC33", up);
        Assert.Contains("[audio] GameManager: ui_select", AudioSource.HostLog);
        Assert.Contains("[colour] RowPause: #FFFFFF", play.Run("down"));

        // Keypad Enter presses Back, which closes the Controls scene.
        string back = play.Run("key KeypadEnter");
        Assert.Contains("[audio] GameManager: ui_press", AudioSource.HostLog);
        Assert.Contains("[scene] - Controls", back);
        Assert.Contains("[selected] Controls", back);
    }
}
