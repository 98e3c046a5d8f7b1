using UnityEngine;

namespace CalmeTec
{
    /// <summary>
    /// Makes an object always face towards a camera
    /// </summary>
    public class CameraFacingBillboard : MonoBehaviour
    {
        /// <summary>
        /// The camera that the billboard should face (defaults to main camera of scene)
        /// </summary>
        Camera _cam;
        public Camera Cam
        {
            get {
                // Camera.main is looked up again only while nothing is cached or the cached camera
                // has been destroyed.
                if(_cam == null) _cam = Camera.main;
                return _cam;
            }
            set {
                _cam = value;
            }
        }

        private void LateUpdate()
        {
            if(Cam != null)
            {
                // This aligns with the camera's forward axis instead of aiming at the camera's
                // position, so every billboard stays parallel to the view plane. Using the
                // camera's up axis matches its roll.
                transform.LookAt(transform.position + Cam.transform.forward, Cam.transform.up);
            }
        }
    }
}
