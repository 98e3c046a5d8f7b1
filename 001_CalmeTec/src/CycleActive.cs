/*
 * Shows the listed objects one at a time, each for Interval seconds, in a loop. Enabling hides
 * every object and starts the coroutine, and disabling stops it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using CalmeTec;
using NaughtyAttributes;

public class CycleActive : MonoBehaviour
{   
    [ReorderableList]
    [SerializeField]
    private List<GameObject> ObjectsToCycle;

    [SerializeField]
    private float Interval = 2f; 
    
    /// <summary>
    /// Index is not reset on enable, so a re-enabled cycle resumes at the object where it stopped.
    /// </summary>
    int Index = 0;

    void OnEnable()
    {
        foreach(var go in ObjectsToCycle)
        {
            go.SetActive(false);
        }

        StartCoroutine(Cycle());
    }

    void OnDisable()
    {
        StopAllCoroutines();
    }

    private IEnumerator Cycle()
    {
        while(true)
        {
            // The list must hold at least one object, or indexing here throws.
            ObjectsToCycle[Index].SetActive(true);
            yield return new WaitForSeconds(Interval);
            ObjectsToCycle[Index].SetActive(false);
            Index = Index + 1;
            ArrayUtil.WrapIndex(ref Index, ObjectsToCycle);
        }
    }
}
