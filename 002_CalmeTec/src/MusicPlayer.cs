using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

namespace CalmeTec
{
    /// <summary>
    /// Plays one music track at a time from a table keyed by Sound.Name ("titlescreen",
    /// "levelselect", "inlevel_1", ...). Fades and ducking run on real time, so a timeScale of 0
    /// does not stall them.
    /// </summary>
    public class MusicPlayer : MonoBehaviour
    {
        private static MusicPlayer _FirstInstance;

        /// <summary>
        /// The first music player that woke, while it lives.
        /// </summary>
        public static MusicPlayer FirstInstance => _FirstInstance != null ? _FirstInstance : null;

        [SerializeField]
        private List<Sound> Music = new List<Sound>();

        /// <summary>
        /// The mixer group the music plays through, whose volume the options set.
        /// </summary>
        [SerializeField]
        private AudioMixerGroup Output;

        private class Duck
        {
            public float Elapsed;
            public float FadeOutTime;
            public float Duration;
            public float FadeInTime;
            public float DuckedVolume;

            public bool IsOver => Elapsed >= FadeOutTime + Duration + FadeInTime;

            public float Volume
            {
                get
                {
                    if (Elapsed < FadeOutTime)
                    {
                        return Mathf.Lerp(1, DuckedVolume, Elapsed / FadeOutTime);
                    }
                    if (Elapsed < FadeOutTime + Duration)
                    {
                        return DuckedVolume;
                    }
                    if (FadeInTime > 0)
                    {
                        return Mathf.Lerp(DuckedVolume, 1, (Elapsed - FadeOutTime - Duration) / FadeInTime);
                    }
                    return 1;
                }
            }
        }

        private AudioSource Source;

        /// <summary>
        /// Id of the track playing, or null when the music is stopped, fading out or is a jingle.
        /// </summary>
        private string CurrentId;

        /// <summary>
        /// The volume the playing Sound asks for, before fading and ducking.
        /// </summary>
        private float BaseVolume = 1;

        private float FadeVolume = 1;
        private float FadeOutSpeed;
        private bool FadingOut;

        private readonly Dictionary<Object, Duck> Ducks = new Dictionary<Object, Duck>();

        private void Awake()
        {
            if (FirstInstance == null)
            {
                _FirstInstance = this;
            }

            Source = gameObject.AddComponent<AudioSource>();
            if (Output != null)
            {
                Source.outputAudioMixerGroup = Output;
            }
        }

        public bool HasMusic(string musicId)
        {
            return FindMusic(musicId) != null;
        }

        /// <summary>
        /// Switches to the track with that id. Nothing happens while it already plays, so calling
        /// this every frame keeps the track going. An unknown id leaves the music as it is.
        /// </summary>
        public void Play(string musicId)
        {
            if (musicId == CurrentId && Source.isPlaying)
            {
                return;
            }

            Sound music = FindMusic(musicId);
            if (music == null)
            {
                Debug.LogWarning("No music with id " + musicId + ".", this);
                return;
            }

            StartSound(music);
            CurrentId = musicId;
        }

        /// <summary>
        /// Plays one variant (the goal jingle) in place of the current track. The next Play(id)
        /// starts its track again, even the one that played before.
        /// </summary>
        public void Play(SoundVariants music)
        {
            Sound sound = music != null ? music.PickVariant(null, out int _) : null;
            if (sound == null)
            {
                return;
            }

            StartSound(sound);
            CurrentId = null;
        }

        /// <summary>
        /// Fades the music out over duration seconds and stops it. Does nothing when no music
        /// plays.
        /// </summary>
        public void FadeOutAndStopIfNeeded(float duration)
        {
            CurrentId = null;
            if (!Source.isPlaying || FadingOut)
            {
                return;
            }

            if (duration <= 0)
            {
                Source.Stop();
                return;
            }

            FadingOut = true;
            FadeOutSpeed = FadeVolume / duration;
        }

        /// <summary>
        /// Lowers the music to duckedVolume over fadeOutTime, holds it for duration and brings it
        /// back over fadeInTime. A requester's new duck replaces its previous one; with several
        /// requesters the lowest volume wins. A duck ends when its requester is destroyed.
        /// </summary>
        public void DuckForDuration(Object requester, float fadeOutTime, float duration, float fadeInTime, float duckedVolume)
        {
            Ducks[requester] = new Duck
            {
                FadeOutTime = fadeOutTime,
                Duration = duration,
                FadeInTime = fadeInTime,
                DuckedVolume = Mathf.Clamp01(duckedVolume),
            };
            ApplyVolume();
        }

        public void TransitionToMixerSnapshot(AudioMixerSnapshot snapshot, float time)
        {
            if (snapshot != null)
            {
                snapshot.TransitionTo(time);
            }
        }

        private void Update()
        {
            float deltaTime = Time.unscaledDeltaTime;

            if (FadingOut)
            {
                FadeVolume = Mathf.MoveTowards(FadeVolume, 0, FadeOutSpeed * deltaTime);
                if (FadeVolume <= 0)
                {
                    Source.Stop();
                    FadingOut = false;
                }
            }

            if (Ducks.Count > 0)
            {
                List<Object> finished = new List<Object>();
                foreach (KeyValuePair<Object, Duck> duck in Ducks)
                {
                    duck.Value.Elapsed += deltaTime;
                    if (duck.Value.IsOver || duck.Key == null)
                    {
                        finished.Add(duck.Key);
                    }
                }
                foreach (Object requester in finished)
                {
                    Ducks.Remove(requester);
                }
            }

            ApplyVolume();
        }

        private void StartSound(Sound sound)
        {
            Source.Stop();
            sound.SetToSource(Source);
            BaseVolume = Source.volume;
            FadeVolume = 1;
            FadingOut = false;
            ApplyVolume();
            Source.Play();
        }

        private void ApplyVolume()
        {
            float duckVolume = 1;
            foreach (Duck duck in Ducks.Values)
            {
                duckVolume = Mathf.Min(duckVolume, duck.Volume);
            }
            Source.volume = BaseVolume * FadeVolume * duckVolume;
        }

        private Sound FindMusic(string musicId)
        {
            if (string.IsNullOrEmpty(musicId))
            {
                return null;
            }
            return Music.Find((music) => music != null && music.Name == musicId);
        }
    }
}
