using System;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Serialization;

namespace CalmeTec
{
    /// <summary>
    /// Holds a sound clip with its volume, pitch and loop settings.
    /// </summary>
    [Serializable]
    public class Sound
    {
        [SerializeField]
        private AudioClip Clip;

        /// <summary>
        /// FormerlySerializedAs keeps volumes saved under the old field name. Removing it loses
        /// that data.
        /// </summary>
        [Range(0,1)]
        [SerializeField]
        [FormerlySerializedAs("Volume")]
        private float _Volume = .5f;

        [Range(.1f,3)]
        [SerializeField]
        private float Pitch = 1;

        [SerializeField]
        private bool Loop;

        public string Name;

        /// <summary>
        /// Gets the volume of the sound instance.
        /// </summary>
        public float Volume
        {
            get
            {
                return _Volume;
            }
        }

        /// <summary>
        /// Plays the clip as a one-shot.
        /// </summary>
        /// <param name="source">Source to play the clip from.</param>
        /// <param name="volumeScale">Scale to apply to the clip.</param>
        public void PlayOneShot(AudioSource source, float volumeScale = 1f)
        {
            // Only Clip and volumeScale are passed here. This sound's Volume, Pitch and Loop are
            // not applied.
            source.PlayOneShot(Clip, volumeScale);
        }

        /// <summary>
        /// Sets the clip, volume, pitch and loop on a source.
        /// </summary>
        public void SetToSource(AudioSource source)
        {
            // Assigning a clip does not start playback; the caller still has to call Play on the
            // source.
            source.clip = Clip;
            source.volume = Volume;
            source.pitch = Pitch;
            source.loop = Loop;
        }
    }
}
