/*
 * Builds a beam along local +Z from repeated segment prefabs, plus an optional center piece and
 * collider, and rebuilds them whenever length is set. Awake creates the center and collider under
 * this transform and applies the serialized length. Later sets add or destroy segments and
 * recenter the other parts. UpdateLength uses the repeats list that Awake creates, so the setter
 * works only after Awake has run.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CalmeTec
{
    /// <summary>
    /// A 'beam' composed of repeats with a centerpiece and capsule collider. Used for beams that an avatar aims across the world
    /// </summary>
    public class VariableLengthBeam : MonoBehaviour
    {
        public GameObject repeatPrefab;
        public float repeatLength;
        private List<Transform> repeats;
        
        public GameObject centerPrefab;
        private Transform center;
        
        public GameObject colliderPrefab;
        private Transform coll;

        [SerializeField]
        private float _length;
        public float length 
        {
            get => _length;
            set => UpdateLength(value);
        }

        public Vector3 GetWorldPoint(float t)
        {
            // t is a fraction of the length: 0 is this object's origin, 1 the far end and 0.5 the
            // middle. TransformPoint applies this object's scale and rotation.
            Vector3 offset = new Vector3(0f, 0f, length * t);
            return transform.TransformPoint(offset);
        }

        void Awake() 
        {
            this.repeats = new List<Transform>();
            if(centerPrefab != null)
            {
                this.center = Instantiate(centerPrefab).transform;
                this.center.SetParent(transform, false);
            }
            if(colliderPrefab != null)
            {
                this.coll = Instantiate(colliderPrefab).transform;
                this.coll.SetParent(transform, false);
            }
            this.UpdateLength(this._length);
        }

        private void UpdateLength(float newLength)
        {
            // The segment count is length over repeatLength, rounded to the nearest integer. With
            // repeatLength 2, a length of 7 gives 4 segments, while 5 gives 2 because
            // Mathf.RoundToInt rounds .5 to even.
            int repeatCount = Mathf.RoundToInt(newLength / repeatLength);
            if(repeatCount < repeats.Count) 
            {
                // Surplus segments are destroyed and then cut from the list, so each list index
                // still matches its segment position.
                for(int i = repeatCount; i < repeats.Count; i++) 
                {
                    Destroy(repeats[i].gameObject);
                }
                repeats.RemoveRange(repeatCount, repeats.Count - repeatCount);
            }
            while(repeats.Count < repeatCount) 
            {
                var repeat = Instantiate(repeatPrefab).transform;
                repeat.SetParent(transform, false);
                // Each new segment sits at its index times repeatLength. With repeatLength 2,
                // three segments sit at 0, 2 and 4.
                repeat.transform.localPosition = new Vector3(0f, 0f, repeats.Count * repeatLength);
                repeats.Add(repeat);
            }
            this._length = newLength;
            if(center != null) 
            {
                // The center piece and collider are placed at half the length.
                center.transform.localPosition = new Vector3(0f, 0f, length * 0.5f);
            }
            if(coll != null) 
            {
                coll.transform.localPosition = new Vector3(0f, 0f, length * 0.5f);
                var cap = coll.GetComponent<CapsuleCollider>();
                if(cap != null) 
                {
                    // Capsule height counts both end caps, so adding the diameter makes the
                    // straight part span the length. Length 10 with radius 0.5 gives a height of
                    // 11.
                    cap.height = length + cap.radius * 2f;
                }
            }
        }

        void OnDrawGizmos()
        {
            Gizmos.DrawLine(GetWorldPoint(0f), GetWorldPoint(1f));
        }
    }
}
