/*
 * Component that only stores a serialized Radius, 0.4 by default.
 */
using UnityEngine;

public class TargetGizmo : MonoBehaviour {
    [SerializeField]
    float Radius = 0.4f;
}
