/*
 * Asset holding one character's look: cape and helmet materials and colors, lady dress colors,
 * halo color, tear-particle color, cape options, the material names to look up, and a sort key.
 * Black counts as "unset" for the helmet and tear-particle colors, and their getters then return
 * values derived from the cape color.
 */
using UnityEngine;
using NaughtyAttributes;
using UnityEngine.Serialization;
using CalmeTec;

[CreateAssetMenu(fileName = "CharacterMaterials", menuName = "Puddle Knights/Character materials")]
public class CharacterMaterials : ScriptableObject
{
    public Material CapeMaterial
    {
        get { return _CapeMaterial; }
    }

    public Color CapeColor
    {
        get { return _CapeColor; }
    }

    public Color LadyDressColorLight
    {
        get { return _LadyDressColorLight; }
    }

    public Color LadyDressColorDark
    {
        get { return _LadyDressColorDark; }
    }

    public Material HelmetMaterial
    {
        get { return _HelmetMaterial; }
    }

    public Color HelmetColor
    {
        // Black means unset: a black helmet color returns the cape color, so a red cape with no
        // helmet color set gives a red helmet.
        get { return _HelmetColor == Color.black ? _CapeColor : _HelmetColor; }
    }

    public Color CapeTearParticleColor
    {
        // Unset (black) falls back to the cape color scaled by 0.8, which scales every channel
        // including alpha; for example, cape (1, 0.5, 0, 1) gives (0.8, 0.4, 0, 0.8).
        get { return _CapeTearParticleColor == Color.black ? _CapeColor * 0.8f : _CapeTearParticleColor; }
    }
    public bool UntearableCape
    {
        get { return _UntearableCape; }
    }

    public Color HaloColor
    {
        get
        {
            return _HaloColor;
        }
    }

    public string KnightCapeMaterialName
    {
        get { return _KnightCapeMaterialName; }
    }

    public string KnightHelmetMaterialName
    {
        get { return _KnightHelmetMaterialName; }
    }

    public bool SmoothCapeVerticalLayers
    {
        get { return _SmoothCapeVerticalLayers; }
    }

    public int CharacterSortKey
    {
        get { return _CharacterSortKey; }
    }

    [SerializeField]
    private Material _CapeMaterial = null;
    [SerializeField]
    private Color _CapeColor = Color.black;
    [SerializeField]
    private Color _LadyDressColorLight = Color.black;
    [SerializeField]
    private Color _LadyDressColorDark = Color.black;

    [SerializeField]
    private Material _HelmetMaterial = null;
    [SerializeField]
    private Color _HelmetColor = Color.black;
    [SerializeField]
    private Color _CapeTearParticleColor = Color.black;

    [SerializeField]
    private bool _UntearableCape = false;

    [SerializeField]
    private Color _HaloColor = Color.black;

    [SerializeField]
    private string _KnightCapeMaterialName = "KnightCape";
    /// <summary>
    /// FormerlySerializedAs makes Unity also read data stored under _KnightMetalMaterialName into
    /// this field.
    /// </summary>
    [SerializeField]
    [FormerlySerializedAs("_KnightMetalMaterialName")]
    private string _KnightHelmetMaterialName = "KnightMetal";

    [SerializeField]
    private bool _SmoothCapeVerticalLayers = false;

    /// <summary>
    /// Has no initializer, so it is 0 until set in the asset.
    /// </summary>
    [SerializeField]
    private int _CharacterSortKey;
}
