/*
 * Each test opens a level with a new Play, keeps the text that the opening printed, and inspects
 * both its "[look]" lines and the scene objects under the level's transform. Find resolves a child
 * path below the level root, and Ch finds a character by GameObject name. Several checks read
 * material values back through HostValue or GetColor to show that a value reached the renderers
 * that use it. The glance test turns on the static DeveloperControls flag and turns it off in a
 * finally block.
 */
using System.Linq;
using CalmeTec;
using Example;
using UnityEngine;
using Xunit;

/// <summary>
/// The level's look as the start shows it: ground tiles from the corner ids, water and
/// environment, the silhouette bake, decorations, capes' cloth, knights' colours, heads and
/// feathers, idle animations.
/// </summary>
public class LookTests
{
    Play Play;
    Level Level => Level.LastInitializedLevel;
    Transform Find(string path) => Level.transform.Find(path);
    Character Ch(string name) => Level.AllCharacters.First(c => c.name == name);

    string Open(string level)
    {
        Play = new Play();
        return Play.OpenLevel(level);
    }

    [Fact]
    public void GroundTilesArePickedByTheirCornerIdsWithTheExtraTileSetStackedOnMud()
    {
        var shown = Open("Level1-3");
        // Three mud tiles' inner cells, the mud-floor borders (rotated edge, inner corner, the diagonal), the rest floor.
        Assert.Contains("[look] ground tiles: F_F_F_F-GroundStone x8, F_F_F_F-GroundStoneCracked x14, F_F_M_M-BlendStoneEdge x8, "
            + "F_M_F_M-BlendStoneCross x1, M_F_F_F-BlendStoneInner x2, M_M_M_M-Mud x3, M_M_M_M-MudPebbles x3", shown);
        // The blend shapes, 8 edges, 1 cross and 2 inner corners, make the 11 BlendStone
        // renderers; the three mud cells each appear twice, as Mud and as MudPebbles, the extra
        // set stacked on top.
        Assert.Contains("[look] ground materials: BlendStone with BlendStoneMossy x11, GroundStone with StoneMossy x8, "
            + "GroundStoneCracked with StoneMossy x14, Mud with MudDark x3, MudPebbles with MudDark x3", shown);
    }

    [Fact]
    public void WaterPlaneCoversTheWaterTilesInTheLevelsColourWithStillWaves()
    {
        var shown = Open("Level1-1");
        // 2601 vertices make a 51 by 51 grid over the 10 by 10 plane.
        Assert.Contains("[look] water: 2601 vertices, 10.00 x 10.00 around (1.00, 1.50), colour (0.20, 0.45, 0.60, 0.80), wave speed 0.00", shown);
        var water = Find("WaterPlane");
        var bounds = water.GetComponent<MeshFilter>().sharedMesh.bounds;
        // The water tile's centre, taken into the plane's local space, must lie inside the mesh
        // bounds in x and z.
        var tile = water.InverseTransformPoint(new Vector3(1, 0, 1)); // the '~' tile
        Assert.InRange(tile.x, bounds.min.x, bounds.max.x);
        Assert.InRange(tile.z, bounds.min.z, bounds.max.z);
        Assert.Equal(Vector4.zero, water.GetComponent<Renderer>().sharedMaterial.HostValue("_WaveAmplitude"));
        Assert.Contains("LevelEdgeGrass x", shown);
    }

    [Fact]
    public void SilhouetteBakeHandsItsViewProjectionToTheGroundTilesAndTheWater()
    {
        var shown = Open("Level1-1");
        var silhouette = Level.GetComponentInChildren<BlurredSilhouetteRenderer>();
        var cam = silhouette.GetComponent<Camera>();
        Assert.True(cam.HostRenderCount > 0);
        // Clip-space x and y of zero put the level's middle on the camera's axis, and w of 10 is
        // its depth along that axis.
        var below = silhouette.CameraVP * new Vector4(1, 0, 1.5f, 1); // the level's middle, 10 below the camera
        Assert.True(Mathf.Abs(below.x) < 1e-4f && Mathf.Abs(below.y) < 1e-4f && Mathf.Abs(below.w - 10) < 1e-4f);
        var users = Find("GroundTiles").GetComponentsInChildren<Renderer>().Append(Find("WaterPlane").GetComponent<Renderer>()).ToList();
        // Each ground tile renderer and the water must carry the silhouette camera's exact
        // view-projection.
        Assert.All(users, r => Assert.Equal(silhouette.CameraVP, r.sharedMaterial.HostValue("_CameraVP")));
        Assert.Contains($"[look] silhouette: baked {cam.HostRenderCount}x, {users.Count} renderers use its view-projection", shown);
    }

