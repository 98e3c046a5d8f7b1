/*
 * A config asset created from the asset menu for scattered decorations: a prefab, a radius,
 * minimum and maximum counts and a Y position, defaulting to radius 2 and counts 2 to 3, all
 * read-only in code.
 */
using UnityEngine;

[CreateAssetMenu(fileName ="DecorationConfig", menuName ="DecorationConfig")]
public class DecorationConfig : ScriptableObject
{
    [SerializeField] GameObject _Prefab;
    [SerializeField] float _Radius = 2f;
    [SerializeField] int _MinCount = 2;
    [SerializeField] int _MaxCount = 3;
    [SerializeField] float _YPosition;

    public GameObject Prefab => _Prefab;
    public float Radius => _Radius;
    public int MinCount => _MinCount;
    public int MaxCount => _MaxCount;
    public float YPosition => _YPosition;
}
