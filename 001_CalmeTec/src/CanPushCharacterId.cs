/*
 * Push rule asset that lets a level object be pushed only if it has a Character component whose
 * CharacterId equals the configured id.
 */
using System;
using UnityEngine;

[CreateAssetMenu(fileName = "CanPushCharacterId", menuName = "Puddle Knights/Can push character id", order = 0)]
public class CanPushCharacterId : Pusher
{
    [SerializeField] private string CharacterId;
    
    private bool CanPush(LevelObject obj, Vector2Int topDownDirection)
    {
        var character = obj.GetComponent<Character>();
        // Objects without a Character are never pushable, and the push direction is ignored.
        if (character == null)
        {
            return false;
        }

        return character.CharacterId == CharacterId;
    }

    public override Func<LevelObject, Vector2Int, bool> GetCanPushFunction()
    {
        return CanPush;
    }
}
