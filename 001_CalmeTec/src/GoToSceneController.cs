/*
 * Moves to the game manager's tutorial scene through the scene stack, doing nothing unless both
 * singletons exist.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using CalmeTec;

public class GoToSceneController : MonoBehaviour
{
    public void GoToTutorial()
    {
        if(GameManager.instance == null || SceneStack.Instance == null)
        {
            return;
        }
        SceneStack.Instance.TransitionToScene(GameManager.instance.TutorialScene, true, null);
    }
}
