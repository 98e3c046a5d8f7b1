using System.Collections;
using CalmeTec;
using UnityEngine;

/// <summary>
/// Title menu: loads the background scene, starts title music once loading ends, and opens the
/// other menus.
/// </summary>
public class TitleScreenController : MonoBehaviour
{
    // ------------------------ Serialized fields ------------------------
    [SerializeField] SceneReference Options = null;
    [SerializeField] SceneReference Controls = null;
    [SerializeField] SceneReference Credits = null;
    [SerializeField] SceneReference ChooseSaveSlot = null;
    [SerializeField] SceneReference BackgroundScene = null;

    // --------------------------- MonoBehaviour Methods ---------------------------


    // Called when the script instance is being loaded.
    private void Awake()
    {
        StartCoroutine(UpdateStateOnSceneStackInit());
    }


    // Loads the title screen music after all active scenes have finished loading.
    // This is to ensure that the music plays even if the player sits on the title screen for over the buffered audio time
    private IEnumerator UpdateStateOnSceneStackInit()
    {
        while (SceneStack.Instance == null)
        {
            yield return null;
        }

        yield return null;

        // An empty scene reference skips the background load.
        if (!string.IsNullOrEmpty(BackgroundScene))
        {
            SceneStack.Instance.LoadSceneAtTop(BackgroundScene);
            gameObject.scene.GetComponentInRootGameObjects<SceneInStack>().SecondaryLoadingDone = true;
        }

        // Includes the background scene just requested, so music starts only after it has loaded.
        while (SceneStack.Instance.IsAnySceneLoading)
        {
            yield return null;
        }

        // Without a MusicPlayer no music plays.
        MusicPlayer.FirstInstance?.Play("titlescreen");
    }


    // --------------------------- Event Methods ---------------------------

    // Loads the choose save slot scene.
    public void OnPlay()
    {
        if (GameManager.instance == null || SceneStack.Instance == null)
        {
            return;
        }

        // Unlike the menus below, which are pushed on top of this scene, save-slot choice
        // transitions away from it.
        SceneStack.Instance.TransitionToScene(ChooseSaveSlot);
    }

    // Loads the credits scene.
    public void OnCredits()
    {
        if(SceneStack.Instance == null || Credits == null)
        {
            return;
        }

        SceneStack.Instance.PushSceneOnTop(Credits);
    }

    // Loads the options scene.
    public void OnOptions()
    {
        if (SceneStack.Instance == null || Options == null)
        {
            return;
        }

        SceneStack.Instance.PushSceneOnTop(Options);
    }

    // Loads the controls scene.
    public void OnControls()
    {
        if (SceneStack.Instance == null || Controls == null)
        {
            return;
        }

        SceneStack.Instance.PushSceneOnTop(Controls);
    }

    // Opens the developers Twitter page.
    public void OnFollow()
    {
        Application.OpenURL("https://twitter.com/example_studio");
    }

    // Quits the application.
    public void OnQuit()
    {
        Application.Quit();
    }
}
