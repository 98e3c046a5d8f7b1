/*
 * Sets an animator trigger once every Interval seconds, the first one Interval after Awake,
 * repeating until the object is deactivated or destroyed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using CalmeTec;

public class LoopAnimationTrigger : MonoBehaviour
{
    [SerializeField] private Animator Animator;
    [SerializeField] private string Trigger;
    [SerializeField] private float Interval = 1f;

    private void Awake()
    {
        StartCoroutine(AnimationCoroutine());
    }

    private IEnumerator AnimationCoroutine()
    {
        while (true)
        {
            yield return new WaitForSeconds(Interval);
            Animator.SetTriggerIfExists(Trigger);
        }
    }
}
