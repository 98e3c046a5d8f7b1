/*
 * Serializable pairing of an index with a cape tile prefab; instances compare by Index, so sorting
 * orders them by ascending index.
 */
using System;
using NaughtyAttributes;
using UnityEngine;

[Serializable]
public class SpecialCapeTile : IComparable<SpecialCapeTile>
{
    [SerializeField]
    private int _Index;
    [SerializeField]
    private GameObject _CapeTilePrefab;
    public int Index => _Index;
    public GameObject CapeTilePrefab => _CapeTilePrefab;

    public int CompareTo(SpecialCapeTile compareTile)
    {
        return Index.CompareTo(compareTile.Index);
    }
}
