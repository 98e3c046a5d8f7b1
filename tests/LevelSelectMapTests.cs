/*
 * Each test plays from the title into the level select and checks the map's log lines and, where
 * it matters, the world positions of the dotted paths drawn between nodes. Node finds a node by
 * GameObject name among all loaded LevelSelectNodes and throws unless exactly one matches. Dots
 * gathers the child dots of every DottedPath below a node. The ray test checks the rectangle
 * intersection on its own, with no scene.
 */
using System.Linq;
using CalmeTec;
using Example;
using UnityEngine;
using Xunit;

public class LevelSelectMapTests
{
    static LevelSelectNode Node(string name) => Object.FindObjectsOfType<LevelSelectNode>().Single(n => n.name == name);

    /// <summary>The dots of the paths drawn to a node, in world space.</summary>
    static Vector3[] Dots(LevelSelectNode node) => node.GetComponentsInChildren<DottedPath>().SelectMany(p => p.transform.Cast<Transform>()).Select(d => d.position).ToArray();

    [Fact]
    public void OnceTheFirstLevelUnlocksDottedPathsRunFromItsEdgeToTheEdgesOfTheLevelsItOpens()
    {
        var play = new Play();
        // Up, up and submit solve the tutorial; the map then shows the levels it opens together
        // with their dot counts.
        string map = play.Run("click Play", "click Slot1", "click Continue", "up", "up", "press UISubmit");
        Assert.Contains("[map] Level1-2: locked, path (6 dots)", map);
        Assert.Contains("[map] Level1-3: locked, path (21 dots)", map);

        var from = (RectTransform)Node("Level1-1").transform;
        var to = (RectTransform)Node("Level1-2").transform;
        var dots = Dots(Node("Level1-2"));
        // The first dot lies at the x of the source node's right edge and the last at the target's
        // left edge, both taken from local rect coordinates into world space; all dots share the
        // source's y, so this path is a horizontal line.
        Assert.Equal(from.TransformPoint(new Vector3(from.rect.xMax, 0, 0)).x, dots.First().x, 3);
        Assert.Equal(to.TransformPoint(new Vector3(to.rect.xMin, 0, 0)).x, dots.Last().x, 3);
        Assert.All(dots, d => Assert.Equal(from.position.y, d.y, 3));
    }

    [Fact]
    public void ARayFromOutsideARectMeetsItWhereItEntersBothSlabsAndMissesItPointingAway()
    {
        var rect = new Rect(0, 0, 2, 2);
        // From (-1,-2) along the diagonal the ray enters the x slab at (0,-1) after √2 and the y
        // slab at (1,0) after 2√2; the later of the two entries is where it enters the rect.
        Assert.True(rect.IntersectRay(new Ray2D(new Vector2(-1, -2), new Vector2(1, 1)), out float distance));
        Assert.Equal(2 * Mathf.Sqrt(2), distance, 3); // at (1, 0) on the bottom edge
        Assert.False(rect.IntersectRay(new Ray2D(new Vector2(4, 4), new Vector2(1, 1)), out _));
    }

    [Fact]
    public void AHiddenGateCannotBeSelected()
    {
        var play = new Play();
        Assert.Contains("[map] Gate1: hidden", play.Run("click Play", "click Slot1", "click Continue", "up", "up", "press UISubmit"));
        Assert.DoesNotContain("[selected] Gate1", play.Run("down", "right", "right"));
    }

    [Fact]
    public void TheMetalCapeLevelShowsItsDecorationOnceUnlockedAndGetsNoPathFromANormalLevel()
    {
        var play = new Play();
        play.Run("click Play", "click Slot1");
        // Unlocking TutorialDone, L11 and L13 and reloading the level select still leaves Level2-2
        // hidden; unlocking L21 as well opens it.
        foreach (var c in new[] { Scenes.Assets.TutorialDone, Scenes.Assets.L11, Scenes.Assets.L13 }) UnlockManager.Unlock(c);
        SceneStack.Instance.TransitionToScene(Scenes.LevelSelect);
        play.Host.Settle();
        Assert.Contains("[map] Level2-2: hidden", play.Run("click World2Button"));

        UnlockManager.Unlock(Scenes.Assets.L21);
        SceneStack.Instance.TransitionToScene(Scenes.LevelSelect);
        play.Host.Settle();
        string map = play.Run("click World2Button");
        Assert.Contains("[map] Level2-2: open, SpecialMetalCape (MetalCapeBadge)\n", map);
        Assert.Contains("[map] Level2-3: open, path (", map);
        // The special level opens with its badge but no dots lead to it, while Level2-3 still gets
        // a path.
        Assert.Empty(Dots(Node("Level2-2")));
    }
}
