/*
 * Empty asset type used as a season key, compared by reference.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "SeasonID", menuName = "Puddle Knights/SeasonID")]
public class SeasonID : ScriptableObject {
}
