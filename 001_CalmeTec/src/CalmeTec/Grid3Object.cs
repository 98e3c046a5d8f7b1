/*
 * Snaps this object's world position onto multiples of a per-axis step in the Grid3 found on
 * itself or a parent.
 */
using UnityEngine;


namespace CalmeTec
{
    public class Grid3Object : MonoBehaviour
    {
        private Grid3 _Grid;

        public Grid3 Grid
        {
            get
            {
                if (_Grid == null)
                {
                    _Grid = GetComponentInParent<Grid3>();
                }

                return _Grid;
            }
        }

        public virtual void SnapTransformPositionToGrid(Vector3Int granularity)
        {
            var ic = Grid.GetIntGridCoordinatesFromWorldPosition(transform.position);

            for (int i = 0; i < 3; i++)
            {
                // Division truncates toward zero: step 2 turns 5 into 4 and -5 into -4, and a zero
                // step throws.
                ic[i] = (ic[i] / granularity[i]) * granularity[i];
            }

            transform.position = Grid.GetWorldPositionFromGridCoordinates(ic);
        }
    }
}
