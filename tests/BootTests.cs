/*
 * Starts the game through Play and checks the boot path. The title brings in the GameManager scene
 * and the title music, and the black fade clears within three seconds. A return to the title does
 * not load the managers again. When a parent with ExplodeOnDestroy is destroyed, its Rigidbody
 * child is left standing with no parent.
 */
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
        // After three seconds the fade's alpha must be under 0.05, so a slower fade-in fails here.
        play.Host.Wait(3);
        Assert.True(SceneStack.Instance.BlackFade.canvasRenderer.GetAlpha() < 0.05f);
    }

    [Fact]
    public void BackAtTheTitleTheManagersAreNotLoadedAgain()
    {
        var play = new Play();
        string back = play.Run("click Play", "press Back");
        Assert.Contains("[scene] + TitleScreen", back);
        Assert.DoesNotContain("[scene] + GameManager", back);
    }

    [Fact]
    public void ThePiecesExplodeOnDestroyDetachesSurviveItAndCanBeDestroyedLater()
    {
        var play = new Play();
        var crate = new GameObject("Crate");
        crate.AddComponent<ExplodeOnDestroy>();
        var piece = new GameObject("Piece");
        piece.transform.SetParent(crate.transform);
        piece.AddComponent<Rigidbody>();
        // Destruction is only checked after Host.Frame, so the test relies on it having taken
        // effect by the end of that frame.
        Object.Destroy(crate);
        play.Host.Frame();
        Assert.True(crate == null);
        Assert.True(piece != null && piece.transform.parent == null);
        Object.Destroy(piece);
        play.Host.Frame();
        Assert.True(piece == null);
    }
}
