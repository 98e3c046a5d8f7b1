/*
 * Base push-rule asset whose default gives no function; subclasses such as CanPushCharacterId
 * override it to supply one.
 */
using System;
using UnityEngine;

public class Pusher : ScriptableObject
{
    public virtual Func<LevelObject, Vector2Int, bool> GetCanPushFunction()
    {
        return null;
    }
}
