/*
 * Asset, created from the asset menu, holding read-only settings for a character's idle
 * animations: whether they play, how many variants exist, and minimum and maximum values for the
 * interval between them and for the delay before the first one.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "CharacterIdleAnimationParams", menuName = "Puddle Knights/CharacterIdleAnimationParams")]
public class CharacterIdleAnimationParams : ScriptableObject
{
    public bool IdleAnimationEnabled
    {
        get { return _IdleAnimationEnabled; }
    }

    public int NumIdleAnimationVariants
    {
        get { return _NumIdleAnimationVariants; }
    }

    public float MinIdleAnimationInterval
    {
        get { return _MinIdleAnimationInterval; }
    }

    public float MaxIdleAnimationInterval
    {
        get { return _MaxIdleAnimationInterval; }
    }

    public float MinIdleAnimationStartDelay
    {
        get { return _MinIdleAnimationStartDelay; }
    }

    public float MaxIdleAnimationStartDelay
    {
        get { return _MaxIdleAnimationStartDelay; }
    }

    [SerializeField] private bool _IdleAnimationEnabled = true;
    [SerializeField] private int _NumIdleAnimationVariants = 2;
    /// <summary>
    /// Min and Max values form pairs; the defaults give an interval range of 1 to 1.8 and a start
    /// delay range of 1 to 2.
    /// </summary>
    [SerializeField] private float _MinIdleAnimationInterval = 1f;
    [SerializeField] private float _MaxIdleAnimationInterval = 1.8f;
    [SerializeField] private float _MinIdleAnimationStartDelay = 1f;
    [SerializeField] private float _MaxIdleAnimationStartDelay = 2f;
}
