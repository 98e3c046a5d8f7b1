/*
 * Keeps this object at a fixed offset from a focus object in every LateUpdate, and can optionally
 * keep its own Y and turn to look at the focus. The offset is captured in Awake from the current
 * positions when a focus is already set. Otherwise it is captured when focus is first assigned
 * through the property.
 */
using UnityEngine;

namespace CalmeTec
{
    /// <summary>
    /// Specify a focus to follow, and an offset from the focus to stay
    /// </summary>
    public class FocusOffsetController : MonoBehaviour
    {
        [SerializeField]
        private bool applyYFromFocus = true;
        [SerializeField]
        private bool lookAt = true;
        [SerializeField]
        private GameObject _focus;
        [HideInInspector]
        public Vector3 focusOffset;

        private Vector3 transformPosition = new Vector3();

        public GameObject focus 
        {
            get
            {
                return this._focus;
            }
            set 
            {
                // Only the first focus captures an offset. Assigning a different focus later keeps
                // the old offset, so the object moves to the same relative spot around the new
                // focus.
                if(this._focus == null) 
                {
                    this.focusOffset = this.transform.position - value.transform.position; 
                }
                this._focus = value;
            }
        }

        void Awake()
        {
            if(this._focus != null)
            {
                this.focusOffset = (this.transform.position - this._focus.transform.position); 
            }
        }

        void LateUpdate() 
        {
            if(this._focus != null) {
                transformPosition.x = this._focus.transform.position.x + this.focusOffset.x; 
                if(applyYFromFocus)
                {
                    transformPosition.y = this._focus.transform.position.y + this.focusOffset.y; 
                }         
                else 
                {
                    // Y is left where it already is, so only X and Z follow the focus.
                    transformPosition.y = this.transform.position.y;
                }   
                transformPosition.z = this._focus.transform.position.z + this.focusOffset.z;   
                this.transform.position = transformPosition;
                if(lookAt) 
                {
                    // Looking at the focus happens after the move, so the rotation uses this
                    // frame's position.
                    this.transform.LookAt(this._focus.transform);
                }
            }
        }
        

    }
}
