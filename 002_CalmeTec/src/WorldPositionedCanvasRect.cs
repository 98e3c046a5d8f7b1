/*
 * Keeps a UI element over a world position. It converts the position through a camera to a screen
 * point, then into the parent RectTransform's local space, and writes that as anchoredPosition.
 * Update does this every frame for FollowTransform when both it and Camera are set.
 * SetWorldPosition can also be called directly with any camera.
 */
using UnityEngine;

namespace CalmeTec
{
    /// <summary>
    /// Helper script for associating with an object with a RectTransform to move it based on a world position
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class WorldPositionedCanvasRect : MonoBehaviour
    {
        private RectTransform _RectTransform;
        public RectTransform RectTransform 
        {
            get 
            {
                // The RectTransform is looked up on first use and cached after that.
                if(_RectTransform == null)
                {
                    _RectTransform = this.GetComponent<RectTransform>();
                }
                return _RectTransform;
            }
        }

        [SerializeField]
        private Transform FollowTransform;
        [SerializeField]
        private Camera Camera;
        
        public void SetWorldPosition(Vector3 worldPos, Camera cam) 
        {
            var screenPoint = cam.WorldToScreenPoint(worldPos); 
            // The parent must carry a RectTransform, because the local point is expressed in the
            // parent's space.
            var parentRect = transform.parent.GetComponent<RectTransform>();
            // A null camera makes the screen point be treated as on a Screen Space Overlay canvas.
            RectTransformUtility.ScreenPointToLocalPointInRectangle (parentRect, screenPoint, null, out var localPoint);
            this.RectTransform.anchoredPosition = localPoint;
        }

        void Update()
        {
            if(this.FollowTransform != null && this.Camera != null)
            {
                this.SetWorldPosition(FollowTransform.position, this.Camera);
            }
        }
    }
}
