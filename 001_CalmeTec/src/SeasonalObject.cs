/*
 * Decides whether an object belongs to a season and time of day. A null season or time always
 * fails; a null or empty list accepts any value; otherwise the value must be listed. Both checks
 * must pass.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;
using NaughtyAttributes;

public class SeasonalObject : MonoBehaviour {
    /// <summary>
    /// Keeps data that was serialized under the field name ActiveIn.
    /// </summary>
    [FormerlySerializedAs("ActiveIn")]
    [ReorderableList]
    [SerializeField] private List<SeasonID> ActiveInSeason;
    [ReorderableList]
    [SerializeField] private List<TimeOfDayID> ActiveInTimeOfDay;

    public bool IsEnabledForSeason(SeasonID season, TimeOfDayID timeOfDay) {
        bool CheckSeason = season != null && (ActiveInSeason == null || ActiveInSeason.Count == 0 || ActiveInSeason.Contains(season));
        bool CheckTimeOfDay = timeOfDay != null && (ActiveInTimeOfDay == null || ActiveInTimeOfDay.Count == 0 || ActiveInTimeOfDay.Contains(timeOfDay));
        return CheckSeason && CheckTimeOfDay;
    }
}
