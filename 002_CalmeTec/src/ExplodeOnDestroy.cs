using UnityEngine;
using UnityEngine.UI;

namespace CalmeTec
{
	public class ExplodeOnDestroy : MonoBehaviour {

		[SerializeField] GameObject explosionPrefab;

	    /// <summary>
	    /// Position offset from the explosion instance's transform position.
	    /// </summary>
	    public Vector3 explosionPositionOffset = Vector3.zero;

		[SerializeField] bool explodeRigidBodyChildren = true;
		[SerializeField] float explosionForce = 500f;
		[SerializeField] float explosionRadius = 3f;
	    [SerializeField] float limitExplosionForceOnXYPlane = 0f;
	    [SerializeField] int explodeRigidBodyChildrenLayerMask = -1;

	    /// <summary>
	    /// OnApplicationQuit runs before objects are destroyed on quit, so no explosions are
	    /// spawned during shutdown.
	    /// </summary>
	    bool isQuitting = false;

	    void OnApplicationQuit() {
			isQuitting = true;
		}

		void OnDestroy() {
			if (isQuitting)
				return;

	        // The offset is added in world space and does not turn with the object.
	        Vector3 position = transform.position + explosionPositionOffset; 

			if (explosionPrefab != null)
				Instantiate(explosionPrefab, position, transform.rotation);

			if (explodeRigidBodyChildren) {
				// Includes a Rigidbody on this object itself, and skips inactive children.
				foreach (var rigidbody in GetComponentsInChildren<Rigidbody>()) {
	                // The default mask of -1 has every bit set, so all layers pass.
	                if ((1 << rigidbody.gameObject.layer & explodeRigidBodyChildrenLayerMask) != 0) {
	                    // Unparent, but make sure it stays in the current worldspace.
	                    // Check this out: https://docs.unity3d.com/ScriptReference/Transform.SetParent.html
	                    rigidbody.transform.SetParent(null, true);

	                    // Make sure the physics will work!
	                    rigidbody.isKinematic = false;

	                    // Detaching first means the pieces survive this object's destruction.
	                    Vector3 actualPosition = position;

	                    // Limit explosion force
	                    if (limitExplosionForceOnXYPlane > 0f)
	                    {
	                        // This blends the explosion height toward the body's centre of mass.
	                        // At 1 the push has no vertical part; at 0.5 with the body at y 4 and
	                        // the explosion at y 0, the centre is at y 2.
	                        actualPosition.y = rigidbody.worldCenterOfMass.y * limitExplosionForceOnXYPlane + position.y * (1f - limitExplosionForceOnXYPlane);
	                    }

	                    // Make 'em go boom!
	                    rigidbody.AddExplosionForce(explosionForce, actualPosition, explosionRadius);
	                }
				}
			}
		}
	}
}
