using UnityEngine;

/// <summary>
/// Defines a camera orbit, specifically for placing a camera at a defined
/// inclination and zoom distance.
/// </summary>
[ExecuteAlways]
[DisallowMultipleComponent]
public class CameraOrbitConfigurator : MonoBehaviour
{
    // Camera rotation (azimuth)
    [SerializeField]
    Transform CameraRot;

    // Camera (inclination)
    [SerializeField]
    Transform Camera;

    // Between +-90. + and - defines up direction. 
    [Range(-89f, 89f)]
    [SerializeField]
    float Inclination;

    // How far away the camera should be from CameraRot in units
    [Range(0f, 100f)]
    [SerializeField]
    float ZoomDistance;
}
