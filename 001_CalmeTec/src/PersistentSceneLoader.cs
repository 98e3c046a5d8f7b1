/*
 * Makes sure the manager scene is present during play by additively loading it by name on Start
 * when it is not already loaded.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using CalmeTec;

[ExecuteAlways]
public class PersistentSceneLoader : MonoBehaviour
{
    [SerializeField] private bool LoadInEditor = true;
    private const string ManagerScenePath = "Assets/Scenes/GameManager.unity";
    private const string ManagerSceneName = "GameManager";

    private void Start()
    {
        // ExecuteAlways makes Start run in edit mode too, so this check limits the load to play
        // mode.
        if (Application.IsPlaying(this))
        {
            if (!SceneManager.GetSceneByName(ManagerSceneName).isLoaded)
            {
                SceneManager.LoadScene(ManagerSceneName, LoadSceneMode.Additive);
            }
        }
    }

    private void Update()
    {
    }
}
