/*
 * Records a character's id and its grid pivot in a given level state, and compares records by
 * value. The ids "bishop" and "lady" count as the same, so either one on the same tile is equal to
 * the other. GetHashCode follows the same rule.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class CharacterPosition
{
    [SerializeField]
    public string CharacterId;

    [SerializeField]
    public Vector3Int TileCoordinates;

    public CharacterPosition(Character ch, LevelState initialState)
    {
        CharacterId = ch.CharacterId;
        // Vector3Int is a struct, so this stores a copy of the pivot as it is in initialState.
        TileCoordinates = initialState.GetStateForObject(ch).GridPivot;
    }
    
    public override bool Equals(object obj)
    {
        return Equals(obj as CharacterPosition);
    }
    public bool Equals(CharacterPosition other)
    {
        if (other == null)
            return false;

        // Example: a bishop and a lady both at (2,0,1) are equal, but two bishops at (2,0,1) and
        // (2,0,2) are not.
        return (CharacterId == other.CharacterId || (CharacterId == "bishop" && other.CharacterId == "lady") || (CharacterId == "lady" && other.CharacterId == "bishop")) && TileCoordinates == other.TileCoordinates;
    }
    
    /// <summary>
    /// A lady hashes as a bishop, so the two that Equals matches land in the same bucket.
    /// </summary>
    public override int GetHashCode()
    {
        return ((unchecked(-1624448935 * -1521134295) + EqualityComparer<string>.Default.GetHashCode(CharacterId == "lady" ? "bishop" : CharacterId)) * -1521134295) + EqualityComparer<Vector3Int>.Default.GetHashCode(TileCoordinates);
    }
}
