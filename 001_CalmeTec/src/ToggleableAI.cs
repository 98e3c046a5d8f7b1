/*
 * Hands configured characters to scripted AI behaviours and toggles the level's AI-controlled
 * flag. Both methods do nothing when no Level is assigned.
 */
using System.Collections.Generic;
using UnityEngine;
using NaughtyAttributes;

public class ToggleableAI : MonoBehaviour
{
    [SerializeField]
    private Level Level;

    [System.Serializable]
    public class AISetup
    {
        [SerializeField]
        private Character _Character;
        public Character Character { get { return _Character; } }

        [SerializeField]
        private AIBehaviour _Behaviour;
        public AIBehaviour Behaviour { get { return _Behaviour; } }
    }

    [SerializeField]
    [ReorderableList]
    private List<AISetup> CharacterAISetups;

    public void RunAI()
    {
        if(Level != null)
        {
            foreach (var setup in CharacterAISetups)
            {
                setup.Character.AIBehaviour = setup.Behaviour;
            }

            Level.AIControlled = true;
        }
    }

    public void StopAI()
    {
        if (Level != null)
        {
            foreach (var setup in CharacterAISetups)
            {
                // Only behaviours this component assigned are cleared, so a behaviour set
                // elsewhere stays in place.
                if (setup.Character.AIBehaviour == setup.Behaviour)
                {
                    setup.Character.AIBehaviour = null;
                }
            }

            Level.AIControlled = false;
        }
    }
}
