using UnityEngine;

namespace CalmeTec
{
    /// <summary>
    /// Plays a certain music on enable.
    /// </summary>
    public class PlayMusicOnEnable : MonoBehaviour
    {
        [SerializeField]
        /// <summary>
        /// Name of the music to play on enable.
        /// </summary>
        private string MusicName;

        /// <summary>
        /// Starts playing the music.
        /// </summary>
        private void OnEnable()
        {
            // Runs on every enable, not just the first. FirstInstance must be non-null by then.
            MusicPlayer.FirstInstance.Play(MusicName);
        }
    }
}
