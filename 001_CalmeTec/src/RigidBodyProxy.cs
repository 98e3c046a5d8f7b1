using System.Collections.Generic;
using UnityEngine;

public class RigidBodyProxy : MonoBehaviour
{
    [SerializeField]
    private List<Joint> ParentJoints;
    
    // When rigidbodies are disabled, they remain in place. But the whole point of having a cape is that it moves around.
    // Therefore, we have two copies of the rigidbodies - one that has joints, but is itself a kinematic rigidbody,
    // and one that has no parent, enabling it to move freely.
    // The kinematic one moves along with the root in its animation, and the other follows it.

    [SerializeField] private float RigidBodyWeight = 1.0f;
    
    /// <summary>
    /// Unparented copy that carries the Rigidbody and free physics; the original only follows it.
    /// </summary>
    private Transform Proxy;
    
    private Vector3 OriginalLocalPosition;

    // Start is called before the first frame update
    void Start()
    {
        // ignore rigidbodies that are not inside other rigidbodies (as in, cape root)
        if (transform.parent != null)
        {
            OriginalLocalPosition = transform.localPosition;
            // Create proxy copy
            Proxy = Instantiate(this.gameObject, null).transform;
            Proxy.position = transform.position;
            Proxy.rotation = transform.rotation;
            
            // Set proxy to be connected body for all parent joints
            foreach (var joint in ParentJoints)
            {
                joint.connectedBody = Proxy.GetComponent<Rigidbody>();
            }

            // Remove rigidbody from this original copy - we don't need it, we've got the kinematic one
            Destroy(GetComponent<Rigidbody>());
        }
    }

    private void LateUpdate()
    {
        if (Proxy != null)
        {
            // RigidBodyWeight 0 pins to the original local position, 1 follows the proxy fully;
            // 0.5 sits halfway.
            transform.localPosition = Vector3.Lerp(OriginalLocalPosition, transform.parent.worldToLocalMatrix.MultiplyPoint(Proxy.position), RigidBodyWeight);
        }
    }

    /// <summary>
    /// Moves the proxy back to the original local position under the current parent and stops it,
    /// so the cape does not keep swinging.
    /// </summary>
    public void ResetPosition()
    {
        if (Proxy != null)
        {
            Proxy.position = transform.parent.localToWorldMatrix.MultiplyPoint(OriginalLocalPosition);
            Proxy.GetComponent<Rigidbody>().velocity = Vector3.zero;
            Proxy.GetComponent<Rigidbody>().angularVelocity = Vector3.zero;
        }   
    }
}
