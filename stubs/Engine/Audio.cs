// Stand-in for Unity's audio (UnityEngine.AudioSource, AudioClip, AudioListener, UnityEngine.Audio mixer): no sound is made.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        public int samples { get; private set; }
        public int frequency { get; private set; }
        public float length => frequency > 0 ? (float)samples / frequency : 0f;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            // The channels and stream arguments are dropped, so nothing here records a channel
            // count, unlike Unity, whose clip reports one.
            return new AudioClip { name = name, samples = lengthSamples, frequency = frequency };
        }
    }

    public class AudioSource : Behaviour
    {
        // Host/test view: every "[audio] <object>: <clip>" line written since the last EngineHost.Reset.
        public static readonly List<string> HostLog = new List<string>();
        static AudioSource() { EngineHost.Resetting += () => HostLog.Clear(); }

        readonly List<float> oneShotsLeft = new List<float>();
        bool playing, paused;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public float time { get; set; }
        public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }
        public bool isPlaying => (playing && !paused) || oneShotsLeft.Count > 0;

        public void Play()
        {
            if (clip == null) return;
            if (playing && !paused) time = 0f;
            playing = true;
            paused = false;
            Announce(clip);
        }

        public void Stop()
        {
            playing = paused = false;
            time = 0f;
            oneShotsLeft.Clear();
        }

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null) return;
            // volumeScale is ignored. Unity scales the one-shot's loudness by it. Only the clip's
            // length is kept, so that isPlaying stays true until the clip would have ended.
            oneShotsLeft.Add(clip.length);
            Announce(clip);
        }

        void Announce(AudioClip c)
        {
            string line = "[audio] " + gameObject.name + ": " + c.name;
            HostLog.Add(line);
            Console.WriteLine(line);
        }

        void Update()
        {
            float step = Time.unscaledDeltaTime * Math.Abs(pitch);
            for (int i = oneShotsLeft.Count - 1; i >= 0; i--)
            {
                oneShotsLeft[i] -= step;
                if (oneShotsLeft[i] <= 0f) oneShotsLeft.RemoveAt(i);
            }
            if (!playing || paused || clip == null) return;
            time += step;
            float len = clip.length;
            if (time < len) return;
            if (loop && len > 0f) time %= len;
            else { playing = false; time = 0f; }
        }

        void OnDisable() => Stop();
    }

    public class AudioListener : Behaviour { }
}

namespace UnityEngine.Audio
{
    // Stub-only: a mixer is built by the host (new AudioMixer(name)); SetFloat keeps any name, GetFloat finds what was set.
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> values = new Dictionary<string, float>();

        public AudioMixer() { }
        public AudioMixer(string name) { this.name = name; }

        // Host/test view: the snapshot last transitioned to, and the seconds given.
        public AudioMixerSnapshot HostCurrentSnapshot { get; internal set; }
        public float HostTransitionSeconds { get; internal set; }

        /// <summary>
        /// This stub always returns true, even for a name the mixer never exposed. Unity returns
        /// false when the exposed parameter is not found.
        /// </summary>
        public bool SetFloat(string name, float value) { values[name] = value; return true; }
        public bool GetFloat(string name, out float value) => values.TryGetValue(name, out value);

        // Stub-only: what the mixer asset would declare.
        public AudioMixerSnapshot AddSnapshot(string name) => new AudioMixerSnapshot(this, name);

        public AudioMixerGroup AddGroup(string name) => new AudioMixerGroup(this, name);
    }

    public class AudioMixerGroup : Object
    {
        public AudioMixerGroup(AudioMixer mixer, string name) { this.name = name; }
    }

    public class AudioMixerSnapshot : Object
    {
        public AudioMixerSnapshot(AudioMixer mixer, string name) { audioMixer = mixer; this.name = name; }
        public AudioMixer audioMixer { get; }

        public void TransitionTo(float timeToReach)
        {
            if (audioMixer == null) return;
            audioMixer.HostCurrentSnapshot = this;
            audioMixer.HostTransitionSeconds = timeToReach;
        }
    }
}
