/*
 * Automates the level select for tests. It pages forward through all reachable worlds, letting
 * each world's unlock animations finish and dismissing dialogs. It then walks backward to the
 * first world with an unlocked, uncompleted level and clicks that level's button.
 */
using CalmeTec;
using System.Collections;

public class LevelSelectAutoTestActor : AutoTestActor
{
    private LevelSelect LevelSelect;

    public override void StartTest()
    {
        LevelSelect = gameObject.scene.GetComponentInRootGameObjects<LevelSelect>();
        StartCoroutine(TestCoroutine());
    }

    private IEnumerator TestCoroutine()
    {
        // Modal dialogs are cleared every frame so unlock popups cannot stall track 0.
        while (!LevelSelect.UnlockActionSequencer.IsTrackComplete(0))
        {
            AutoTestPlayer.ClearModalDialog();
            yield return null;
        }

        bool nextWorld = true;

        while (nextWorld)
        {
            // NextWorld returns false at the last world or at a locked one, which ends the forward
            // pass.
            nextWorld = LevelSelect.NextWorld();

            while (!LevelSelect.UnlockActionSequencer.IsTrackComplete(0))
            {
                AutoTestPlayer.ClearModalDialog();
                yield return null;
            }
        }

        while (UIWindow.CurrentModalDialog != null)
        {
            AutoTestPlayer.ClearModalDialog();
            yield return null;
        }

        LevelSelectLevel levelToPlay = null;

        bool prevWorld = true;

        // Stops when a playable level is found or PreviousWorld fails at world 0.
        while(levelToPlay == null && prevWorld)
        {   
            levelToPlay = LevelSelect.CurrentWorld.FirstUnlockedUncompletedLevel;

            if(levelToPlay == null)
            {
                prevWorld = LevelSelect.PreviousWorld();

                while (!LevelSelect.UnlockActionSequencer.IsTrackComplete(0))
                {
                    AutoTestPlayer.ClearModalDialog();
                    yield return null;
                }
            }
        }

        if(levelToPlay != null)
        {
            var button = levelToPlay.GetComponentInChildren<UnityEngine.UI.Button>();

            // Clicking the button starts the level the same way a player would.
            button?.onClick?.Invoke();
        }

        yield break;
    }

    public override void UpdateTest()
    {
    }
}
