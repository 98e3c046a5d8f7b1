/*
 * Stores per-level data as a ScriptableObject. It holds content counts and flags, level-select
 * numbering, a display name and a difficulty rating.
 */
using UnityEngine;
using UnityEngine.Serialization;
using NaughtyAttributes;

public class LevelMetadata : ScriptableObject
{
    private const string MetadataPath = "Assets/ScriptableObjects/LevelMetadata";

    /// <summary>
    /// This field and the ones below up to LevelSelectNumber are serialized but hidden from the
    /// inspector.
    /// </summary>
    [SerializeField]
    [HideInInspector]
    public int DrawbridgeCount;

    [SerializeField]
    [HideInInspector]
    public int KnightCount;

    [SerializeField]
    [HideInInspector]
    public int LadyVeilLength; 

    [SerializeField]
    [HideInInspector]
    public bool HasHolyCape;

    [SerializeField]
    [HideInInspector]
    public bool HasUnbreakableKnightCape;

    [SerializeField]
    [HideInInspector]
    public bool HasFlowerGarden;

    [SerializeField]
    [HideInInspector]
    public bool HasScaffoldsAtHeadLevel;  
    
    [SerializeField]
    [HideInInspector]
    public int LevelSelectWorldNumber;

    [SerializeField]
    [HideInInspector]
    public int LevelSelectNumber;

    /// <summary>
    /// With world 2 and level 3 this gives "2-3"; a level number of 0 or less, or HideLevelNumber
    /// set, gives an empty string.
    /// </summary>
    public string VisibleLevelNumber => this.LevelSelectNumber > 0 && !HideLevelNumber ? LevelSelectWorldNumber + "-" + LevelSelectNumber: "";

    [SerializeField]
    [FormerlySerializedAs("VisibleName")]
    private string _VisibleName = "";
    public string VisibleName { get { return _VisibleName; } }

    /// <summary>
    /// Range limits the inspector value to 1 through 5.
    /// </summary>
    [SerializeField, Range(1, 5)]
    public int Difficulty = 1;

    [SerializeField]
    public bool HasCapeTearing;

    [SerializeField]
    private bool HideLevelNumber;
}
