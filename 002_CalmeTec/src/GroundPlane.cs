/*
 * Snaps a direction to the nearest of the four world axis directions on the XZ plane. A
 * camera-relative input is first mapped onto the camera's right and forward vectors, and its y
 * component is ignored.
 */
using UnityEngine;

namespace CalmeTec 
{
    public static class GroundPlane 
    {
        public static Vector3Int CameraRelativeDirectionToWorldCardinalDirection(Vector3 cameraRelativeDirection, Camera camera)
        {
            return GetClosestCardinalDirection(cameraRelativeDirection.x * camera.transform.right + cameraRelativeDirection.z * camera.transform.forward);
        }

        public static Vector3Int GetClosestCardinalDirection(Vector3 direction)
        {
            // Ties, including the zero vector, go to z. A zero vector gives (0, 0, -1).
            if(Mathf.Abs(direction.x) > Mathf.Abs(direction.z))
            {
                return direction.x > 0 ? Vector3Int.right : Vector3Int.left;
            }
            else
            {
                return direction.z > 0 ? new Vector3Int(0, 0, 1) : new Vector3Int(0, 0, -1);
            }
        }
    }
}
