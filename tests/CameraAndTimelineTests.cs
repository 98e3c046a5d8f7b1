/*
 * Opens Level2-3 from a fresh Play in every test, because xUnit builds a new instance of the class
 * for each test and the Play field is initialised with it. Each test drives the level with typed
 * commands and checks both the text Run returns and transforms found under the level. Level is
 * read anew on each use, so Find searches the most recently initialised level.
 */
using System.Linq;
using CalmeTec;
using UnityEngine;
using Xunit;

/// <summary>
/// Issue 13, jobs 6 and 8: the level camera's orbit, refocus and follow with what faces it, and
/// the celebration timeline's time skip, conditional activation and end signals, in "Far away" (2-3).
/// </summary>
public class CameraAndTimelineTests
{
    readonly Play Play = new Play();
    Level Level => Level.LastInitializedLevel;
    Transform Find(string path) => Level.transform.Find(path);

    [Fact]
    public void TheCameraStickTurnsAndRaisesTheOrbitWhichThenEasesBackToTheNearestCardinalSector()
    {
        Assert.Contains("[camera] Main Camera at (4, 6, -2): orbit 270°, radius 5, height 0", Play.OpenLevel("Level2-3"));
        // Right after the stick input the orbit has gone past 300° but stays under 310°; the later
        // wait lets it ease back to exactly 300°.
        Assert.Matches(@"orbit 30[1-9]°", Play.Run("axis CameraHorizontal 1 0.6"));
        Assert.Contains("orbit 300°, radius 5, height 0", Play.Run("wait 3"));

        // Raised, the orbit closes in (the radius curve), and settles back down.
        var cam = Camera.main.transform;
        // Distance from the rig to the camera in the horizontal plane only, so the orbit radius is
        // checked apart from the height; at rest it is 5, to two decimals.
        float Across() => new Vector2(cam.position.x - cam.parent.position.x, cam.position.z - cam.parent.position.z).magnitude;
        Assert.Equal(5f, Across(), 2);
        Assert.Contains("height 0.3", Play.Run("axis CameraVertical 1 0.5"));
        // Raised to height 0.3, the orbit radius has shrunk to between 4 and 4.9.
        Assert.InRange(Across(), 4f, 4.9f);
        // The trailing comma keeps this from matching a height such as 0.3, so it proves the
        // height is back to 0.
        Assert.Contains("radius 5, height 0,", Play.Run("wait 3"));
    }

    [Fact]
    public void TheRigFollowsTheTeleportTargetAndTheHaloAndHermitLabelFollowTheCamera()
    {
        Play.OpenLevel("Level2-3");
        var moved = Play.Run("axis CameraHorizontal 1 0.6", "press NextCharacter", "up", "up", "wait 3");
        Assert.Contains("looking at CameraRig (4, 0, 1.5)", moved);
        var cam = Camera.main.transform;
        var light = Find("Lantern/LanternLight");
        var halo = light.Find("Halo");
        // The halo's forward vector must match the camera's to within a distance of 1e-3.
        Assert.True(Vector3.Distance(cam.forward, halo.forward) < 1e-3f);
        // The halo must also sit 0.5 units from the light, on the line toward the camera.
        Assert.True(Vector3.Distance(light.position + (cam.position - light.position).normalized * 0.5f, halo.position) < 1e-3f);
        var label = (RectTransform)Find("Labels/HermitLabel");
        // The hermit's label is anchored at the hermit's screen point, to within 0.01.
        Assert.True(Vector2.Distance(Camera.main.WorldToScreenPoint(Find("Hermit").position), label.anchoredPosition) < 0.01f);
    }

    [Fact]
    public void TheCelebrationSkipsToItsBannerMarkerShowsTheBannerAndItsEndSignalsSendTheKnightsAwayAndEnchantTheHermit()
    {
        Play.OpenLevel("Level2-3");
        var shown = Play.Run("up", "up", "up", "press NextCharacter", "up", "up", "up");
        Assert.Contains("[timeline] Celebration playing at 1.0 of 1.5 s", shown); // 0.5 s in: 0.3 to 0.8 jumped over
        shown += Play.Run("wait 3");
        Assert.Contains("[text] Motto: Far apart, won together!", shown);
        Assert.False(Find("Banner").gameObject.activeSelf); // back as it was once played
        // Carriage returns are stripped so the newline-joined expectation matches either line
        // ending; the four lines must appear in this order.
        Assert.Contains("[level] Knight gone\n[level] Squire gone\n[level] Hermit gone\n[level] pig at (4, 0, 3)", shown.Replace("\r", ""));
    }

    [Fact]
    public void WhileAnInLevelMenuCountsAsOpenTheCelebrationNeitherSkipsItsLeadInNorShowsTheBanner()
    {
        Play.OpenLevel("Level2-3");
        Example.Kit.Set(GameManager.instance.InLevelUI.GetComponent<LevelUIMenuClosedCondition>(), "OverrideForTesting", true); // its test value: false
        var shown = Play.Run("up", "up", "up", "press NextCharacter", "up", "up", "up");
        Assert.Contains("[timeline] Celebration playing at 0.5 of 1.5 s", shown); // 0.5 s in, nothing jumped over
        shown += Play.Run("wait 3");
        // With the lead-in not skipped, the motto does not show within the three seconds.
        Assert.DoesNotContain("Motto", shown);
    }
}
