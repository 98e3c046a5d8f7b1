/*
 * Leaves the credits by popping any scenes stacked above. With nothing to pop, it goes to the
 * title screen when ReturnToTitleIfUnlocked is unlocked, and to the level select otherwise.
 * Rewired player 0's "Back" button triggers this when TransitionOnCancel is set.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Rewired;
using CalmeTec;

public class ReturnFromCreditsButton : MonoBehaviour
{
    [SerializeField] bool TransitionOnCancel;
    [SerializeField] SceneReference LevelSelectScene;
    [SerializeField] SceneReference TitleScreenScene;
    [SerializeField] UnlockCondition ReturnToTitleIfUnlocked;
    
    LazyInitRewiredPlayer _Player;
    Player Player => _Player.Get(0);

    public void OnPopScene()
    {
        if (SceneStack.Instance == null) return;

        if (!SceneStack.Instance.PopScenesOnTop())
        {
            // With nothing popped and no UnlockManager, no transition happens at all.
            if (UnlockManager.Instance == null) return;

            if (ReturnToTitleIfUnlocked != null && UnlockManager.IsUnlocked(ReturnToTitleIfUnlocked))
            {
                SceneStack.Instance.TransitionToScene(TitleScreenScene);
            }
            else
            {
                SceneStack.Instance.TransitionToScene(LevelSelectScene);
            }
        }
    }

    private void Update()
    {
        if (TransitionOnCancel && Player != null && Player.GetButtonDown("Back"))
        {
            OnPopScene();
        }
    }
}
