/*
 * Move rule that reports the destination as not passable unless the level says it has support. The
 * check is given a predicate that matches boxes whose CapeTile is connected to this object's
 * CapeTile.
 */
using CalmeTec;
using UnityEngine;

public class DontMoveToUnsupportedTile : MonoBehaviour, CharacterMoveRule
{
    private LevelObject LevelObject;
    private CapeTile CapeTile;

    private void Awake()
    {
        LevelObject = GetComponent<LevelObject>();
        CapeTile = GetComponent<CapeTile>();
    }

    private bool IsPartOfSameCape(Grid3IntBox box)
    {
        // An object without its own CapeTile matches no box as part of its cape.
        if (CapeTile == null)
        {
            return false;
        }

        if (!(box.GetComponent<CapeTile>() is var otherCapeTile) || otherCapeTile == null)
        {
            return false;
        }
        return otherCapeTile.IsConnectedToCapeTile(CapeTile);
    }

    public DisallowMoveReason AllowsMove(Vector3Int destinationCoordinates)
    {
        if (!LevelObject.Level.CoordinatesHaveSupport(destinationCoordinates, IsPartOfSameCape))
        {
            return DisallowMoveReason.NotPassable;
        }

        return DisallowMoveReason.Allowed;
    }
}
