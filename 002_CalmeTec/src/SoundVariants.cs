using System.Collections.Generic;
using UnityEngine;

namespace CalmeTec
{
    /// <summary>
    /// A set of interchangeable sounds. Each play picks one of them at random.
    /// </summary>
    [CreateAssetMenu(menuName = "CalmeTec/Sound Variants")]
    public class SoundVariants : ScriptableObject
    {
        [SerializeField]
        private List<Sound> Variants = new List<Sound>();

        /// <summary>
        /// Number of variants.
        /// </summary>
        public int Count => Variants == null ? 0 : Variants.Count;

        /// <summary>
        /// Plays one variant on the player, chosen at random among those not in lastPlayedVariants
        /// (all of them when every variant is listed there). Returns the playing sound, or null
        /// when nothing played; emittedVariant is then -1.
        /// </summary>
        public AudioSourcePlayer.PlayingSound PlayOn(AudioSourcePlayer player, List<int> lastPlayedVariants, out int emittedVariant, int voice = -1)
        {
            emittedVariant = -1;
            if (player == null)
            {
                return null;
            }

            Sound sound = PickVariant(lastPlayedVariants, out int index);
            if (sound == null)
            {
                return null;
            }

            AudioSourcePlayer.PlayingSound playing = player.PlaySound(sound, voice);
            if (playing != null)
            {
                emittedVariant = index;
            }
            return playing;
        }

        /// <summary>
        /// Picks a random variant that is not in lastPlayedVariants, or null when there is none.
        /// </summary>
        internal Sound PickVariant(List<int> lastPlayedVariants, out int index)
        {
            index = -1;
            List<int> all = new List<int>();
            List<int> fresh = new List<int>();
            for (int i = 0; i < Count; i++)
            {
                if (Variants[i] != null)
                {
                    all.Add(i);
                    if (lastPlayedVariants == null || !lastPlayedVariants.Contains(i))
                    {
                        fresh.Add(i);
                    }
                }
            }

            // When every variant was played lately, any of them may come again.
            List<int> candidates = fresh.Count > 0 ? fresh : all;
            if (candidates.Count == 0)
            {
                return null;
            }

            index = candidates[Random.Range(0, candidates.Count)];
            return Variants[index];
        }
    }
}
