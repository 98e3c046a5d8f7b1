/*
 * Move rule that blocks any move, whatever the destination, while the Caped component reports that
 * the cape would tear; otherwise the move is allowed.
 */
using CalmeTec;
using UnityEngine;

[RequireComponent(typeof(Caped))]
public class DontMoveIfCapeWouldTear : MonoBehaviour, CharacterMoveRule
{
    private Caped Caped;

    private void Awake()
    {
        Caped = GetComponent<Caped>();
    }

    public DisallowMoveReason AllowsMove(Vector3Int destinationCoordinates)
    {
        if (Caped.WillTearIfMoved())
        {
            return DisallowMoveReason.UntearableCapeWouldTear;
        }

        return DisallowMoveReason.Allowed;
    }
}
