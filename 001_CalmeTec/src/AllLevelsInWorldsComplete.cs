/*
 * Holds a reorderable, inspector-edited list of one-based world indexes as a creatable
 * unlock-condition asset.
 */
using System.Collections.Generic;
using UnityEngine;
using CalmeTec;
using NaughtyAttributes;

[CreateAssetMenu(fileName = "AllLevelsInWorldsComplete", menuName = "UnlockCondition/All Levels In Worlds Complete")]
public class AllLevelsInWorldsComplete : UnlockConditionCount
{
    [SerializeField]
    [ReorderableList]
    private List<int> WorldOneBasedIndexes;
}
