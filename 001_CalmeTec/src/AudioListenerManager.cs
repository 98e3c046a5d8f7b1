/*
 * Keeps this object's position and rotation matched to the main camera. It looks the camera up
 * again after each scene load, and it does nothing while no main camera is found.
 */
using UnityEngine.SceneManagement;
using UnityEngine;

public class AudioListenerManager : MonoBehaviour {
    private Transform FollowTransform;

    private void Start() {
        FollowTransform = Camera.main?.transform;
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    private void OnSceneLoaded(Scene scene, LoadSceneMode mode) {
        FollowTransform = Camera.main?.transform;
        UpdateTransform();
    }

    private void UpdateTransform() {
        if (FollowTransform != null) {
            transform.position = FollowTransform.position;
            transform.rotation = FollowTransform.rotation;
        }
    }

    /// <summary>
    /// LateUpdate runs after every Update in a frame, so any camera movement made that frame is
    /// copied before rendering.
    /// </summary>
    private void LateUpdate() {
        UpdateTransform();
    }
}
