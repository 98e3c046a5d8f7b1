/*
 * Holds prefab references for straight, end and torn cape piece variants in an asset created from
 * Unity's asset menu.
 */
using UnityEngine;
using UnityEngine.Serialization;

[CreateAssetMenu(fileName = "CapePiecePrefabConfig", menuName = "Puddle Knights/Cape piece prefab config")]
public class CapePiecePrefabConfig : ScriptableObject
{
    public GameObject PieceStraight, PieceEnd, PieceStraight_TornBack, PieceStraight_TornFront, PieceEnd_TornFront, PieceStraight_TornFront_TornBack;
}
