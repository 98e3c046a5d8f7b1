using UnityEngine;

public class FeatherController : MonoBehaviour
{
    [SerializeField]
    Transform CharacterRoot = default;
    [SerializeField]
    HeadTurner HeadTurner = default;
    [SerializeField]
    Transform PhysicsRoot;

    /// <summary>
    /// Runs every physics step and does nothing until all three references are assigned.
    /// </summary>
    private void FixedUpdate()
    {
        if (CharacterRoot == null || HeadTurner == null || PhysicsRoot == null)
            return;


        // Flushes pending transform changes into the physics scene before the root is moved again
        // below.
        Physics.SyncTransforms(); // update the ragdoll positions

        Matrix4x4 characterTransform = CharacterRoot.localToWorldMatrix;

        Vector3 physicsRootRelativePosition = HeadTurner.LastPhysicsRootRelativePosition;
        // The offset is kept relative to the character, so the feather root follows the
        // character's movement and rotation.
        PhysicsRoot.position = characterTransform.MultiplyPoint(physicsRootRelativePosition);
        // This position gets copied to the ragdoll during Physics.SyncTransforms. This means that it will be applied in the next physics update. 
    }
}
