/*
 * Base for components that publish a view-projection matrix and the list of users that receive it.
 */
using UnityEngine;

namespace CalmeTec
{
    public abstract class CameraMatrixProvider:MonoBehaviour
    {
        public abstract Matrix4x4 CameraVP { get; protected set; }
        public abstract System.Collections.Generic.List<CameraMatrixUser> CameraMatrixUsers { get; set; }
    }
}
