using CalmeTec;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class BootTests
{
    [Fact]
    public void TheTitleLoadsTheManagersOnceFadesInAndPlaysTheTitleMusic()
    {
        var play = new Play();
        string shown = play.Output.ToString();
        Assert.Contains("[audio] MusicPlayer: music_titlescreen", AudioSource.HostLog);
        Assert.Contains("[scene] + GameManager", shown);
        Assert.NotNull(GameManager.instance);
        Assert.False(SceneStack.Instance.IsLoadingOrFadingOut);
        Assert.Equal(0f, SceneStack.Instance.BlackFade.canvasRenderer.GetAlpha());
    }
}
