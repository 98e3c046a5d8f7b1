using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Issue 13, jobs 4 and 5: the music (each screen's track, the fade-out on transitions, ducking
/// under the level select's jingles, the pause menu's mixer snapshot) and the sound effects (steps
/// by tile and cape, the drawbridge, voices held back per voice, UI sounds), from the start with
/// typed input.
/// </summary>
public class AudioTests
{
    static readonly string[] ToLevelSelect = { "click Play", "click Slot1", "click Continue", "up", "up", "press UISubmit" };

    /// <summary>The [audio] lines of one kind of sound (e.g. "step_", "MusicPlayer"), in order.</summary>
    static string[] Heard(string part) => AudioSource.HostLog.Where(l => l.Contains(part)).ToArray();

    // ------------------------------------------------------------------ 4 music

    [Fact]
    public void EachScreenPlaysItsTrackAndATransitionFadesTheOldOneOut()
    {
        var play = new Play();
        Assert.Contains("[music] music_titlescreen volume 50 % to 0 % in 0.8 s", play.Run("click Play", "click Slot1"));
        Assert.Contains("[music] music_intro volume 50 % to 0 % in 0.8 s", play.Run(ToLevelSelect.Skip(2).ToArray()));
        play.OpenLevel("Level2-1");
        Assert.Equal(new[] { "titlescreen", "intro", "inlevel_1", "goal_fanfare", "levelselect", "inlevel_2" },
            Heard("MusicPlayer").Select(l => l.Replace("[audio] MusicPlayer: ", "").Replace("music_", "")));
    }

    [Fact]
    public void UnlockingAndCompletingAWorldDucksTheLevelSelectMusicUnderItsJingle()
    {
        var play = new Play();
        play.Run(ToLevelSelect);
        play.Run("click PlayLevel1-1", "up", "up", "up", "right", "right", "press UISubmit");
        string shown = play.Run("click PlayLevel1-3", "up", "up", "right", "right", "press UISubmit");
        Assert.Contains("[audio] World2Button: world_unlocked", AudioSource.HostLog);
        Assert.Contains("[music] music_levelselect volume 50 % to 5 % in 0.1 s", shown);
        Assert.Contains("[music] music_levelselect volume 5 % to 50 % in 0.5 s", play.Run("wait 4"));
        shown = play.Run("click PlayLevel1-2", "right", "right", "up", "up", "up", "left", "left", "press UISubmit");
        Assert.Contains("[audio] World1Button: world_complete", AudioSource.HostLog);
        Assert.Contains("[music] music_levelselect volume 50 % to 0 % in 0.1 s", shown);
        play.Run("click PlayLevel1-1");
        Assert.Equal(0.5f, CalmeTec.MusicPlayer.FirstInstance.GetComponent<AudioSource>().volume); // the duck ends with its button's scene
    }

    [Fact]
    public void ThePauseMenuMovesTheMixerToItsMenuSnapshotAndBack()
    {
        var play = new Play();
        play.OpenLevel("Level1-1");
        Assert.Contains("[mixer] snapshot InMenu (0.6 s)", play.Run("press Pause"));
        Assert.Contains("[mixer] snapshot Default (0.6 s)", play.Run("wait 1", "press Pause"));
    }

    // ------------------------------------------------------------------ 5 sound effects

    [Fact]
    public void AStepSoundsOfTheTileItEndsOnAndOfACapeLyingThere()
    {
        var play = new Play();
        play.OpenLevel("Level2-1");
        play.Run("right", "right", "right", "press ResetLevel"); // ramp, platform, the squire's head
        play.Run("right", "right", "press PickCharacter2", "up", "left", "left", "left", "down", "right"); // the squire onto the cape on the ramp
        Assert.Equal(new[] { "Knight: step_wood", "Knight: step_wood", "Knight: step_helmet", "Knight: step_wood", "Knight: step_wood",
            "Squire: step_stone", "Squire: step_stone", "Squire: step_stone", "Squire: step_stone", "Squire: step_stone", "Squire: step_cape_wood" },
            Heard(": step_").Select(l => l.Substring(8)));

        play = new Play();
        play.OpenLevel("Level2-2");
        play.Run("press PickCharacter3", "up", "press PickCharacter2", "left", "left"); // the squire into mud, the lord onto the iron knight's cape
        Assert.Equal(new[] { "Squire: step_mud", "Lord: step_cape", "RigidCape(Clone): step_stone", "Lord: step_stone", "RigidCape(Clone): step_cape" },
            Heard(": step_").Select(l => l.Substring(8)));
    }

    [Fact]
    public void AKnightsVoiceIsHeldBackForHalfASecondAfterItsIdleHum()
    {
        var play = new Play();
        play.OpenLevel("Level1-1");
        play.Run("up");
        for (int i = 0; i < 600 && AudioSource.HostLog.Last() != "[audio] Knight: idle_hum"; i++) play.Host.Frame();
        play.Run("right"); // into the water, on the hum's voice
        Assert.Equal("[audio] Knight: idle_hum", AudioSource.HostLog.Last());
        play.Run("right");
        Assert.Equal("[audio] Knight: refuse_step", AudioSource.HostLog.Last());
    }

    [Fact]
    public void ControlsSoundWhenThePlayerSelectsOrPressesThemAndAVolumeSliderWhenSet()
    {
        var play = new Play();
        play.Run("click Options", "down", "set SFXVolume 0.5");
        Assert.Equal(new[] { "GameManager: ui_select", "GameManager: ui_press", "GameManager: ui_select", "SFXVolume: ui_press" },
            AudioSource.HostLog.Skip(1).Select(l => l.Substring(8)));
    }
}
