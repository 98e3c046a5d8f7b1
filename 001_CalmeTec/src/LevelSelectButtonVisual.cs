 /*
  * Turns on extra child objects in Awake according to the button's serialized level kind: the
  * metal-cape list for SpecialMetalCape, the extra list for SpecialExtra, and the game-end list
  * for both GameEnd and GameEnd2. Normal turns on nothing, and nothing is switched back off here.
  */
 using CalmeTec;
using NaughtyAttributes;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

public class LevelSelectButtonVisual : MonoBehaviour {
    [SerializeField] LevelType _Type;

    /// <summary>
    /// Keeps loading the data saved under the old field name, so the renamed list keeps its
    /// objects.
    /// </summary>
    [ReorderableList, FormerlySerializedAs("ActivateForDifficultLevel"), SerializeField]
    List<GameObject> ActivateForMetalCapeLevel;

    [ReorderableList, SerializeField]
    List<GameObject> ActivateForExtraLevel;

    [ReorderableList, SerializeField]
    List<GameObject> ActivateForGameEnd;

    public enum LevelType {
        Normal,
        SpecialMetalCape,
        SpecialExtra,
        GameEnd,
        GameEnd2,
    }

    public LevelType Type {
        get {
            return _Type;
        }
    }


    private void Awake() {
        if (this.Type == LevelType.SpecialMetalCape) {
            foreach (var go in ActivateForMetalCapeLevel) {
                go.SetActive(true);
            }
        }

        if (this.Type == LevelType.SpecialExtra) {
            foreach (var go in ActivateForExtraLevel) {
                go.SetActive(true);
            }
        }

        if (this.Type == LevelType.GameEnd || this.Type == LevelType.GameEnd2) {
            foreach (var go in ActivateForGameEnd) {
                go.SetActive(true);
            }
        }
    }
}
