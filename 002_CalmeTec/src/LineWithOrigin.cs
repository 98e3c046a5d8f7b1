using UnityEngine;

namespace CalmeTec
{
    /// <summary>
    /// Helper script to attach to a game object with a line renderer; sets the origin point, direction and length as serialized variables; useful for visualizing a vector within a system
    /// </summary>
    public class LineWithOrigin : MonoBehaviour
    {
        public Vector3 origin;
        public Vector3 direction;
        public float length;
        public bool dynamicTextureTiling = true;
        public float tilesPerLength = 1f;

        public LineRenderer lineRenderer;

        void Awake() 
        {
            this.lineRenderer = GetComponent<LineRenderer>();
        }

        void LateUpdate()
        {
            lineRenderer.SetPosition(0, this.origin);
            // direction is not normalized, so the drawn length is length times the magnitude of
            // direction, while tiling uses length alone.
            lineRenderer.SetPosition(1, this.origin + this.direction * length);
            if(dynamicTextureTiling)
            {
                // For example, tilesPerLength 2 and length 3 give a u scale of 6.
                lineRenderer.material.mainTextureScale = new Vector2(this.tilesPerLength * length, 1f);
            }
        }
    }
}
