/*
 * Holds a camera placement as a height offset, an angle and a radius.
 */
using UnityEngine;

public struct CameraControllerPosition {
    public float HeightOffset;
    public float Angle;
    public float Radius;
}