    [Fact]
    public void DecorationsAreJitteredWithinTheirConfigLitFromTheSunAndTheBannerLoopsItsAnimation()
    {
        var shown = Open("Level1-1");
        var rock = Find("Decorations").GetChild(0);
        Assert.Equal("Rock", rock.name);
        // The rock's configured spot is (-0.5, 0, -0.5); the jitter may move it up to 0.15 in x
        // and in z but never leaves it exactly there.
        var offset = rock.position - new Vector3(-0.5f, 0, -0.5f);
        Assert.True(Mathf.Abs(offset.x) <= 0.15f && Mathf.Abs(offset.z) <= 0.15f && offset.magnitude > 0);
        Assert.Contains("[look] decorations: Rock at (", shown);
        // Casting to Vector4 sets w to 0, the form of a direction.
        var sun = (Vector4)Find("Sun").forward;
        Assert.Equal(sun, rock.GetComponent<Renderer>().sharedMaterial.HostValue("_SunDirection"));
        Assert.Contains("[look] Banner animation: loops Wave", Play.Run("wait 2.1"));
    }

    [Fact]
    public void ClothCapeMeshIsBentAlongThePathWithWavesFadingAtItsEnd()
    {
        var shown = Open("Level2-2");
        // Each piece's line ends with its wave sizes; the second piece's last value is 0, so the
        // waves fade out at the cape's end.
        Assert.Matches(@"\[look\] Squire cape cloth: 4 vertices [^;]+ waves 0.05/0.05; 4 vertices [^;]+ waves 0.05/0.00", shown);
        var front = Ch("Squire").Cape.NextCapePiece.transform.Find("Transformed cape");
        // The largest world x among the front piece's vertices; once the squire steps east it must
        // grow by more than 0.05.
        float Widest() => front.GetComponent<MeshFilter>().sharedMesh.vertices.Max(v => front.TransformPoint(v).x);
        float before = Widest();
        var moved = Play.Run("mouse Squire", "right");
        Assert.Contains("[look] Squire cape cloth: ", moved);
        Assert.True(Widest() > before + 0.05f); // the front piece bends after the knight, who stepped east
    }

    [Fact]
    public void KnightsWearTheirMaterialsColoursWithABrighterFeatherAndCapeCloth()
    {
        var shown = Open("Level2-2");
        // Cape and helmet keep the material colour and the feather is that colour times 1.3: grey
        // 0.5 gives 0.65 and full blue 1.0 gives 1.30.
        Assert.Contains("[look] Iron colours: cape (0.50, 0.50, 0.50, 1.00), helmet (0.50, 0.50, 0.50, 1.00), feather (0.65, 0.65, 0.65, 1.00)", shown);
        Assert.Contains("[look] Squire colours: cape (0.00, 0.00, 1.00, 1.00), helmet (0.00, 0.00, 1.00, 1.00), feather (0.00, 0.00, 1.30, 1.00)", shown);
        var cloth = Ch("Squire").Cape.NextCapePiece.transform.Find("Transformed cape").GetComponent<Renderer>();
        Assert.Equal(Color.blue, cloth.sharedMaterial.GetColor("_BaseColor"));
    }

    [Fact]
    public void GlanceKeyTurnsHeadsTowardsTheCameraWithFeathersFollowingUntilAMoveEndsIt()
    {
        Scenes.DeveloperControls = true;
        try
        {
            Open("Level1-1");
            // Ctrl+Shift+G leaves the glance held in the Keep state.
            var glance = Play.Run("key G ctrl shift", "wait 2");
            Assert.Matches(@"\[look\] Knight head: glance Keep, turned \d+°", glance);
            Assert.Equal(HeadTurner.GlanceState.Keep, Ch("Knight").HeadTurner.CurrentGlanceState);
            var anchor = Ch("Knight").transform.Find("Body/Head/FeatherAnchor").position;
            // The feather root follows the head's anchor to within 0.01 while the anchor has left
            // its straight-ahead spot, (0, 1.25, 0).
            Assert.True(Vector3.Distance(anchor, Find("Knight/FeatherRoot").position) < 0.01f);
            Assert.NotEqual(new Vector3(0, 1.25f, 0), Ch("Knight").transform.InverseTransformPoint(anchor));
            var moved = Play.Run("up");
            // A move ends the glance and the head faces straight again.
            Assert.Contains("[look] Knight head: straight", moved);
            Assert.Contains("[look] Knight feather: at (0.0, 1.3, 0.0) from the knight", moved);
        }
        finally
        {
            // The flag is static, so it is cleared even when an assertion fails.
            Scenes.DeveloperControls = false;
        }
    }

    [Fact]
    public void IdleKnightsPlayRandomIdleVariants()
    {
        Open("Level1-1");
        // Seven seconds of idling set the random idle trigger, logged as variant 0 or 1.
        var idle = Play.Run("wait 7");
        Assert.Matches(@"\[look\] Knight idle: variant [01]", idle);
        Assert.Contains("RandomIdleTrigger", Ch("Knight").CharacterAnimator.HostTriggers);
    }
}
