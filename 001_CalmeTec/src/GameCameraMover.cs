using UnityEngine;

/// <summary>
/// Smoothly moves the game camera towards TargetTransform each frame.
///
/// Set SmoothTime to change the smooth time.
/// </summary>
[DisallowMultipleComponent]
public class GameCameraMover : MonoBehaviour
{
    [SerializeField]
    public Transform GameCamera;
    [System.NonSerialized]
    public Transform TargetTransform;
    [SerializeField]
    public float SmoothTime = .5f;
    Vector3 velocity = Vector3.zero;

    private void Awake()
    {
        // A placeholder target so TargetTransform is never null right after Awake.
        TargetTransform = new GameObject("InitialCameraTarget").transform;
    }

    private void Update()
    {
        if (GameCamera != null && TargetTransform != null)
        {
            GameCamera.position = Vector3.SmoothDamp(
                GameCamera.position, TargetTransform.position, ref velocity, SmoothTime);
        }
    }
}
