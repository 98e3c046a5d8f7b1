/*
 * On Awake, finds the root object named "Level" in its own scene and activates or deactivates
 * every SeasonalObject under it, inactive ones included. It does nothing when there is no such
 * root.
 */
using System.Linq;
using UnityEngine;

public class SeasonalObjectEnabler : MonoBehaviour {
    [SerializeField] private SeasonID EnabledSeason;
    [SerializeField] private TimeOfDayID EnabledTimeOfDay;

    private void Awake() {
        GameObject Level = gameObject.scene.GetRootGameObjects().FirstOrDefault(obj => obj.name == "Level");
        if (Level == null) {
            return;
        }
        SeasonalObject[] seasonObjects = Level.GetComponentsInChildren<SeasonalObject>(true);
        foreach (var seasonObject in seasonObjects) {
            seasonObject.gameObject.SetActive(seasonObject.IsEnabledForSeason(EnabledSeason, EnabledTimeOfDay));
        }
    }
}
