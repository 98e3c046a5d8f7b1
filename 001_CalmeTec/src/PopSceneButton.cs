/*
 * Closes the current menu scene by popping the scenes stacked above it. When nothing could be
 * popped, it transitions to a fallback scene instead. With TransitionOnCancel set, Rewired player
 * 0's "Back" button triggers the same path.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Rewired;
using CalmeTec;

public class PopSceneButton : MonoBehaviour
{
    [SerializeField] bool TransitionOnCancel;
    [Tooltip("Transition to this fallback scene to in case there's nothing below this scene in the stack.")]
    [SerializeField] SceneReference TransitionToIfNothingBelow;
    [SerializeField] bool FadeOutMusicOnTransition = true;
    
    LazyInitRewiredPlayer _Player;
    Player Player => _Player.Get(0);

    public void OnPopScene()
    {
        if (SceneStack.Instance == null) return;

        if (!SceneStack.Instance.PopScenesOnTop())
        {
            SceneStack.Instance.TransitionToScene(TransitionToIfNothingBelow, FadeOutMusicOnTransition);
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
