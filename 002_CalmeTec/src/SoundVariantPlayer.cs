using System;
using System.Collections.Generic;
using UnityEngine;

namespace CalmeTec
{

    /// <summary>
    /// Simple sound-player wrapper.
    /// </summary>
    [Serializable]
    public class SoundVariantPlayer
    {
        [SerializeField]
        private AudioSourcePlayer Player;
        [SerializeField]
        private SoundVariants Variants;

        /// <summary>
        /// Minimum value for the cycle length.
        /// </summary>
        private const int MinCycleLength = 3;

        /// <summary>
        /// Last N played variants. Used to avoid repetition.
        /// </summary>
        private List<int> LastPlayedVariants;

        /// <summary>
        /// Init the sound player.
        /// </summary>
        public SoundVariantPlayer(AudioSourcePlayer player, SoundVariants variants)
        {
            Player = player;
            Variants = variants;
        }

        /// <summary>
        /// Plays the sound on the player and ensures no repeats long-term. Returns the sound that was played.
        /// </summary>
        public AudioSourcePlayer.PlayingSound Play()
        {
            // The history is not serialized, so it starts empty on the first play.
            if (LastPlayedVariants == null)
            {
                LastPlayedVariants = new List<int>();
            }

            // Play the sound.
            int emitted = -1;
            // With no variants the result is null and the history is left untouched.
            AudioSourcePlayer.PlayingSound sound = Variants?.PlayOn(Player, LastPlayedVariants, out emitted);

            // Add to the played variants if we played a sound.
            if (sound != null)
            {
                LastPlayedVariants.Add(emitted);

                // Remove the first value when the loop begins.
                // Limit the amount of last played sounds to 2 or less (and below the count of variants).
                if (LastPlayedVariants.Count >= MinCycleLength || LastPlayedVariants.Count > Variants.Count - 1)
                {
                    LastPlayedVariants.RemoveAt(0);
                }
            }

            return sound;
        }
    }
}
