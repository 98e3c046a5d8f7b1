/*
 * Finds the point nearest to a world position across the serialized Colliders. It asks
 * Physics.ClosestPoint for each collider at its own transform and keeps the nearest result.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CalmeTec
{
    /// <summary>
    /// Tracks a set of colliders within a single game object to allow for checking closest bounds
    /// </summary>
    public class BoundsHelper : MonoBehaviour
    {
        [SerializeField]
        private List<Collider> Colliders;
        public Vector3 ClosestPointInBounds(Vector3 position)
        {
            Vector3 closestPoint = Vector3.zero;
            float closestDistance = float.PositiveInfinity;

            foreach(var coll in Colliders)
            {
                Vector3 localizedClosest = Physics.ClosestPoint(position, coll, coll.transform.position, coll.transform.rotation);
                float distance = Vector3.Distance(localizedClosest, position);
                // With an empty list the loop never runs and Vector3.zero is returned. Only a
                // strictly smaller distance replaces the best, so ties keep the earlier collider.
                if(distance < closestDistance)
                {
                    closestPoint = localizedClosest;
                    closestDistance = distance;
                }
            }

            return closestPoint;
        }
    }
}
