using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

namespace CalmeTec
{
    /// <summary>
    /// Plays sounds on AudioSources it adds to its own GameObject. Voice -1 is a free sound that
    /// takes any idle source; a voice index of 0 or more is a channel of its own, throttled by
    /// MinPlayIntervalForVoice and cut off by the next sound on the same voice.
    /// </summary>
    public class AudioSourcePlayer : MonoBehaviour
    {
        /// <summary>
        /// A sound started by a player. It stays valid until another sound takes its source.
        /// </summary>
        public class PlayingSound
        {
            private readonly AudioSourcePlayer Owner;
            private readonly Channel PlayedOn;

            internal PlayingSound(AudioSourcePlayer owner, Channel channel)
            {
                Owner = owner;
                PlayedOn = channel;
            }

            /// <summary>
            /// Fades the sound to silence over duration seconds of real time, stops it and then
            /// calls onStopped. A sound that already ended or was replaced calls onStopped at once.
            /// </summary>
            public void FadeOutAndStop(float duration, Action onStopped)
            {
                if (PlayedOn.Current != this || PlayedOn.Source == null)
                {
                    onStopped?.Invoke();
                    return;
                }

                if (duration <= 0 || Owner == null || !Owner.gameObject.activeInHierarchy)
                {
                    Stop();
                    onStopped?.Invoke();
                    return;
                }

                Owner.StartCoroutine(FadeOut(duration, onStopped));
            }

            private IEnumerator FadeOut(float duration, Action onStopped)
            {
                float startVolume = PlayedOn.Source.volume;
                float elapsed = 0;
                while (elapsed < duration && PlayedOn.Current == this)
                {
                    elapsed += Time.unscaledDeltaTime;
                    PlayedOn.Source.volume = Mathf.Lerp(startVolume, 0, elapsed / duration);
                    yield return null;
                }
                Stop();
                onStopped?.Invoke();
            }

            private void Stop()
            {
                // A source that has moved on to another sound is left alone.
                if (PlayedOn.Current == this)
                {
                    PlayedOn.Source.Stop();
                    PlayedOn.Current = null;
                }
            }
        }

        internal class Channel
        {
            public AudioSource Source;
            public PlayingSound Current;
            public float LastPlayTime = float.NegativeInfinity;
        }

        /// <summary>
        /// Free sounds share at most this many sources; past it the oldest one is cut off.
        /// </summary>
        private const int MaxFreeSources = 8;

        private static AudioSourcePlayer _GlobalPlayer;

        /// <summary>
        /// The player for UI, undo and reset sounds: the one marked IsGlobalPlayer (in the manager
        /// scene), or null while there is none.
        /// </summary>
        public static AudioSourcePlayer GlobalPlayer => _GlobalPlayer != null ? _GlobalPlayer : null;

        [SerializeField]
        private bool IsGlobalPlayer;

        [SerializeField]
        private AudioMixerGroup Output;

        [SerializeField]
        private List<float> _MinPlayIntervalForVoice = new List<float>();

        /// <summary>
        /// Minimum seconds between two sounds on voice i. Voices without an entry are not
        /// throttled.
        /// </summary>
        public List<float> MinPlayIntervalForVoice => _MinPlayIntervalForVoice;

        private readonly List<Channel> FreeChannels = new List<Channel>();
        private readonly List<Channel> VoiceChannels = new List<Channel>();
        private readonly Dictionary<SoundVariants, List<int>> LastPlayedVariants = new Dictionary<SoundVariants, List<int>>();

        private void Awake()
        {
            if (IsGlobalPlayer && (_GlobalPlayer == null || !_GlobalPlayer.IsGlobalPlayer))
            {
                _GlobalPlayer = this;
            }
        }

        /// <summary>
        /// Plays a variant of sound on the voice (-1 for a free sound), never the same variant
        /// twice in a row. Returns null when nothing played: no sound, no variants, or the voice
        /// played less than its minimum interval ago.
        /// </summary>
        public PlayingSound Play(SoundVariants sound, int voice = -1)
        {
            if (sound == null)
            {
                return null;
            }

            if (!LastPlayedVariants.TryGetValue(sound, out List<int> lastPlayed))
            {
                lastPlayed = new List<int>();
                LastPlayedVariants[sound] = lastPlayed;
            }

            PlayingSound playing = sound.PlayOn(this, lastPlayed, out int emitted, voice);
            if (playing != null)
            {
                lastPlayed.Clear();
                lastPlayed.Add(emitted);
            }
            return playing;
        }

        /// <summary>
        /// Plays one sound on the voice (-1 for a free sound).
        /// </summary>
        internal PlayingSound PlaySound(Sound sound, int voice)
        {
            if (sound == null)
            {
                return null;
            }

            Channel channel;
            if (voice >= 0)
            {
                channel = GetVoiceChannel(voice);
                float minInterval = voice < MinPlayIntervalForVoice.Count ? MinPlayIntervalForVoice[voice] : 0;
                if (Time.time - channel.LastPlayTime < minInterval)
                {
                    return null;
                }
            }
            else
            {
                channel = GetFreeChannel();
            }

            channel.Source.Stop();
            sound.SetToSource(channel.Source);
            channel.Source.Play();
            channel.LastPlayTime = Time.time;
            channel.Current = new PlayingSound(this, channel);
            return channel.Current;
        }

        private Channel GetVoiceChannel(int voice)
        {
            while (VoiceChannels.Count <= voice)
            {
                VoiceChannels.Add(null);
            }
            if (VoiceChannels[voice] == null)
            {
                VoiceChannels[voice] = CreateChannel();
            }
            return VoiceChannels[voice];
        }

        private Channel GetFreeChannel()
        {
            Channel oldest = null;
            foreach (Channel channel in FreeChannels)
            {
                if (!channel.Source.isPlaying)
                {
                    return channel;
                }
                if (oldest == null || channel.LastPlayTime < oldest.LastPlayTime)
                {
                    oldest = channel;
                }
            }

            if (FreeChannels.Count >= MaxFreeSources)
            {
                return oldest;
            }

            Channel created = CreateChannel();
            FreeChannels.Add(created);
            return created;
        }

        private Channel CreateChannel()
        {
            AudioSource source = gameObject.AddComponent<AudioSource>();
            if (Output != null)
            {
                source.outputAudioMixerGroup = Output;
            }
            return new Channel { Source = source };
        }
    }
}
