/*
 * A config asset created from the asset menu that pairs a corner decoration prefab with a
 * probability, both read-only in code.
 */
using UnityEngine;

[CreateAssetMenu(fileName ="CornerDecorationConfig", menuName ="CornerDecorationConfig")]
public class CornerDecorationConfig : ScriptableObject
{
    [SerializeField] GameObject _Prefab;
    [SerializeField] float _Probability;
    public GameObject Prefab => _Prefab;
    public float Probability => _Probability;
}
