/*
 * Each late update, offsets a halo a fixed distance from its parent toward the camera when the
 * parent is in front of the camera, otherwise keeps it on the parent; it needs a parent transform.
 */
using UnityEngine;
using CalmeTec;

[RequireComponent(typeof(CameraFacingBillboard))]
public class LightHaloBillboard : MonoBehaviour
{
    [SerializeField] private float OffsetTowardsCamera = 0.5f;
    private LazyInitComponent<CameraFacingBillboard> _Facing;
    private CameraFacingBillboard Facing => _Facing.Get(this);

    private void LateUpdate()
    {
        if (Facing.Cam == null)
        {
            return;
        }
        Vector3 toCamera = Facing.Cam.transform.position - transform.parent.position;
        // toCamera points back at the camera, so a negative dot with the camera's forward means
        // the parent lies ahead of it.
        if (Vector3.Dot(toCamera, Facing.Cam.transform.forward) < 0f)
        {
            transform.position = transform.parent.position + toCamera.normalized * OffsetTowardsCamera;
        }
        else
        {
            transform.position = transform.parent.position;
        }
    }
}
