/*
 * Moves the scene stack to SceneToLoad. This happens either through OnLoadScene as a UI event or,
 * when TransitionOnCancel is set, on the frame that player 0's "Back" button goes down.
 */
using CalmeTec;
using Rewired;
using UnityEngine;

public class TransitionToMenuSceneButton : MonoBehaviour
{
    // ------------------------ Serialized fields ------------------------
    [SerializeField] SceneReference SceneToLoad;
    [SerializeField] bool TransitionOnCancel;
    [SerializeField] bool FadeOutMusicOnTransition = true;

    // ------------------------ Private fields ------------------------
    LazyInitRewiredPlayer _Player;
    /// <summary>
    /// Player is fetched through the lazy wrapper on every access, and Update checks it for null
    /// before reading input.
    /// </summary>
    private Player Player => _Player.Get(0);


    // --------------------------- Event Methods ---------------------------


    // Loads the scene specified.
    public void OnLoadScene()
    {
        if (SceneStack.Instance == null)
        {
            return;
        }

        SceneStack.Instance.TransitionToScene(SceneToLoad, FadeOutMusicOnTransition);
    }


    // Called once per frame.
    private void Update()
    {
        if (TransitionOnCancel && Player != null && Player.GetButtonDown("Back"))
        {
            OnLoadScene();
        }
    }
}
