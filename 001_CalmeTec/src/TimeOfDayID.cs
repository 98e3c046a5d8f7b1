/*
 * Empty asset type used as a time-of-day key, compared by reference.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "TimeOfDayID", menuName = "Puddle Knights/TimeOfDayID")]
public class TimeOfDayID : ScriptableObject {
}
