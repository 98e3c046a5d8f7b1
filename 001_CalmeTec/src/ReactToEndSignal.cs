/*
 * Public end-of-level reactions that act on the characters of the parent Level, which is found
 * lazily. They hide characters whose state has reached the goal after a teleport effect, start
 * cape-disappearance animations for those characters and zero the goal lights. They also replace
 * tagged characters with a pig prefab one at a time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CalmeTec;
using UnityEngine;

public class ReactToEndSignal : MonoBehaviour
{
    private LazyInitComponentInParent<Level> _Level;
    private Level Level
    {
        get { return _Level.Get(this); }
    }
    
    [SerializeField] private GameplayTag TurnIntoPigsTag;
    [SerializeField] private GameObject PigPrefab;
    
    public void TeleportCharacters()
    {
        // Each character's state must be a CharacterState, since the cast result is read directly.
        foreach (var character in Level.AllCharacters.Where(ch => (Level.CurrentState.GetStateForObject(ch) as CharacterState).GoalReached))
        {
            character.PlayTeleportEffect();
            character.gameObject.SetActive(false);
        }
    }
    
    public void DisappearCharacterCapes()
    {
        foreach (var character in Level.AllCharacters.Where(ch => (Level.CurrentState.GetStateForObject(ch) as CharacterState).GoalReached))
        {
            StartCoroutine(character.AnimateCapeDisappearance());
        }
    }
    
    public void DisableGoalLights()
    {
        foreach (var goal in Level.GetComponentsInChildren<Goal>())
        {
            // Only the first Light found under each goal is dimmed.
            var light = goal.GetComponentInChildren<Light>();
            if (light != null)
            {
                light.intensity = 0;
            }
        }
    }
    
    public void TurnTaggedCharactersToPigs()
    {
        StartCoroutine(TurnTaggedToPigsCoroutine());
    }

    private IEnumerator TurnTaggedToPigsCoroutine()
    {
        var waitTime = 1f;
        foreach(var ch in Level.AllCharacters)
        {
            if (ch.GameplayTags.Contains(TurnIntoPigsTag))
            {
                ch.PlayTeleportEffect();
                ch.ReplaceWithPrefab(PigPrefab, Quaternion.LookRotation(Level.CurrentState.GetStateForObject(ch).FacingDirection.FromTopDownToWorldSpace()));
            }
            // The wait follows every character, tagged or not: one second after the first, then
            // 0.3 seconds after each later one; pigs face the character's facing direction
            // converted to world space.
            yield return new WaitForSeconds(waitTime);
            waitTime = 0.3f;
        }
    }
}
