using UnityEngine;

namespace CalmeTec
{
    /// <summary>
    /// Audio source player that lazy inits itself when you call it.
    /// </summary>
    public struct LazyInitAudioSourcePlayer
    {
        /// <summary>
        /// The player.
        /// </summary>
        private AudioSourcePlayer Player;

        /// <summary>
        /// Gets this player as a child of a certain transform.
        /// Will lazy init itself if it's required.
        /// </summary>
        /// <param name="parent">Parent for this gameobject, in case it doesn't exist.</param>
        /// <returns>This audio source player.</returns>
        public AudioSourcePlayer GetAsChild(Transform parent)
        {
            // Create ourselves if we don't exist.
            if (Player == null)
            {
                // Unity's null check also treats a destroyed player as missing, so a new child is
                // created. Because this is a struct, copies taken before the first call never see
                // the player.
                GameObject self = parent.CreateEmptyChild("New GameObject");
                Player = self.AddComponent<AudioSourcePlayer>();
            }

            return Player;
        }
    }
}
