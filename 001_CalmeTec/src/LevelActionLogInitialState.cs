/*
 * Captures where each character of a level starts and compares two captures as unordered
 * collections of CharacterPosition. GetCharacterIndex maps a character's index in another capture
 * to its index here by finding an equal position.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class LevelActionLogInitialState
{
    [SerializeField]
    private List<CharacterPosition> CharacterPositions;

    public LevelActionLogInitialState()
    {
    }

    public LevelActionLogInitialState(Level level, LevelState initialState)
    {
        CharacterPositions = new List<CharacterPosition>();
        // Entries follow the order of level.AllCharacters, which is the order GetCharacterIndex
        // indexes into.
        foreach(Character ch in level.AllCharacters)
        {
            CharacterPositions.Add(new CharacterPosition(ch, initialState));
        }
    }

    public override bool Equals(object obj)
    {
        return Equals(obj as LevelActionLogInitialState);
    }
    public bool Equals(LevelActionLogInitialState other)
    {
        if (other == null)
            return false;

        // After the counts match, each entry here only has to appear somewhere in other, so order
        // is ignored and a lady can match a bishop.
        if (other.CharacterPositions.Count != CharacterPositions.Count)
            return false;

        for(int i = 0; i < CharacterPositions.Count; ++i)
        {
            if (!other.CharacterPositions.Contains(CharacterPositions[i]))
                return false;
        }

        return true;
    }

    public int GetCharacterIndex(LevelActionLogInitialState old, int oldIndex)
    {
        // IndexOf uses the overridden Equals and returns -1 when no equal position exists.
        // Example: if old's entry 0 is a bishop at (1,0,0) and this list holds it third, the
        // result is 2.
        return CharacterPositions.IndexOf(old.CharacterPositions[oldIndex]);
    }

    public override int GetHashCode()
    {
        int hash = -1624448935;
        foreach(CharacterPosition pos in CharacterPositions)
        {
            // Summed, so the order of the entries doesn't matter, as in Equals.
            hash += pos.GetHashCode();
        }
        
        return hash;
    }
}
