/*
 * Triggers several effects from one Play call: the optional ParticleSystem, each listed
 * PlayableEffectComponent, and a SoundVariants sound played through an AudioSourcePlayer.
 */
using NaughtyAttributes;

using System.Collections.Generic;

using UnityEngine;

namespace CalmeTec
{
    public class PlayableEffect : MonoBehaviour
    {
        [SerializeField]
        private ParticleSystem ParticleSystem;

        [SerializeField]
        private SoundVariants Sound;

        [ReorderableList]
        [SerializeField]
        private List<PlayableEffectComponent> Effects;

        private AudioSourcePlayer AudioPlayer;

        [Button("Play")]
        public void Play()
        {
            if(ParticleSystem != null)
            {
                ParticleSystem.Play();
            }

            foreach(PlayableEffectComponent effect in Effects)
            {
                // Empty slots in the reorderable list are skipped.
                if(effect != null)
                {
                    effect.Play();
                }
            }

            if(Sound != null)
            {
                // The player is looked up, or added to this object if absent, only on the first
                // Play that has a sound. After that it is cached in AudioPlayer.
                if(AudioPlayer == null)
                {
                    AudioPlayer = GetComponent<AudioSourcePlayer>();
                    if (AudioPlayer == null)
                    {
                        AudioPlayer = gameObject.AddComponent<AudioSourcePlayer>();
                    }
                }
                AudioPlayer.Play(Sound);
            }
        }
    }
}
