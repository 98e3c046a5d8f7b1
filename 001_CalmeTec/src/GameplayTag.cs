/*
 * An empty asset type whose instances are matched in tag lists such as CharacterTags and
 * DontAllowTagsToOpen.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "GameplayTag", menuName = "Puddle Knights/Gameplay tag")]
public class GameplayTag : ScriptableObject
{
}
